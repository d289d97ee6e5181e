/*
 * Shows a small dialog for choosing the map's width and height, prefilled from Map.size. On OK
 * both fields are parsed and checked, then Map.size is replaced and Map.map is reallocated before
 * the form closes with an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class FormMapSetup : Form 
{
	private TextBox textBoxWidth;
	private TextBox textBoxHeight;

	public FormMapSetup()
	{
		Text = "マップセットアップ";
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		Size = new Size(256, 96);

		int x = 0;
		int y = 8 ;
		{
			Label label = new Label();
			Controls.Add(label);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Size = new Size(32, 16 );
			label.Text = "幅:";
			label.Location = new Point(x, y);

			TextBox textBox = textBoxWidth = new TextBox();
			Controls.Add(textBox);
			textBox.Width = 32;
			textBox.Location = new Point(x + 32, y);
			textBox.Text = Map.size.Width.ToString();

			// Shifts the second pair to the right: the width label sits at 0 with its box at 32,
			// and the height label sits at 80 with its box at 112.
			x += 80;
		}
		{
			Label label = new Label();
			Controls.Add(label);
			label.TextAlign = ContentAlignment.MiddleRight;
			label.Size = new Size(32, 16 );
			label.Text = "高さ:";
			label.Location = new Point(x, y);

			TextBox textBox = textBoxHeight = new TextBox();
			Controls.Add(textBox);
			textBox.Width = 32;
			textBox.Location = new Point(x + 32, y);
			textBox.Text = Map.size.Height.ToString();
		}

		{
			int buttonX = 160;

			Button buttonOK = new Button();
			Controls.Add(buttonOK);
			buttonOK.Location = new Point(buttonX, 8);
			buttonOK.Text = "OK";
			buttonOK.Click += new EventHandler(okButton_Click);
			AcceptButton = buttonOK;

			Button buttonCancel = new Button();
			Controls.Add(buttonCancel);
			buttonCancel.Location = new Point(buttonX, 32);
			buttonCancel.Text = "キャンセル";
			buttonCancel.Click += new EventHandler(cancelButton_Click);
			CancelButton = buttonCancel;
		}
	}

	void okButton_Click(object sender, EventArgs e) 
	{
		Size size = new Size(0, 0);
		// Empty or non-numeric text, or a value beyond the int range, throws; its message is shown
		// and the dialog stays open.
		try {
			size.Width  = Convert.ToInt32(textBoxWidth.Text);
			size.Height = Convert.ToInt32(textBoxHeight.Text);
		} catch(Exception ee) { 
			MessageBox.Show(ee.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return ;
		}
		// Zero or negative sizes, such as "0", are rejected in the same way.
		if(size.Width <= 0 || size.Height <= 0) {
			MessageBox.Show("サイズの値が不正です！", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return ;
		}

		// Map is changed only after both checks pass.
		Map.size = size;

		// The new array holds default values; no earlier cells are copied over.
		Map.map = new Map.enumSquare[size.Width, size.Height];
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	void cancelButton_Click(object sender, EventArgs e) 
	{
	}
};
