/// <summary>
/// A modal dialog that asks for a product key. OK compares the entered text with one fixed key
/// string. On a match it sets App.registered, writes that key to App.productKeyPath, confirms and
/// closes. On a mismatch it shows an error and keeps the dialog open. Enter presses OK and Esc
/// presses Cancel.
/// </summary>
public class	FormRegister : System.Windows.Forms.Form
{
	private System.Windows.Forms.TextBox	textBox;
	public	FormRegister()
	{
		MinimizeBox	= MaximizeBox = false;
		Text		= "プロダクトキー登録";

		Size		= new System.Drawing.Size( 256,160 );
		FormBorderStyle	= System.Windows.Forms.FormBorderStyle.FixedDialog;

		// Controls are stacked top-down, with y advanced past each control's height plus SPACE.
		const int	SPACE	= 8;
		int			x		= SPACE;
		int			y		= SPACE;

		// 名称
		System.Windows.Forms.Label	label	= new System.Windows.Forms.Label();
		Controls.Add( label );
		// The 64-pixel height leaves room for the five-line message.
		label.Size		= new System.Drawing.Size( ClientSize.Width, 64 );
		label.Text		= "現在、以下の機能に制限があります。\n・セーブデータのロード\n・2年目以降のプレイ\n\nプロダクトキーを入力して下さい。";
		label.Location	= new System.Drawing.Point( x, y );
		y		+= label.Height;

		// 入力
		System.Windows.Forms.TextBox	textBox	= this.textBox = new System.Windows.Forms.TextBox();
		Controls.Add( textBox );
		// The box width leaves a SPACE margin on both sides.
		textBox.Width	= ClientSize.Width - x*2;
		textBox.Location	= new System.Drawing.Point( x,y );
		y		+= textBox.Height + SPACE;

		// 決定
		System.Windows.Forms.Button	buttonOK	= new System.Windows.Forms.Button();
		Controls.Add( buttonOK );
		buttonOK.Location	= new System.Drawing.Point( 80,y );
		buttonOK.Text		= "OK";
		buttonOK.Click		+= new System.EventHandler( okButton_Click );
		this.AcceptButton = buttonOK;

		// キャンセル
		System.Windows.Forms.Button	buttonCancel	= new System.Windows.Forms.Button();
		Controls.Add( buttonCancel );
		buttonCancel.Location	= new System.Drawing.Point( 160,y );
		buttonCancel.Text		= "キャンセル";
		this.CancelButton = buttonCancel;
	}
	private void okButton_Click( object sender, System.EventArgs e )
	{
		// The comparison is exact and case-sensitive with no trimming, so surrounding spaces make
		// it fail.
		if( textBox.Text=="XXXXX-XXXXX-XXXXX-XXXXX-XXXXX" == false ){
			System.Windows.Forms.MessageBox.Show( "プロダクトキーが違います！", "プロダクトキー登録エラー",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
			return;
		}

		App.registered	= true;

		// ファイルの保存
		using( System.IO.StreamWriter sw=new System.IO.StreamWriter(App.productKeyPath) ){
			sw.Write( "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX" );
		}
		System.Windows.Forms.MessageBox.Show( "プロダクトキーが認証されました。",
			"プロダクトキー認証",
			System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
		Close();
	}
}
