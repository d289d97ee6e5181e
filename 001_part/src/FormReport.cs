/*
 * Builds the expense report window and applies the expenses while building it. Followers are paid,
 * house upkeep and family costs are totalled, and the whole sum is deducted from the player's
 * money before the figures are listed. Closing the window ends the game if the player's money is
 * below zero.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public class FormReport : Form
{
	public FormReport()
	{
		Text = "経費支払";
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		MinimizeBox = MaximizeBox = false;
		Width = 320;
		Height = 240;
		Closed += new EventHandler(FormReport_Closed);

		ListView listView = new ListView();
		Controls.Add(listView);
		listView.Dock = DockStyle.Fill;
		listView.View = View.Details;
		listView.GridLines = true;
		listView.MultiSelect = false;
		listView.FullRowSelect = true;
		listView.HideSelection = false;
		listView.Columns.Add("項目", 128, HorizontalAlignment.Right);
		listView.Columns.Add("経費", 128, HorizontalAlignment.Right);
		listView.BeginUpdate();

		int salaryTotal = 0;

		for (int i = 0; i < Character.data.len; i++)
		{
			Character ch = Character.data[i];

			if (ch != null)
			{
				// Pays each living character whose leader is the player, excluding the player, and
				// adds the salary to that character's own money.
				if (ch.leader == Character.data[Game.player].id && ch.id != Character.data[Game.player].id && ch.checkLive())
				{
					int salary = ch.getSalary();
					salaryTotal += salary;
					ch.money += salary;
				}
			}
		}

		int houseTotal = 0;

		// Upkeep for each of the four houses the player owns; a grade below zero means not owned.
		// Example: main at a grade with upkeep 100 and shop at one with upkeep 50 give 150.
		for (int i = 0; i < 4; i++)
		{
			if (0 <= Home.grade[i])
			{
				houseTotal += Home.houses[i][Home.grade[i]].upkeep;
			}
		}

		int familyTotal = 0;

		// Each living family member other than the player costs one main-house upkeep, charged
		// only when a main house is owned.
		if (0 <= Home.grade[0])
		{
			for (int i = 0; i < Character.data.len; i++)
			{
				Character ch = Character.data[i];

				if (ch != null)
				{
					if (ch.checkLive() && ch != Character.data[Game.player] && Character.data[i].checkFamily())
					{
						familyTotal += Home.houses[0][Home.grade[0]].upkeep;
					}
				}
			}
		}

		int totalOutgo = salaryTotal + houseTotal + familyTotal;

		// Deducted during construction, so every new FormReport charges again.
		Character.data[Game.player].money -= totalOutgo;

		listView.Items.AddRange(new ListViewItem[]
		{
			new ListViewItem(new string[]{"給料合計", Util.lToString(salaryTotal) + "G"}),
			new ListViewItem(new string[]{"自宅維持費", Util.lToString(houseTotal) + "G"}),
			new ListViewItem(new string[]{"家族扶養費", Util.lToString(familyTotal) + "G"}),
			new ListViewItem(new string[]{"経費合計", Util.lToString(totalOutgo) + "G"}),
			new ListViewItem(),
			new ListViewItem(new string[]{"残資金", Util.lToString(Character.data[Game.player].money) + "G"})
		});

		listView.EndUpdate();

		Button button = new Button();
		Controls.Add(button);
		button.Dock = DockStyle.Bottom;
		button.Text = "OK";
		button.Click += new EventHandler(button_Click);
		AcceptButton = button;
	}

	private void button_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void FormReport_Closed(object sender, EventArgs e)
	{
		// Bankruptcy is checked only on close, after the report has been shown.
		if (Character.data[Game.player].money < 0)
		{
			MessageBox.Show(Character.data[Game.player].name + " は破産しました！", "破産", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			Game.close();
		}
	}
}
