/*
 * A market tab for the city at the player's position. A left tab control has one page for each of
 * the city's two shops, and a right list shows the player's goods. Buying moves the selected item
 * into the player's first empty slot and subtracts getPrice. Selling pays half of getPrice and
 * moves the item into the selected shop's first empty slot. The checkCanBuy and checkCanSell
 * methods return a warning or an empty string, and both the actions and the context-menu Enabled
 * state depend on them.
 */
using System;
using System.Windows.Forms;

public class TabPageMarket : TabPage {
	const int len = 256;

	//私有属性/方法/事件
	TabControl tabControl;
	TabPage[] tabPage = new TabPage[2];
	ListViewGoods[] listViewBuy = new ListViewGoods[2];
	ListViewGoods listViewSell;
	StatusBar statusBar;

	public TabPageMarket() :
		base() {
		Text = "市場";

		// The lists are bound to this city's shop collections when the page is built, while buy
		// and sell look the city up again on each call.
		City city = City.data[City.getID(Character.data[Game.player].point)];

		Controls.Add(tabControl = new TabControl());
			tabControl.Width = 288;//90% of 320
			tabControl.Dock = DockStyle.Left;

			// The page index equals the shop index, and checkCanSell compares it with
			// City.enumShop values.
			for (int i=0 ; i<2 ; i++) {
				TabPage tabPage = this.tabPage[i] = new TabPage();

				tabControl.TabPages.Add(tabPage);
			
				tabPage.Text = city.shop[i].name;

				ListViewGoods listViewBuy = this.listViewBuy[i] = new ListViewGoods(city.shop[i].goods, "商品");

				tabPage.Controls.Add(listViewBuy);

				listViewBuy.Dock = DockStyle.Fill;
				listViewBuy.DoubleClick += new EventHandler(buy);
				listViewBuy.ContextMenu = new ContextMenu();
				listViewBuy.ContextMenu.Popup += new EventHandler(buyPopup);
			}

				Controls.Add(listViewSell = new ListViewGoods(Character.data[Game.player].goods, "所持品"));

				listViewSell.Dock = DockStyle.Right;
				listViewSell.DoubleClick += new EventHandler(sell);

				listViewSell.ContextMenu = new ContextMenu();
				listViewSell.ContextMenu.Popup += new EventHandler(sellPopup);

				Controls.Add(statusBar = new StatusBar());
				statusBar.Text = "売買する道具をダブルクリックして下さい。";

		update();
	}

	public void update() {

		for (int i=0 ; i<listViewBuy.Length ; i++) {
			listViewBuy[i].update();
		}

		listViewSell.update();
	}

	//購入が可能かチェック
	string checkCanBuy() {
		if (listViewBuy[this.tabControl.SelectedIndex].SelectedIndices.Count < 1) {
			return "購入する道具を選択して下さい！";
		}


		City city = City.data[City.getID(Character.data[Game.player].point)];
		Goods.Collection goodsList = city.shop[tabControl.SelectedIndex].goods;
		ListView listViewTemp = listViewBuy[tabControl.SelectedIndex];

		if (listViewTemp.SelectedIndices.Count < 1) {
			return "購入する商品を選んで下さい。";
		}

		// The selected row index is used directly as an index into the shop collection.
		Goods goods = goodsList[listViewTemp.SelectedIndices[0]];
		//持ち金が足りるか
		if (Character.data[Game.player].money < goods.getPrice()) {
			return "所持金が足りません！";
		}

		//持ち物に空きがあるか
		if (Character.data[Game.player].goods.getEmptyID() < 0) {
			return "持ち物が一杯です！";
		}

		return "";
	}

	//購入
	void buy(object sender, EventArgs e) {
		string r = checkCanBuy();

		if (r != "") {
			MessageBox.Show(r, "購入", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

				ListView listView = listViewBuy[tabControl.SelectedIndex];

				City city = City.data[City.getID(Character.data[Game.player].point)];
				Goods.Collection goodsList = city.shop[tabControl.SelectedIndex].goods;
				Goods goods = goodsList[listView.SelectedIndices[0]];

	//受取処理
				Character.data[Game.player].goods[Character.data[Game.player].goods.getEmptyID()] = goods;

				Character.data[Game.player].money -= goods.getPrice();

				goodsList[listView.SelectedIndices[0]] = null;

				statusBar.Text = goods.getName() + " を " + Util.lToString(goods.getPrice()) + "G で購入しました。";

		FormBase.update();
	}


	//売却が可能かチェック
	string checkCanSell() {
		if (listViewSell.SelectedIndices.Count < 1) {
			return "売却する道具を選択して下さい！";
		}

		City city = City.data[City.getID(Character.data[Game.player].point)];
		Goods goods = Character.data[Game.player].goods[listViewSell.SelectedIndices[0]];

		//売る相手がいるか
		City.enumShop store = City.enumShop.none;
		switch(goods.type) {
		case Goods.enumType.weapon:
		case Goods.enumType.shield:
		case Goods.enumType.equip:
		case Goods.enumType.ingot:
			store = City.enumShop.arm;
			break;
		case Goods.enumType.food:
			store = City.enumShop.food;
			break;
		}

		// An item can be sold only on the tab of the shop that deals in its type.
		if ((int)store != tabControl.SelectedIndex) {
			return goods.getName() + " は " + city.shop[tabControl.SelectedIndex].name + " では売却出来ません！";
		}

		if (city.shop[(int)store].goods.getEmptyID() < 0) {
			return city.shop[(int)store].name + "の棚が一杯なので現在買い取りを中止しています！";
		}

		return "";
	}

	//売却
	void sell(object sender, EventArgs e) {
		string r = checkCanSell();

		if (r != "") {
			MessageBox.Show(r, "売却", MessageBoxButtons.OK, MessageBoxIcon.Warning);

			return;
		}

		Goods goods = Character.data[Game.player].goods[listViewSell.SelectedIndices[0]];
		
			//売却処理
		long price = goods.getPrice()/2;
			Character.data[Game.player].money += price;


			City city = City.data[City.getID(Character.data[Game.player].point)];
			// The selected tab is used as the target shop; checkCanSell has already confirmed that
			// it is the matching store and that it has a free slot.
			Goods.Collection goodsList = city.shop[tabControl.SelectedIndex].goods;

			goodsList[goodsList.getEmptyID()] = goods;

			Character.data[Game.player].goods[listViewSell.SelectedIndices[0]] = null;
			statusBar.Text = goods.getName() + " を " + Util.lToString(price) + "G で売却しました。";

		FormBase.update();
	}

	void buyPopup(object sender, EventArgs e) {
		Menu.MenuItemCollection menuItems = ((ContextMenu)sender).MenuItems;

		menuItems.Clear();

		if (listViewBuy[tabControl.SelectedIndex].SelectedIndices.Count < 1) {
			return;
		}

		menuItems.Add("購入", new EventHandler(buy));

		// The entry still appears but is disabled when the check fails.
		if (checkCanBuy() != "") {
			menuItems[menuItems.Count-1].Enabled = false;
		}
	}

	void sellPopup(object sender, EventArgs e) {
		Menu.MenuItemCollection menuItems = ((ContextMenu)sender).MenuItems;

		menuItems.Clear();

		if (this.listViewSell.SelectedIndices.Count < 1) {
			return;
		}

		menuItems.Add("売却", new EventHandler(sell));

		if (checkCanSell() != "") {
			menuItems[menuItems.Count-1].Enabled = false;
		}
	}
}
