/*
 * Shows the home tab: a tab control with one page each for the main house, shop, atelier and
 * warehouse, held in static fields. update hides the tab control while no main house is owned, and
 * otherwise refreshes only the selected page. Switching to a page whose house is not owned yet
 * calls Home.upgrade for it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public class TabPageHome : TabPage
{
	public static TabControl tabControl;
	public static TabPageHomeMain tabPageHomeMain;
	public static TabPageHomeShop tabPageHomeShop;
	public static TabPageHomeAtelier tabPageHomeAtelier;
	public static TabPageHomeWare tabPageHomeWare;

	public TabPageHome()
	{
		Text = "自宅";
		Controls.Add(tabControl = new TabControl());
		// Page order must match Home.enumHouse, because update casts the selected index to that
		// enum and the page to the matching type.
		tabControl.TabPages.AddRange(new TabPage[]
		{
			tabPageHomeMain = new TabPageHomeMain(),
			tabPageHomeShop = new TabPageHomeShop(),
			tabPageHomeAtelier = new TabPageHomeAtelier(),
			tabPageHomeWare = new TabPageHomeWare()
		});
		tabControl.Dock = DockStyle.Fill;
		tabControl.SelectedIndexChanged += new EventHandler(tabControl_SelectedIndexChanged);
		update();
	}

	public void update()
	{
		// A grade below zero means no main house; the tab control, the only control added, is
		// hidden and no page is refreshed.
		if (0 <= Home.grade[0])
		{
			foreach (Control c in Controls)
			{
				c.Visible = true;
			}
		}
		else
		{
			foreach (Control c in Controls)
			{
				c.Visible = false;
			}
			return;
		}

		if (0 <= tabControl.SelectedIndex)
		{
			TabPage tp = tabControl.TabPages[tabControl.SelectedIndex];

			switch ((Home.enumHouse)tabControl.SelectedIndex)
			{
				case Home.enumHouse.main:
					((TabPageHomeMain)tp).update();
					break;

				case Home.enumHouse.shop:
					((TabPageHomeShop)tp).update();
					break;

				case Home.enumHouse.atelier:
					((TabPageHomeAtelier)tp).update();
					break;

				case Home.enumHouse.ware:
					((TabPageHomeWare)tp).update();
					break;
			}
		}
	}

	private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
	{
		int index = ((TabControl)sender).SelectedIndex;

		// update runs before the upgrade check, so the page refresh sees the grade as it was
		// before Home.upgrade.
		update();

		// A tab control being disposed reports the index -1.
		if (0 <= index && Home.grade[index] < 0)
		{
			Home.upgrade((Home.enumHouse)index);
		}
	}
}
