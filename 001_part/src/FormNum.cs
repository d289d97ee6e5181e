/*
 * Shows a small fixed dialog that asks for an amount and checks that the typed text is an integer
 * between the constructor's min and max. On success the value goes into the static num and the
 * dialog closes with DialogResult.OK. Cancel closes it and leaves num unchanged.
 */
using System.Windows.Forms;
using System.Drawing;

public class FormNum : Form {
	private long min, max;
	/// <summary>
	/// Static, so the caller reads the accepted value after the dialog closes; it keeps its
	/// previous value when the user cancels.
	/// </summary>
	public static int num;
	private TextBox textBox;
	
	public FormNum( long _min, long _max )
	{
		min = _min;
		max = _max;
		
		this.Text = "金額入力";
		this.Width		= 256;
		this.Height	= 128;
		this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		this.MinimizeBox = this.MaximizeBox = false;
		
		//--- 入力場
		this.Controls.Add( textBox = new TextBox() );
		textBox.Dock		= DockStyle.Top;
		//--- ヒント
		{
			Label label = new Label();
			this.Controls.Add( label );
			label.Dock = DockStyle.Top;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Text = "金額を入力して下さい。";
		}
		//--- OKボタン
		{
			Button button = new Button();
			
			this.Controls.Add( button );
			
			button.Location	= new Point( 32, 48 );
			
			button.Click	+= new System.EventHandler( okButton_Click );
			
			button.Text		= "OK";
			
			this.AcceptButton	= button;
		}
		//--- 取消ボタン
		{
			Button button = new Button();
			
			this.Controls.Add( button );
			
			button.Location = new Point( 128, 48 );
			
			button.Text		= "キャンセル";
			
			this.CancelButton	= button;
		}
	}
	
	//--- OK
	private void okButton_Click( object sender, System.EventArgs e )
	{
		// Convert.ToInt32 throws on empty, non-numeric or out-of-int text, so each such input
		// shows a warning and the dialog stays open. For example, with min 1 and max 500, an input
		// of 600 fails the max check.
		int n = num;
		try {
			n = System.Convert.ToInt32( this.textBox.Text );
		} catch {
			MessageBox.Show( "数値として認識出来ません！", "入力不正", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}
		if( n < min ) {
			MessageBox.Show( "値が小さすぎです！", "入力不正", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		} else if( max < n ) {
			MessageBox.Show( "値が大きすぎです！", "入力不正", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}
		num = n;
		
		DialogResult = DialogResult.OK;
		Close();
	}
}
