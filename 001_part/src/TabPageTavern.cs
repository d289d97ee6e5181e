/*
 * Builds the tavern tab: a character list filling the page, a status bar and a right-click menu
 * rebuilt on every popup from the selection and the player's state. Menu items route to drink,
 * join, part and marry, which act on Character.data through the Game.player index. Double-clicking
 * a row drinks directly, and selection changes point Control3DCharacter at the chosen character or
 * back at the player.
 */
using System;
using System.Windows.Forms;

public class TabPageTavern : TabPage
{
	enum enumColumn
	{
		name = 0,
		status = 1,
		relation = 2,
		friend = 3,
		fame = 4,
		salary = 5,

		tribe = 6,
		sex = 7,
		age = 8,
		height = 9,
		weight = 10,

		fight = 11,				// 戦闘技術
		charm = 12,				// 魅力
		wisdom = 13,			// 知識
		smith = 14,				// 鍛冶

		len = 15
	}

	public ListViewCharacter listView;

	StatusBar statusBar;
	bool[] reverse = new bool[(int)enumColumn.len];

	public TabPageTavern() {
		Text = "酒場";

		listView = new ListViewCharacter(ListViewCharacter.enumFilter.tavern);
		Controls.Add(listView);
		listView.Dock = DockStyle.Fill;
		listView.SelectedIndexChanged += new EventHandler(listView_SelectedIndexChanged);
		listView.DoubleClick += new EventHandler(listView_DoubleClick);
		listView.ContextMenu = new ContextMenu();
		listView.ContextMenu.Popup += new EventHandler(popup);

		statusBar = new StatusBar();
		Controls.Add(statusBar);

		// サイズを規定値に固定
		statusBar.SizingGrip = false;

		statusBar.Text = "キャラクターを右クリックして、コマンドを選んで下さい。";
	}

	public void update() {
		City city = City.data[City.getID(Character.data[Game.player].point)];

		listView.update();
	}

	void listView_SelectedIndexChanged(object sender, EventArgs e) {
		if (listView.SelectedIndices.Count <= 0) {
			Control3DCharacter.id = Game.player;
		}
		else {
			Control3DCharacter.id = listView.list[listView.SelectedIndices[0]];
		}
	}

	void drink(object sender, EventArgs e) {
		string s = "";

		// The command flag marks the player's action for the day as used; Game.doCommand is called
		// only after the payment check passes.
		if (Character.data[Game.player].command) {
			MessageBox.Show("今日は行動済みです！", this.Text,
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

		int price = Tavern.price;
		Character sub = null;

		// Selecting the player's own row counts as drinking alone; any other character doubles the
		// price, so a base of 100 becomes 200.
		if (0 < listView.SelectedIndices.Count) {
			if (listView.list[listView.SelectedIndices[0]] != Character.data[Game.player].id) {
				sub = Character.data[listView.list[listView.SelectedIndices[0]]];
				price *= 2;
				s = sub.name + " と";
			}
		}

		if (Character.data[Game.player].money < price) {
			MessageBox.Show("お金が足りません！", this.Text,
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

		s += "酒を飲みました。\n飲み代 " + Util.lToString(price) + "G を支払いました。";

		Tavern.drink(Character.data[Game.player], sub);

		Game.doCommand();

		update();
		statusBar.Text = s;
	}

	void listView_DoubleClick(object sender, EventArgs e) {
		drink(sender, e);
	}

	void join(object sender, EventArgs e) {
		string s = "";
		// Reading SelectedIndices[0] relies on the menu offering this item only when a row is
		// selected.
		if (!Character.join(listView.list[listView.SelectedIndices[0]], ref s)) return;
		statusBar.Text = s;
	}

	void part(object sender, EventArgs e) {
		string s = "";
		if (!Character.part(listView.list[listView.SelectedIndices[0]], ref s)) return;
		statusBar.Text = s;
	}

	/// <summary>
	/// Returns an empty string when a proposal is allowed, otherwise the message of the first
	/// failed check, so the order of the checks decides which reason is shown.
	/// </summary>
	string checkCanMarry() {
		if (listView.SelectedIndices.Count <= 0)
			return "対象を選択して下さい";

		Character self = Character.data[Game.player];
		Character other = Character.data[listView.list[listView.SelectedIndices[0]]];

		if (0 <= self.spouse)
			return self.name + " は既婚です";

		if (self.tribe != other.tribe)
			return "種族が違うので結婚出来ません";
		if (self.sex == other.sex)
			return "同性なので結婚出来ません";

		if (0 <= other.spouse)
			return other.name + " は既に既婚です";

		if (Home.grade[0] < 0)
			return "結婚するには家が必要です";
		if (Home.cityID != City.getID(self.point))
			return "結婚はあなたの自宅のある都市で行ってください";

		if (self.money < Temple.price[Temple.enumPrice.marry])
			return "教会への寄付金" + Temple.price[Temple.enumPrice.marry] + "が足りません";

		return "";
	}

	void marry(object sender, EventArgs e) {
		int id = listView.list[listView.SelectedIndices[0]];
		string s = checkCanMarry();
		if (s != "") {
			MessageBox.Show(s, "プロポーズ",
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}

		Character other = Character.data[id];

		if (MessageBox.Show(other.name + "にプロポーズしますか？", "プロポーズ",
			MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
			return;

		// 好感度が25以上でプロポーズを受けてくれる
		if (25 <= other.friend && 0f < Character.data[Game.player].skills[Skill.enumType.charm].ability -
			other.skills[Skill.enumType.charm].ability + Character.data[Game.player].fame) {

			// Acceptance also needs player charm minus partner charm plus player fame to be above
			// zero, for example 40 − 60 + 25 = 5. Only then is the donation taken and the spouse
			// set on both sides.
			Character.data[Game.player].money -= Temple.price[Temple.enumPrice.marry];

			Character.data[Game.player].spouse = other.id;
			other.spouse = Character.data[Game.player].id;

			// Every living character who shares the player's leader has its action for the day
			// used up by the wedding.
			for (int i = 0; i < Character.data.len; i++) {
				Character data = Character.data[i];
				if (data != null) {
					if (data.leader == Character.data[Game.player].leader) {
						if (data.checkLive()) {
							data.command = true;
						}
					}
				}
			}

			TextBoxLog.writeLine(Character.data[Game.player].name + " が " + other.name + " と結婚した。");

			string msg = "プロポーズは承諾されました。結婚式を挙げました。";

			statusBar.Text = msg;

			MessageBox.Show(msg, "プロポーズ成功",
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		else {
			TextBoxLog.writeLine(Character.data[Game.player].name + " が " + other.name + " にプロポーズを断られた。");

			// A refused proposal halves positive friendship, so 30 becomes 15.
			if (0f < other.friend) {
				other.friend /= 2;
				TextBoxLog.writeLine(Character.data[Game.player].name + " と " + other.name + " の仲が気まずくなった。");
			}

			string msg = "プロポーズに失敗しました！" + other.name + " との仲が気まずくなりました。";

			statusBar.Text = msg;

			MessageBox.Show(msg, "プロポーズ失敗",
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		// Runs on both outcomes so other views reflect the new money, spouse and friendship
		// values.
		FormBase.update();
	}

	void popup(object sender, EventArgs e) {
		Menu.MenuItemCollection items = ((ContextMenu)sender).MenuItems;

		items.Clear();

		// Items are cleared first so entries from the last popup never linger; with no selection
		// the menu stays empty.
		if (listView.SelectedIndices.Count < 1) return;

		Character c = Character.data[listView.list[listView.SelectedIndices[0]]];

		string drinkLabel;

		if (c == Character.data[Game.player]) {
			drinkLabel = "一人で";
		} else {
			drinkLabel = "一緒に";
		}

		drinkLabel += "酒を飲む";

		items.Add(drinkLabel, new EventHandler(drink));
		if (Character.data[Game.player].command) {
			items[items.Count - 1].Enabled = false;
		}

		if (c != Character.data[Game.player]) {
			// Characters led by the player get a dismiss item, disabled for the dead; others get a
			// hire item only while the party is below App.memberMax.
			if (c.leader == Character.data[Game.player].id) {
				items.Add("解雇する", new EventHandler(part));
				if (!c.checkLive()) {
					items[items.Count - 1].Enabled = false;
				}
			} else {
				if (Character.data[Game.player].getMemberCount() < App.memberMax) {
					items.Add("雇用する", new EventHandler(join));
					// Hire cost is the salary prorated over the days left, including today: a
					// salary of 300, a 30-day month and day 21 give 300 × 10 / 30 = 100. The item
					// is disabled if the player can't pay that or already has 8 or more members.
					int salary = (int)(c.getSalary() * (float)(Game.dayMax[Game.month] - Game.day + 1)
						/ Game.dayMax[Game.month]);

					if (Character.data[Game.player].money < salary ||
						8 <= Character.data[Game.player].getMemberCount()) {
						items[items.Count - 1].Enabled = false;
					}
				}
			}

			string proposeLabel = "プロポーズする";
			string canMarry = checkCanMarry();

			// The reason is appended to the label only while the player is unmarried, but the item
			// is disabled whenever any check fails.
			if (Character.data[Game.player].spouse < 0 && canMarry != "")
				proposeLabel += " (" + canMarry + ")";

			items.Add(proposeLabel, new EventHandler(marry));
			if (canMarry != "") {
				items[items.Count - 1].Enabled = false;
			}
		}
	}
}
