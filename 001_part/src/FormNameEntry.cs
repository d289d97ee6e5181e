/*
 * Asks for a character's name in a small dialog prefilled with the current name and labelled with
 * the character's sex. The OK button only requests closing; the Closing handler does the checking
 * and writes the name back only after a non-empty entry is confirmed.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

//===============================================
//
//		名前を入力するフォーム
//
//===============================================
/// <summary>
/// 名前を入力するフォーム
/// </summary>
public class FormNameEntry : Form{
	private TextBox textBox;
	private Character character;
	public FormNameEntry(Character _character){
		character = _character;
		Text = "名前入力";
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		MinimizeBox = MaximizeBox = false;
		Size = new Size(192,120);
		Closing += new CancelEventHandler(FormNameEntry_Closing);

		Label label = new Label();
		Controls.Add(label);
		label.Location = new Point(16,20);
		label.AutoSize = true;
		switch(character.sex){
		case Character.sexType.male:
			label.Text = "男の子";
			break;
		case Character.sexType.female:
			label.Text = "女の子";
			break;
		}

		textBox = new TextBox();
		textBox.Text = character.name;
		textBox.Location = new Point(64,16);
		this.Controls.Add(textBox);

		Button button = new Button();
		button.Text = "OK";
		button.Location = new Point(96,56);
		button.Click += new EventHandler(button_Click);
		this.Controls.Add(button);
		// Setting AcceptButton lets Enter press OK, which then goes through the same Closing
		// checks.
		this.AcceptButton = button;

		MessageBox.Show("名前を入力して下さい。",Text,MessageBoxButtons.OK,MessageBoxIcon.Information);
	}

	//=========================================
	//		Closingイベントハンドラ
	//=========================================
	private void FormNameEntry_Closing(object sender, CancelEventArgs e){
		// Runs for any close, including the window's close box, so an empty name is never
		// accepted; the box is refilled with the stored name before the close is cancelled.
		if(textBox.Text == ""){
			MessageBox.Show("名前を入力して下さい！","名前入力",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			textBox.Text = character.name;
			e.Cancel = true;
			return;
		}
		// No and Cancel both keep the dialog open; only Yes reaches the assignment.
		if(MessageBox.Show(textBox.Text + " という名前でよろしいですか？"
								,Text,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question) != DialogResult.Yes){
			e.Cancel = true;
			return;
		}
		character.name = textBox.Text;
	}

	//=========================================
	//		ボタン：クリックイベントハンドラ
	//=========================================
	private void button_Click(object sender, EventArgs e){
		Close();
	}
}
