/// <summary>
/// A Windows Forms panel with a fixed 3D border that creates a Direct3D device for itself through
/// App.createDevice, plus a sprite and font bound to it.
/// </summary>
public class	Control3D : System.Windows.Forms.Panel
{
	public Microsoft.DirectX.Direct3D.Device	device;
	public	Microsoft.DirectX.Direct3D.Sprite	sprite;
	public	Microsoft.DirectX.Direct3D.Font		font;
	public Microsoft.DirectX.Direct3D.Viewport	viewport;
	public	Control3D()
	{
		BorderStyle		= System.Windows.Forms.BorderStyle.Fixed3D;
		device			= App.createDevice( this );
		sprite			= new Microsoft.DirectX.Direct3D.Sprite( device );
		font			= new Microsoft.DirectX.Direct3D.Font( device, Font );
	}
}
