/*
 * Builds the player's home and works each of its parts through their tab pages: the main house,
 * the shop, the atelier and the warehouse, along with a newborn's naming. home gives the player
 * 100000000 money and opens the home page, which starts building the hut. part marks the main
 * house and the chosen part at grade 0 in the player's city, then selects the tab whose index
 * equals the enumHouse value.
 */
using System;
using System.Windows.Forms;
using Xunit;

public class HomeTests {
	private readonly Character player = Play.newGame();

	private TabPageHome home() {
		player.money = 100000000;
		return Play.page<TabPageHome>();
	}

	/// <summary>The home built here with the part _house, and that part's page open.</summary>
	private T part<T>(Home.enumHouse _house) where T : TabPage {
		// Grade 0 is the value the first test sees once the hut is finished.
		Home.grade[(int)Home.enumHouse.main] = Home.grade[(int)_house] = 0;
		Home.cityID = City.getID(player.point);
		home();
		TabPageHome.tabControl.SelectedIndex = (int)_house;
		// Pumped so the new selection is shown before SelectedTab is cast to T.
		Modal.pump();
		return (T)TabPageHome.tabControl.SelectedTab;
	}

	[Fact]
	public void BuildingTakesTheMoneyAndIsDoneAfterItsDays() {
		home();
		// Opening the page charges the hut's price and sets its countdown to daysMax. That many
		// days bring it to grade 0.
		Assert.Equal(100000000 - Home.houses[0][0].price, player.money);
		Assert.Equal(Home.houses[0][0].daysMax, Home.days[0]);
		for (int i = 0; i < Home.houses[0][0].daysMax; i++) {
			Home.advanceDay();
		}
		Assert.Equal(0, Home.grade[0]);
		Assert.True(Modal.last("自宅の 小屋 が完成しました。"));

		Play.click(Play.field<ToolBar>(TabPageHome.tabPageHomeMain, "toolBar"), 0);
		// The main page's first button starts the next grade, charging its price on top of the
		// first.
		Assert.Equal(100000000 - Home.houses[0][0].price - Home.houses[0][1].price, player.money);
		Assert.Equal(Home.houses[0][1].daysMax, Home.days[0]);
	}

	[Fact]
	public void MainHouseHiresDismissesAndSleepsWithTheSpouse() {
		Character spouse = Character.addRand(player.tribe);
		spouse.sex = player.sex == Character.sexType.male ? Character.sexType.female : Character.sexType.male;
		spouse.spouse = player.id;
		player.spouse = spouse.id;
		spouse.point = player.point;
		player.age = spouse.age = 20;
		TabPageHomeMain main = part<TabPageHomeMain>(Home.enumHouse.main);
		ListViewCharacter list = Play.field<ListViewCharacter>(main, "listView");
		// The first command sleeps with the spouse. The second toggles hiring: one click makes the
		// player the spouse's leader, and the next sets the spouse back to leading itself.
		Menu.MenuItemCollection items = Play.commands(list, spouse);
		Assert.Equal("子作りをして寝る", items[0].Text);
		items[1].PerformClick();
		Assert.Equal(player.id, spouse.leader);
		Play.commands(list, spouse)[1].PerformClick();
		Assert.Equal(spouse.id, spouse.leader);

		int day = Game.day;
		Play.withRand(0, () => {
			Play.commands(list, spouse)[0].PerformClick();
		});
		Assert.Equal(day + 1, Game.day);
		Character mother = player.sex == Character.sexType.female ? player : spouse;
		// getUnborn returns a negative value when there is no unborn child, so a value of 0 or
		// more means a child was conceived.
		Assert.True(0 <= mother.getUnborn());
		Assert.Contains(" と一夜を共にした。", TextBoxLog.log);

		// Weak, a mother keeps a child due in a few days and loses one just conceived.
		Character unborn = Character.data[mother.getUnborn()];
		// Saves the conception date so it can be restored once the due date has been moved to
		// three days ahead.
		int[] conceived = { unborn.month, unborn.day };
		unborn.month = Game.month;
		unborn.day = Game.day + 3;
		// Both days run at 30 percent life. Only the due date changes, and that decides between
		// keeping the child and losing it.
		mother.life = mother.getFullPower() * 0.3f;
		Game.advanceDay();
		Assert.Equal(unborn.id, mother.getUnborn());
		unborn.month = conceived[0];
		unborn.day = conceived[1];
		mother.life = mother.getFullPower() * 0.3f;
		Game.advanceDay();
		Assert.True(mother.getUnborn() < 0);
		Assert.Contains(Modal.seen, s => s.Contains(mother.name + " が流産しました…"));
	}

	[Fact]
	public void ShopDisplaysTakesBackHoldsMoneyAndSells() {
		TabPageHomeShop shop = part<TabPageHomeShop>(Home.enumHouse.shop);
		ListViewGoods[] lists = { Play.field<ListViewGoods>(shop, "listViewShop"), Play.field<ListViewGoods>(shop, "listViewOwn") };
		player.goods.clear();
		player.goods[0] = new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.iron, 50);
		Goods sword = player.goods[0];
		FormBase.update();
		// A double-click moves the same instance between the player's pack and the shop, leaving
		// the pack empty.
		Play.call(Play.select(lists[1], 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Same(sword, Home.goodsShop[0]);
		Assert.Equal(0, player.goods.count);
		Play.call(Play.select(lists[0], 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Same(sword, player.goods[0]);

		string[] amounts = { "many", "1000" };
		int typed = 0;
		Modal.reset(form => {
			if (!(form is FormNum)) { return Play.yes(form); }
			// Types each amount in order and presses OK after each. For a deposit, "many" is
			// rejected and 1000 accepted. For a withdrawal, 1001 exceeds the 1000 held and 400
			// leaves 600.
			for (typed = 0; typed < amounts.Length; typed++) {
				Modal.find<TextBox>(form, t => true).Text = amounts[typed];
				Modal.button(form, "OK").PerformClick();
			}
			return DialogResult.None;
		});
		ToolBar toolBar = Play.field<ToolBar>(shop, "toolBar");
		Play.click(toolBar, 0);
		// The dialog indices depend on the order in which the dialogs appear.
		Assert.Contains("数値として認識出来ません！", Modal.seen[1]);
		Assert.Equal(1000, Home.money);
		Assert.Equal(100000000 - 1000, player.money);
		amounts = new[] { "1001", "400" };
		Play.click(toolBar, 1);
		Assert.Contains("値が大きすぎです！", Modal.seen[4]);
		Assert.Equal(600, Home.money);

		Play.field<TrackBar[]>(shop, "trackBar")[0].Value = 4;
		Play.field<TrackBar[]>(shop, "trackBar")[1].Value = 3;
		// Each track bar step is worth 10 percent, so 4 gives a sell price of 40 and 3 gives a buy
		// price of 30.
		Assert.Equal(40, Home.sellPrice);
		Assert.Equal(30, Home.buyPrice);
		Home.goodsShop[0] = sword;
		Home.money = 100000000;
		// Every draw at 0.55 makes the day sell the sword and stock four goods. Money ends
		// strictly below the start plus 40 percent of the sword's price, so the bought stock must
		// have cost money.
		Play.withRand(0.55, () => {
			Home.advanceDay();
			Home.doCommand();
		});
		Assert.DoesNotContain(sword, Home.goodsShop.data);
		Assert.Equal(4, Home.goodsShop.count);
		Assert.True(Home.money < 100000000 + sword.getPrice() * 40 / 100);
	}

	[Fact]
	public void AtelierMakesTheChosenModelAndMeltsItBack() {
		TabPageHomeAtelier atelier = part<TabPageHomeAtelier>(Home.enumHouse.atelier);
		player.goods.clear();
		player.goods[0] = new Ingot(Goods.enumMaterial.iron, 100);
		FormBase.update();
		ListViewGoods own = Play.field<ListViewGoods>(atelier, "listViewOwn");
		Play.select(own, 0);
		// The make list's rows follow Weapon.enumModel, so this row is the axe.
		Play.select(Play.field<ListView[]>(atelier, "listViewMake")[0], (int)Weapon.enumModel.axe);
		Play.click(Play.field<ToolBar>(atelier, "toolBar"), 0);
		Weapon axe = (Weapon)player.goods[1];
		Assert.Equal(Weapon.enumModel.axe, axe.model);
		// The axe's weight is taken from the 100-weight ingot, compared to 3 decimal places.
		Assert.Equal(100 - axe.getWeight(), ((Ingot)player.goods[0]).weight, 3);
		Assert.True(player.command);

		// The first command on the axe's row melts it back into an ingot of the axe's weight.
		Play.commands(own, 1)[0].PerformClick();
		Assert.Equal(axe.getWeight(), ((Ingot)player.goods[1]).weight, 3);
	}

	[Fact]
	public void WarehouseTakesInAndGivesBack() {
		TabPageHomeWare ware = part<TabPageHomeWare>(Home.enumHouse.ware);
		ListViewGoods[] lists = Play.field<ListViewGoods[]>(ware, "listView");
		player.goods.clear();
		player.goods[0] = new Ingot(Goods.enumMaterial.iron, 10);
		Goods ingot = player.goods[0];
		FormBase.update();
		// Rows move between the own list and the home list, both indexed by
		// ListViewGoods.enumList.
		Play.call(Play.select(lists[(int)ListViewGoods.enumList.own], 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Same(ingot, Home.goodsWarehouse[0]);
		Assert.Equal(0, player.goods.count);
		Play.call(Play.select(lists[(int)ListViewGoods.enumList.home], 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Same(ingot, player.goods[0]);
		Assert.Equal(0, Home.goodsWarehouse.count);
	}

	[Fact]
	public void NewbornIsNamedAndAnEmptyNameRefused() {
		Character baby = Character.addRand(player.tribe);
		baby.mother = player.id;
		baby.leader = baby.id;
		// An age of -1 with today's date makes the next advanceDay bring the birth, leaving age 0.
		baby.age = -1;
		baby.month = Game.month;
		baby.day = Game.day;
		Modal.reset(form => {
			if (!(form is FormNameEntry)) { return Play.yes(form); }
			// The empty name is tried first and refused with a message. Hanako is then accepted.
			foreach (string name in new[] { "", "Hanako" }) {
				Modal.find<TextBox>(form, t => true).Text = name;
				Modal.button(form, "OK").PerformClick();
			}
			return DialogResult.None;
		});
		baby.advanceDay();
		Assert.Equal("Hanako", baby.name);
		Assert.Equal(0, baby.age);
		Assert.Contains(Modal.seen, s => s.Contains("名前を入力して下さい！"));
	}
}
