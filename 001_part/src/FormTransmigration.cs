/*
 * Lets the player choose which of their children to be reborn as, from a ListViewCharacter
 * filtered for transmigration. Double-clicking a row passes that character to
 * Temple.transmigration. Closing without a successful choice asks for confirmation first.
 */
using System;
using System.Windows.Forms;

public class FormTransmigration : Form
{
	private ListViewCharacter listView;

	public FormTransmigration()
	{
		Text = "転生候補者リスト";
		Width = 640;
		Height = 480;
		Controls.Add(listView = new ListViewCharacter(ListViewCharacter.enumFilter.transmigration));
		listView.Dock = DockStyle.Fill;
		listView.DoubleClick += new EventHandler(listView_DoubleClick);
		Closing += new System.ComponentModel.CancelEventHandler(FormTransmigration_Closing);

		MessageBox.Show(Character.data[Game.player].name + " の子供の中から転生する人物を選択して下さい。", "転生", MessageBoxButtons.OK, MessageBoxIcon.Information);
	}

	private void listView_DoubleClick(object sender, EventArgs e)
	{
		ListViewCharacter lv = (ListViewCharacter)sender;

		if (lv.SelectedIndices.Count <= 0) return;

		// SelectedIndices gives the row, and lv.list maps it to the index in Character.data.
		Character ch = Character.data[lv.list[lv.SelectedIndices[0]]];

		// A false result closes this form and ends the game.
		if (!Temple.transmigration(ch.id))
		{
			Close();
			Game.close();
			return;
		}

		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	private void FormTransmigration_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Any answer other than Yes, including Cancel, keeps the form open.
		if ((DialogResult != DialogResult.OK)
		&& (MessageBox.Show("転生をしないでよろしいですか？", "転生",
		MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes))
		{
			e.Cancel = true;
		}
	}
}
