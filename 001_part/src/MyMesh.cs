/*
 * Loads an X-file mesh with its materials and textures, then draws it subset by subset. load fills
 * parallel materials and textures arrays, one entry per subset, and render walks them in the same
 * order. render relies on load having run, since it reads the device and both arrays.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class MyMesh{
	private Device device;
  public Mesh mesh;
  public Texture[] textures;
  public Material[] materials;

	public MyMesh(){
	}
  public MyMesh(Device _device, string _strPath){
		device=_device;
		load(device, _strPath);
	}
	public void load(Device _device, string _fileName){
		device=_device;
    ExtendedMaterial[] mtrlBuffer = null;

    // ファイルからメッシュを読込
    mesh = Mesh.FromFile(_fileName, MeshFlags.SystemMemory
			, device, out mtrlBuffer);

    // マテリアルとテクスチャを初期化
    materials = new Material[mtrlBuffer.Length];
    textures = new Texture[mtrlBuffer.Length];

    // マテリアルとテクスチャを、ファイルを
		// 読込んで得たデータから取得
    for (int i = 0; i < mtrlBuffer.Length; i++) {
			// マテリアル設定
      materials[i] = mtrlBuffer[i].Material3D;
      // Ambient is copied from diffuse, so ambient light shades the surface in its own color.
      materials[i].Ambient = materials[i].Diffuse;// 環境光は拡散光と同じに

			// テクスチャ設定
      if ((mtrlBuffer[i].TextureFilename != null) &&
					(mtrlBuffer[i].TextureFilename != string.Empty)) {
				// Subsets without a texture file name keep a null entry, which render skips.
				textures[i] = TextureLoader.FromFile(device
					, mtrlBuffer[i].TextureFilename);
			}
    }
	}
	public void render(){
		// サブセット数だけ繰り返し
		for (int i = 0; i < materials.Length; ++i) {
			// マテリアルをセット
 			device.Material = materials[i];

			// テクスチャをセット
			Texture texture = textures[i];
			// The texture is unbound after each subset, so it does not carry over to an untextured
			// one.
			if (texture != null) device.SetTexture(0, texture);

			// サブセットを描画
			mesh.DrawSubset(i);
			
			// テクスチャを解除
			if (texture != null) device.SetTexture(0, null);
		}

	}
}// class
