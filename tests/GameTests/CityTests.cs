/*
 * Drives the city screens of the game through their controls and checks the player's money, goods,
 * fame and day, and the dialog texts shown. Every fact works on the character Play.newGame
 * returns, made anew because xUnit builds a fresh instance of the class for each fact. Each test
 * reaches a tab page or toolbar, selects rows and raises OnDoubleClick, context-menu, popup or
 * column-click events the way a user would. Modal keeps the texts of the dialogs shown in seen and
 * last, and its answer or reset decides how each dialog is answered. The stranger helper picks a
 * tavern guest who is on their own, for the hiring, proposal, burial and party tests.
 */
using System;
using System.Windows.Forms;
using Xunit;

public class CityTests {
	private readonly Character player = Play.newGame();

	[Fact]
	public void LeavingTownOpensTheMapAndHeadsArePaidOnEntry() {
		// With the goods emptied, toolbar button 0 must ask whether to leave without food, and
		// afterwards the city panel is gone and the 3D map exists.
		player.goods.clear();
		Play.click(Play.field<ToolBar>(FormBase.panelCity, "toolBar"), 0);
		Assert.Contains("食料がありませんが出発しますか？", Modal.seen[Modal.seen.Count - 1]);
		Assert.Null(FormBase.panelCity);
		Assert.NotNull(FormBase.control3DMap);

		Game.close();
		// Two heads are put in the bag between close and start, so entering the town must pay both
		// prices and empty the goods; the head message is the second-to-last dialog seen.
		Character goblin = Character.addRand(Character.enumTribe.goblin), orc = Character.addRand(Character.enumTribe.orc);
		player.goods[0] = new Head(goblin);
		player.goods[1] = new Head(orc);
		long money = player.money;
		Game.start();
		Assert.Contains("モンスターの首を", Modal.seen[Modal.seen.Count - 2]);
		Assert.Equal(money + new Head(goblin).price + new Head(orc).price, player.money);
		Assert.Equal(0, player.goods.count);
	}

	[Fact]
	public void GuildWorkPaysAndRaisesFameOnceADay() {
		TabPageGuild guild = Play.page<TabPageGuild>();
		long money = player.money;
		float fame = player.fame;
		// The row index is the work type's enum value, so guard is picked by its number. Any pay
		// of 1000 or more and any rise in fame pass, and command must be set.
		Play.call(Play.select(Play.field<ListView>(guild, "listView"), (int)Work.enumType.guard), "OnDoubleClick", EventArgs.Empty);
		Assert.True(money + 1000 <= player.money);
		Assert.True(fame < player.fame);
		Assert.True(player.command);
		// The same row is still selected, so a second try on the same day must be refused.
		Play.call(Play.field<ListView>(guild, "listView"), "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("今日は行動済です！"));
	}

	[Fact]
	public void TrainingTakesTheFeeAndRaisesTheSkill() {
		TabPageTraning traning = Play.page<TabPageTraning>();
		// Ample money and a fight potential of 80 leave room for the skill to rise. Row 2 is taken
		// as fight training, and the fee checked is Traning.Type.fight's.
		player.money = 1000000;
		player.skills[Skill.enumType.fight].potential = 80;
		float fight = player.skills[Skill.enumType.fight].ability;
		Play.call(Play.select(Play.field<ListView>(traning, "listView"), 2), "OnDoubleClick", EventArgs.Empty);
		Assert.Equal(1000000 - Traning.data[Traning.Type.fight].price, player.money);
		Assert.True(fight < player.skills[Skill.enumType.fight].ability);
	}

	[Fact]
	public void InnStayAdvancesTheDayAndIsPaidAndRefusedWithoutMoney() {
		TabPageInn inn = Play.page<TabPageInn>();
		ListView rooms = Play.field<ListView>(inn, "listView");
		player.money = 0;
		// Rooms start at Sleep type value 2, so the row is the type minus 2. With no money the
		// stay is refused and the day must still be 1.
		Play.call(Play.select(rooms, (int)Sleep.enumType.standard - 2), "OnDoubleClick", EventArgs.Empty);
		Assert.Equal(1, Game.day);

		player.money = 100000;
		// The standard room is still selected. With 100000 the night is paid at its price and the
		// day moves to 2.
		Play.call(rooms, "OnDoubleClick", EventArgs.Empty);
		Assert.Equal(2, Game.day);
		Assert.Equal(100000 - Sleep.data[Sleep.enumType.standard].price, player.money);

		// With no goods and every dialog answered No, the stable warns that it serves no meal and
		// the stay doesn't happen, so the day stays 2.
		player.goods.clear();
		Modal.reset(f => DialogResult.No);
		Play.call(Play.select(rooms, (int)Sleep.enumType.stable - 2), "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("馬小屋では食事が出ないので"));
		Assert.Equal(2, Game.day);
	}

	[Fact]
	public void MarketBuysAndSells() {
		TabPageMarket market = Play.page<TabPageMarket>();
		player.money = 100000000;
		player.goods.clear();
		ListViewGoods shop = Play.field<ListViewGoods[]>(market, "listViewBuy")[0];
		Goods bought = shop.goods[0];
		Play.call(Play.select(shop, 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Same(bought, player.goods[0]);
		Assert.Equal(100000000 - bought.getPrice(), player.money);

		// Selling the only item gives back half of what it cost, getPrice() / 2. For example, a
		// 1000 item leaves 100000000 - 1000 + 500.
		Play.call(Play.select(Play.field<ListViewGoods>(market, "listViewSell"), 0), "OnDoubleClick", EventArgs.Empty);
		Assert.Equal(0, player.goods.count);
		Assert.Equal(100000000 - bought.getPrice() + bought.getPrice() / 2, player.money);

		// Three refusals follow. With no money the purchase fails. Then every slot up to len is
		// filled with one food, so a purchase fails for lack of room, and selling that food is
		// refused and leaves the bag full.
		player.money = 0;
		Play.call(Play.select(shop, 0), "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("所持金が足りません！"));
		player.money = 100000000;
		for (int i = 0; i < player.goods.len; i++) {
			player.goods[i] = new Food(1);
		}
		FormBase.update();
		Play.call(Play.select(shop, 0), "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("持ち物が一杯です！"));
		Play.call(Play.select(Play.field<ListViewGoods>(market, "listViewSell"), 0), "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("では売却出来ません！"));
		Assert.Equal(player.goods.len, player.goods.count);

		// Below quality 50 the price rises toward the full price at 50.
		Assert.True(new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.iron, 49).getPrice() > new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.iron, 50).getPrice() * 0.9);
		Assert.True(new Shield(Shield.enumModel.normal, Goods.enumMaterial.iron, 49).getPrice() > new Shield(Shield.enumModel.normal, Goods.enumMaterial.iron, 50).getPrice() * 0.9);
		Assert.True(new Equip(Equip.enumModel.plate, Equip.enumPart.body, Goods.enumMaterial.iron, 49).getPrice() > new Equip(Equip.enumModel.plate, Equip.enumPart.body, Goods.enumMaterial.iron, 50).getPrice() * 0.9);
	}

	/// <summary>Someone on their own in the tavern.</summary>
	private Character stranger(Func<Character, bool> _match) {
		ListViewCharacter list = Play.page<TabPageTavern>().listView;
		for (int i = 0; i < list.listCount; i++) {
			// Tavern rows hold ids that are looked up in Character.data. A character whose leader
			// is their own id leads nobody else. The player is skipped, and null comes back when
			// no row matches.
			Character c = Character.data[list.list[i]];
			if (c.leader == c.id && c != player && _match(c)) { return c; }
		}
		return null;
	}

	[Fact]
	public void TavernHiresDismissesDrinksAndProposes() {
		Character other = stranger(c => true);
		// Same tribe, the other sex and no spouse, to set up the proposal near the end of the
		// test.
		other.tribe = player.tribe;
		other.sex = player.sex == Character.sexType.male ? Character.sexType.female : Character.sexType.male;
		other.spouse = -1;
		TabPageTavern tavern = Play.page<TabPageTavern>();
		player.money = 100000000;
		// Command 1 hires, which makes the player the leader. Once hired it reads as dismiss, and
		// clicking it again sets the leader back to the character's own id.
		Play.commands(tavern.listView, other)[1].PerformClick();
		Assert.Equal(player.id, other.leader);
		Assert.Equal("解雇する", Play.commands(tavern.listView, other)[1].Text);
		Play.commands(tavern.listView, other)[1].PerformClick();
		Assert.Equal(other.id, other.leader);

		Assert.Equal("プロポーズする (結婚するには家が必要です)", Play.commands(tavern.listView, other)[2].Text);
		// Drinking together costs double, and less than that is refused.
		player.money = Tavern.price * 2 - 1;
		Play.commands(tavern.listView, other)[0].PerformClick();
		Assert.True(Modal.last("お金が足りません！"));
		Assert.Equal(Tavern.price * 2 - 1, player.money);
		player.money = 100000000;
		long money = player.money;
		float friend = other.friend;
		Play.commands(tavern.listView, other)[0].PerformClick();
		Assert.Equal(money - Tavern.price * 2, player.money);
		Assert.True(friend < other.friend && other.command);
		// The drink has used up the day, so a double-click on the list is now refused.
		Play.call(tavern.listView, "OnDoubleClick", EventArgs.Empty);
		Assert.True(Modal.last("今日は行動済みです！"));

		// A home of grade 0 in the player's city, friend 50 and fame 100 set up the proposal. It
		// must link both spouses and charge the temple's marriage price on top of the drink.
		Home.grade[0] = 0;
		Home.cityID = City.getID(player.point);
		other.friend = 50;
		player.fame = 100;
		Play.commands(tavern.listView, other)[2].PerformClick();
		Assert.Equal(other.id, player.spouse);
		Assert.Equal(player.id, other.spouse);
		Assert.Equal(money - Tavern.price * 2 - Temple.price[Temple.enumPrice.marry], player.money);

		// Someone out of the party drinking alone grows in charm too.
		Character drinker = stranger(c => c != other && c.skills[Skill.enumType.charm].ability < c.skills[Skill.enumType.charm].potential);
		float charm = drinker.skills[Skill.enumType.charm].ability;
		Tavern.drink(drinker, null);
		Assert.True(charm < drinker.skills[Skill.enumType.charm].ability);
		// By relation, a child (family) out of the party and a hired stranger sort in a finite number of passes.
		Character child = Character.addRand(player.tribe);
		child.father = player.id;
		child.point = player.point;
		Home.cityID = -1;
		// The drinker is hired before sorting by column 2. Whatever the sort direction, the player
		// must end up first or last, which also shows that the sort finished.
		Play.commands(tavern.listView, drinker)[1].PerformClick();
		Play.call(tavern.listView, "OnColumnClick", new ColumnClickEventArgs(2));
		Assert.Contains(player.id, new[] { tavern.listView.list[0], tavern.listView.list[tavern.listView.listCount - 1] });
	}

	[Fact]
	public void TempleTreatsBuriesAndRebirthsIntoAnHeirWithTheEstate() {
		TabPageTemple temple = Play.page<TabPageTemple>();
		ListViewCharacter[] lists = { Play.field<ListViewCharacter>(temple, "listViewDead"), Play.field<ListViewCharacter>(temple, "listViewTransmigration") };
		Character dead = stranger(c => true);
		Character heir = Character.addRand(player.tribe);
		// The dead character and the heir both follow the player, and the heir is the player's
		// child. Toolbar button 0 heals a wound of 2 down to 1 for the heal price.
		dead.leader = heir.leader = player.id;
		dead.life = 0;
		heir.father = player.id;
		player.money = 20000000;
		player.wound = 2;
		Play.page<TabPageTemple>();
		Play.click(Play.field<ToolBar>(temple, "toolBar"), 0);
		Assert.Equal(20000000 - Temple.price[Temple.enumPrice.heal], player.money);
		Assert.Equal(1, player.wound);

		int id = dead.id;
		// The first command on the dead list buries: the character's entry becomes null and the
		// bury price is charged.
		Play.commands(lists[0], dead)[0].PerformClick();
		Assert.Null(Character.data[id]);
		Assert.Equal(20000000 - Temple.price[Temple.enumPrice.heal] - Temple.price[Temple.enumPrice.bury], player.money);

		Goods sword = player.weapon = new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.iron, 50);
		heir.goods.clear();
		// After the rebirth the heir holds both fortunes less the transmigration price. For
		// example, 19000000 plus 5000 with a price of 1000000 gives 18005000.
		long money = player.money + heir.money - Temple.price[Temple.enumPrice.trans];
		// In the estate dialog, the first row of the first goods list found is double-clicked,
		// which carries the sword over. Every dialog, this one included, is then answered yes.
		Modal.answer = form => {
			if (form is FormTrade) {
				ListViewGoods estate = Modal.find<ListViewGoods>(form, l => true);
				Play.call(Play.select(estate, 0), "OnDoubleClick", EventArgs.Empty);
			}
			return Play.yes(form);
		};
		Play.commands(lists[1], heir)[0].PerformClick();
		Assert.Equal(heir.id, Game.player);
		Assert.Equal(money, heir.money);
		Assert.Same(sword, heir.goods[0]);
		Assert.True(Modal.last(heir.name + " に転生しました。"));
	}

	[Fact]
	public void GoodsDialogEquipsUnequipsSplitsDiscardsAndTidies() {
		Weapon[] swords = { new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.iron, 50), new Weapon(Weapon.enumModel.axe, Goods.enumMaterial.iron, 50) };
		player.weapon = swords[0];
		player.goods.clear();
		player.goods[0] = swords[1];
		player.goods[1] = new Food(5);
		Goods equipped = null;
		int split = 0;
		// Everything happens inside the goods dialog. Double-clicking goods row 0 equips the axe,
		// which is recorded, and double-clicking equip row 0 takes the weapon off again.
		Modal.reset(form => {
			if (!(form is FormGoods)) { return Play.yes(form); }
			ListView goods = Play.field<ListView>(form, "listViewGoods");
			Play.call(Play.select(goods, 0), "OnDoubleClick", EventArgs.Empty);
			equipped = player.weapon;
			Play.call(Play.select(Play.field<ListView>(form, "listViewEquip"), 0), "OnDoubleClick", EventArgs.Empty);
			foreach (string command in new[] { "0分ける", "1捨てる", "0整理" }) {
				// Each command keeps its row index in its first character and the menu text after
				// it, so "0分ける" selects row 0 and clicks 分ける. OnPopup is raised before the items
				// are searched, as opening the menu would do.
				Play.select(goods, command[0] - '0');
				Play.call(goods.ContextMenu, "OnPopup", EventArgs.Empty);
				foreach (MenuItem item in goods.ContextMenu.MenuItems) {
					if (item.Text == command.Substring(1)) { item.PerformClick(); }
				}
				// The largest count seen after any command must reach 4, which the split produces.
				// Discarding and tidying then leave the 5 food first and the axe second.
				split = Math.Max(split, player.goods.count);
			}
			return DialogResult.OK;
		});
		// Toolbar button 1 opens the goods dialog that the answer above works through.
		Play.click(Play.field<ToolBar>(FormBase.panelCity, "toolBar"), 1);
		Assert.Same(swords[1], equipped);
		Assert.Null(player.weapon);
		Assert.Equal(4, split);
		Assert.Equal(2, player.goods.count);
		Assert.Equal(5, ((Food)player.goods[0]).num);
		Assert.Same(swords[1], player.goods[1]);
	}

	[Fact]
	public void PartyListSelectsTheMemberShownAndTheDataPanelAndLogShowTheParty() {
		// A guest with a positive salary, so the data panel has a wage to show once they are
		// hired.
		Character member = stranger(c => 0 < c.getSalary());
		player.money = 100000000;
		Play.commands(Play.page<TabPageTavern>().listView, member)[1].PerformClick();
		ListViewParty party = FormBase.listViewParty;
		Assert.Equal("メンバー (2/8)", party.Columns[0].Text);
		// The row is found by the member's id among the first listCount entries of the party's id
		// list.
		ListViewItem row = party.Items[Array.IndexOf(party.list, member.id, 0, party.listCount)];
		row.Selected = true;
		// Selecting the row shows that member in Control3DCharacter. After a frame and the row's
		// deselection, it falls back to the player.
		Assert.Equal(member.id, Control3DCharacter.id);
		Play.frame();
		row.Selected = false;
		Assert.Equal(player.id, Control3DCharacter.id);

		// The data panel's first list shows the calendar, the second shows the money and then the
		// member's salary, and the log records the hire.
		ListView[] data = Play.field<ListView[]>(FormBase.listViewData, "listView");
		Assert.Equal(Game.getCalendarText(), data[0].Items[0].SubItems[1].Text);
		Assert.Equal(Util.lToString(player.money) + "G", data[1].Items[0].SubItems[1].Text);
		Assert.Equal(Util.lToString(member.getSalary()) + "G", data[1].Items[1].SubItems[1].Text);
		Assert.Contains(member.name + " を雇用した。", FormBase.textBoxLog.Text);
	}
}
