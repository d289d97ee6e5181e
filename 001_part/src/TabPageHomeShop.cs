/*
 * A tab page for the player's own shop. The left list shows the goods on display in
 * Home.goodsShop, and the right list's selection is used as an index into the player's goods.
 * Double-clicking an item or using the context menu moves it from one list to the other. Two track
 * bars set Home.sellPrice and Home.buyPrice in 10% steps. The toolbar moves money between the
 * player and Home.money or starts an upgrade. update() redraws everything from Home state and
 * hides every control while the shop's grade is negative, and each action finishes by calling
 * FormBase.update().
 */
using System;
using System.Windows.Forms;
using System.Drawing;

public class TabPageHomeShop : TabPage {
	/// <summary>
	/// The values of these enums are used as indexes into the toolbar buttons, status panels and
	/// track-bar arrays, so their order must match the order in which those controls are created.
	/// </summary>
	enum enumButton {
		moneyIn,
		moneyOut,
		upgrade,
		len
	}

	enum enumPanel {
		money,
		message,
		len
	}

	enum enumTrackBar {
		sell,
		buy,
		len
	}

	ListViewGoods listViewShop;
	ListViewGoods listViewOwn;

	Panel panel;
	Label[] labelTrackBar = new Label[(int)enumTrackBar.len];
	TrackBar[] trackBar = new TrackBar[(int)enumTrackBar.len];

	ToolBar toolBar;
	StatusBar statusBar;

	public TabPageHomeShop()
		: base() {
		Text = "商店";

		Controls.Add(listViewShop = new ListViewGoods(Home.goodsShop, ""));

			listViewShop.Dock = DockStyle.Left;
			listViewShop.DoubleClick += new EventHandler(remove);
			listViewShop.ContextMenu = new ContextMenu();
			listViewShop.ContextMenu.Popup += new EventHandler(shopPopup);


		Controls.Add(listViewOwn = new ListViewGoods());

			listViewOwn.Dock = DockStyle.Right;
			listViewOwn.DoubleClick += new EventHandler(add);
			listViewOwn.ContextMenu = new ContextMenu();
			listViewOwn.ContextMenu.Popup += new EventHandler(ownPopup);
				

		Controls.Add(panel = new Panel());
			panel.Dock = DockStyle.Bottom;
			panel.Height = 64;
			panel.BorderStyle = BorderStyle.Fixed3D;

			// Each label and track-bar pair fills a 320-pixel column: for i=1 the label sits at
			// x=320 and is 56 wide, and the bar starts at x=376.
			int y = 8;
			int width = 320;
			for (int i=0 ; i<(int)enumTrackBar.len ; i++) {
				Label label = labelTrackBar[i] = new Label();

				panel.Controls.Add(label);
				label.TextAlign = ContentAlignment.TopRight;
				label.Location = new Point(width * i, y);
				label.Width = 56;

				TrackBar trackBar = this.trackBar[i] = new TrackBar();

				panel.Controls.Add(trackBar);
				// The range is 0 to 10, and the handlers multiply by 10, so the percentages run
				// from 0 to 100.
				trackBar.SetRange(0, 10);
				trackBar.Width = 224;
				trackBar.Location = new Point(width * i + label.Width, y);
			}

			// update writes Value and these handlers call update, so the nested call writes the
			// same Value again and no further change event follows.
			trackBar[(int)enumTrackBar.sell].ValueChanged += new EventHandler(trackBarSell_ValueChanged);
			trackBar[(int)enumTrackBar.buy].ValueChanged += new EventHandler(trackBarBuy_ValueChanged);


		Controls.Add(toolBar = new ToolBar());
			toolBar.Buttons.AddRange(new ToolBarButton[] {
				new ToolBarButton("入金"),
				new ToolBarButton("出金"),
				new ToolBarButton("改築")
			});
			// Only the money buttons get fixed tooltips here; update sets the upgrade button's
			// tooltip to match its state.
			toolBar.Buttons[(int)enumButton.moneyIn].ToolTipText = "所持金を経営資金に加えます。";
			toolBar.Buttons[(int)enumButton.moneyOut].ToolTipText = "経営資金から所持金に引き出します。";
			toolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar_ButtonClick);

			Controls.Add(statusBar = new StatusBar());
				statusBar.SizingGrip = false;

				for (int i=0 ; i<(int)enumPanel.len ; i++) {
					statusBar.Panels.Add("");
				}

				statusBar.Panels[(int)enumPanel.money].AutoSize = StatusBarPanelAutoSize.Contents;
				statusBar.Panels[(int)enumPanel.message].AutoSize = StatusBarPanelAutoSize.Spring;

				statusBar.ShowPanels = true;

		// Every control starts hidden and is shown only when update finds that the shop exists.
		foreach (Control control in Controls) {
			control.Visible = false;
		}

		update();
	}

	public void update() {
		//表示切り替え
		if (0 <= Home.grade[(int)Home.enumHouse.shop]) {
			foreach (Control control in Controls) {
				control.Visible = true;
			}
		} else {
			foreach (Control control in Controls) {
				control.Visible = false;
			}

			return;
		}


		int grade = Home.grade[(int)Home.enumHouse.shop];

		if (grade < 0) {
			return;
		}

		Text = Home.houses[(int)Home.enumHouse.shop][grade].name;
		listViewShop.update();
		listViewOwn.update();

		labelTrackBar[(int)enumTrackBar.sell].Text = "販売価格\n" + Home.sellPrice + "%";
		// Integer division rounds down, so a price of 75 sets the bar to 7, and the change handler
		// then stores 70.
		trackBar[(int)enumTrackBar.sell].Value = Home.sellPrice / 10;

		labelTrackBar[(int)enumTrackBar.buy].Text = "買取価格\n" + Home.buyPrice + "%";
		trackBar[(int)enumTrackBar.buy].Value = Home.buyPrice / 10;

		ColumnHeader columnShop = listViewShop.Columns[0];
		// The header shows the number of goods on display against the current grade's quality
		// value, which getCanAdd uses as the display limit.
		columnShop.Text = "商品 (" + Home.goodsShop.count + "/" + Home.houses[(int)Home.enumHouse.shop][grade].quality + ")";
		statusBar.Panels[(int)enumPanel.money].Text = "経営資金: " + Util.lToString(Home.money) + "G";

		//アップグレードボタンの状態を変える。
		ToolBarButton buttonUpgrade = toolBar.Buttons[(int)enumButton.upgrade];

		// No upgrade past the shop's last grade; upgrades stay disabled while days remain on a
		// build in progress.
		if (Home.houses[(int)Home.enumHouse.shop].Length-1 <= grade) {
			buttonUpgrade.Enabled = false;
			buttonUpgrade.ToolTipText = "これ以上の改築は出来ません。";
		} else if (0 < Home.days[(int)Home.enumHouse.shop]) {
			buttonUpgrade.Enabled = false;
			buttonUpgrade.ToolTipText = "改築完了まで " + Home.days[(int)Home.enumHouse.shop] + "日";
		} else {
			buttonUpgrade.Enabled = true;
			buttonUpgrade.ToolTipText = "商店を改築して、商品の陳列数を増やします。";
		}
	}

	/// <summary>
	/// Returns an empty string when adding is allowed, or else the warning text to show.
	/// </summary>
	string getCanAdd() {
		if (listViewOwn.SelectedIndices.Count <= 0) {
			return "陳列する道具を選択して下さい！";
		}

		if (Home.houses[(int)Home.enumHouse.shop][Home.grade[(int)Home.enumHouse.shop]].quality <= Home.goodsShop.count) {
			return "売り場が一杯です！";
		}

		return "";
	}

	void add(object sender, EventArgs e) {
		string r = getCanAdd();
		if (r != "") {
			MessageBox.Show(r, "陳列", MessageBoxButtons.OK , MessageBoxIcon.Warning);
			return;
		}

		// Only the first selected row is moved, even if more than one is selected.
		int id = listViewOwn.SelectedIndices[0];
		string name = Character.data[Game.player].goods[id].getName();

		// The item reference moves into the first empty shop slot and the player's slot is
		// cleared, so the item ends up in only one collection.
		Home.goodsShop[Home.goodsShop.getEmptyID()] = Character.data[Game.player].goods[id];
		Character.data[Game.player].goods[id] = null;

		FormBase.update();

		int grade = Home.grade[(int)Home.enumHouse.shop];
		statusBar.Panels[(int)enumPanel.message].Text = Home.houses[(int)Home.enumHouse.shop][grade].name + "に " + name + " を陳列しました。";
	}

	string getCanRemove() {
		if (listViewShop.SelectedIndices.Count <= 0) {
			return "撤去する商品を選択して下さい！";
		}

		// The inventory counts as full once count reaches len, and then no empty slot is left for
		// the item coming back.
		if (Character.data[Game.player].goods.len <= Character.data[Game.player].goods.count) {
			return "所持品が一杯です！";
		}

		return "";
	}

	void remove(object sender, EventArgs e) {
		string r = getCanRemove();
		if (r != "") {
			MessageBox.Show(r, "撤去", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

		int id = listViewShop.SelectedIndices[0];
		string name = Home.goodsShop[id].getName();

		// This mirrors add: the item goes into the player's first empty slot and the shop slot is
		// cleared.
		Character.data[Game.player].goods[Character.data[Game.player].goods.getEmptyID()] = Home.goodsShop[id];
		Home.goodsShop[id] = null;

		FormBase.update();

		int grade = Home.grade[(int)Home.enumHouse.shop];
		statusBar.Panels[(int)enumPanel.message].Text = Home.houses[(int)Home.enumHouse.shop][grade].name + "から " + name + " を撤去しました。";
	}

	void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
		// The name is read before the switch for use in the log text; it indexes by grade, which
		// update keeps non-negative whenever these buttons are visible.
		string houseName = Home.houses[(int)Home.enumHouse.shop][Home.grade[(int)Home.enumHouse.shop]].name;
		
		switch ((enumButton)toolBar.Buttons.IndexOf(e.Button)) {

		case enumButton.moneyIn:
			if (Character.data[Game.player].money <= 0) {
				MessageBox.Show("所持金がありません！", "入金", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The dialog bounds the amount from 1 to the player's money, and the chosen amount is
			// read afterwards from the static FormNum.num.
			if (new FormNum(1, Character.data[Game.player].money).ShowDialog() != DialogResult.OK) {
				return;
			}

			// The same amount is added to one side and taken from the other, so the combined total
			// does not change.
			Home.money += FormNum.num;
			Character.data[Game.player].money -= FormNum.num;

			string s = houseName + "に " + Util.lToString(FormNum.num) + "G を入金";
			TextBoxLog.writeLine(s + "した。");
			MessageBox.Show(s + "しました。", "入金", MessageBoxButtons.OK, MessageBoxIcon.Information);

			break;

		case enumButton.moneyOut:
			if (Home.money <= 0) {
				MessageBox.Show("経営資金がありません！", "出金", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if (new FormNum(1, Home.money).ShowDialog() != DialogResult.OK) {
				return;
			}
				
			Character.data[Game.player].money += FormNum.num;
			Home.money -= FormNum.num;

			string houseMessage = houseName + "から " + Util.lToString(FormNum.num) + "G を出金";

			TextBoxLog.writeLine(houseMessage + "した。");
			MessageBox.Show(houseMessage + "しました。", "出金", MessageBoxButtons.OK, MessageBoxIcon.Information);

			break;

		case enumButton.upgrade:
			// Home.upgrade(Home.enumHouse.shop) is called; the FormBase.update call after the
			// switch follows it, and update() sets the upgrade button's state from Home.grade and
			// Home.days.
			Home.upgrade(Home.enumHouse.shop);

			break;
		}

		// Runs after every completed case; the early returns for a missing balance or a cancelled
		// dialog skip it.
		FormBase.update();
	}

	void trackBarSell_ValueChanged(object sender, System.EventArgs e) {
		TrackBar trackBar = (TrackBar)sender;

		Home.sellPrice = trackBar.Value * 10;

		update();
	}

	void trackBarBuy_ValueChanged(object sender, System.EventArgs e) {
		TrackBar trackBar = (TrackBar)sender;

		Home.buyPrice = trackBar.Value * 10;

		update();
	}

	/// <summary>
	/// The menu is rebuilt each time it opens and is left empty when nothing is selected.
	/// </summary>
	void shopPopup(object sender, EventArgs e) {
		Menu.MenuItemCollection menuItems = ((ContextMenu)sender).MenuItems;

		menuItems.Clear();

		if (listViewShop.SelectedIndices.Count <= 0) {
			return;
		}

		menuItems.Add("撤去", new EventHandler(remove));
	}

	void ownPopup(object sender, EventArgs e) {
		Menu.MenuItemCollection menuItems = ((ContextMenu)sender).MenuItems;

		menuItems.Clear();

		if (listViewOwn.SelectedIndices.Count <= 0) {
			return;
		}

		menuItems.Add("陳列", new EventHandler(add));
	}
}
