/*
 * Plays the field map, battles, dungeons and starvation through the live game window rather than
 * by calling game logic directly. xUnit builds a new instance for each test, so the field
 * initializer gives every test a fresh game from Play.newGame. The helpers leaveTown and frames
 * carry the player onto the map and advance it frame by frame. step, battle and enterDungeon write
 * private Control3DMap fields by reflection to start moves, encounters and zooms without mouse
 * input.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class FieldTests {
	private readonly Character player = Play.newGame();

	/// <summary>
	/// Empties the pack so the only goods are the 30 food in slot 0, then clicks the city tool
	/// bar's first button; every caller then expects FormBase.control3DMap to be set.
	/// </summary>
	private void leaveTown() {
		player.goods.clear();
		player.muscle = 100;
		player.goods[0] = new Food(30);
		Play.click(Play.field<ToolBar>(FormBase.panelCity, "toolBar"), 0);
	}

	/// <summary>
	/// The condition is checked before each frame, so nothing runs if it already holds. With ()
	/// =&gt; false, exactly _max frames run, for example 200.
	/// </summary>
	private static void frames(Func<bool> _until, int _max) {
		for (int i = 0; i < _max && !_until(); i++) {
			Play.frame();
		}
	}

	[Fact]
	public void MapPicksTheSquareUnderTheMouseAndDoubleClickOnTheTownEntersIt() {
		leaveTown();
		Control3DMap map = FormBase.control3DMap;
		// The test expects the centre of the map's client area to pick the player's own square
		// through getCursorPoint.
		Cursor.Position = map.PointToScreen(new Point(map.ClientSize.Width / 2, map.ClientSize.Height / 2));
		frames(() => false, 200);
		Assert.Equal(player.point, Play.call(map, "getCursorPoint"));
		Play.call(map, "OnDoubleClick", EventArgs.Empty);
		// Waits at most 500 frames for the city panel; the assertion after it catches a timeout.
		frames(() => FormBase.panelCity != null, 500);
		Assert.NotNull(FormBase.panelCity);
	}

	/// <summary>Sets the player off toward _target, as a double-click on it does.</summary>
	private void step(Control3DMap _map, Point _target) {
		player.targetPoint = _target;
		// GetField returns null for a renamed or missing field, so SetValue would then throw a
		// NullReferenceException here rather than fail an assertion.
		typeof(Control3DMap).GetField("wait", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_map, 30f);
		typeof(Control3DMap).GetField("waitSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_map, 1f);
	}

	[Fact]
	public void MapWalksADayAStepMinesAndZooms() {
		leaveTown();
		Control3DMap map = FormBase.control3DMap;
		Point mine = Play.square(Map.enumSquare.mine);
		player.point = player.targetPoint = new Point(mine.X, mine.Y);
		// A fixed seed makes the mining draw repeat from run to run.
		App.rand = new Random(1);
		Play.click(Play.field<ToolBar>(map, "toolBar"), 1);
		Assert.Contains(Modal.seen, s => s.Contains("の鉱石"));
		Assert.Equal(2, Game.day);

		// A wheel delta of -240 is two notches; the test expects cameraFar to land on 7.
		Play.call(map, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -240));
		Assert.Equal(7f, Play.field<float>(map, "cameraFar"));

		step(map, new Point(mine.X + 3, mine.Y));
		// The loop stops as soon as the player leaves the mine or the map closes, so exactly one
		// square of movement is checked, from X to X + 1.
		frames(() => player.point != mine || FormBase.control3DMap == null, 100);
		Assert.Equal(new Point(mine.X + 1, mine.Y), player.point);
		Assert.True(3 <= Game.day);
	}

	/// <summary>Meets a goblin on a road, as the map's encounter check does, and fights it out.</summary>
	private void battle(Action<Character> _goblin) {
		leaveTown();
		player.point = player.targetPoint = Play.square(Map.enumSquare.road);
		// Spins with no bound until Game.checkBattle reports an encounter.
		while (!Game.checkBattle()) { }
		for (int i = 0; i < Character.data.len; i++) {
			// Every monster on the player's square gets fame 50 and then the caller's tweak, so
			// both tests shape the same foe.
			if (Character.data[i] != null && Character.data[i].checkMonster() && Character.data[i].point == player.point) {
				Character.data[i].fame = 50;
				_goblin(Character.data[i]);
			}
		}
		Control3DMap map = FormBase.control3DMap;
		typeof(Control3DMap).GetField("battle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(map, true);
		typeof(Control3DMap).GetField("zoomIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(map, true);
		// Waits up to 500 frames for the battle control, then up to 30000 for it to close with no
		// input, since the fight plays itself out.
		frames(() => FormBase.control3DBattle != null, 500);
		Assert.NotNull(FormBase.control3DBattle);
		frames(() => FormBase.control3DBattle == null, 30000);
		Assert.Null(FormBase.control3DBattle);
	}

	[Fact]
	public void BattleRunsByItselfAndAWinOpensTheSpoils() {
		player.muscle = 100;
		player.skills[Skill.enumType.fight].ability = 100;
		player.weapon = new Weapon(Weapon.enumModel.sword, Goods.enumMaterial.mithril, 100);
		// Full life, a fight skill of 100 and a mithril sword, against a goblin that is disarmed
		// below, so the win comes out the same every run.
		player.life = player.getFullPower();
		float fame = player.fame;
		battle(goblin => goblin.weapon = null);
		// On failure, the battle log is shown as the message.
		Assert.True(player.checkLive(), TextBoxLog.log);
		Assert.True(fame < player.fame);
		Assert.Contains(Modal.seen, s => s.StartsWith("戦利品") || s.Contains("勝利"));
		Assert.NotNull(FormBase.control3DMap);
	}

	[Fact]
	public void ALostBattleEndsInDeath() {
		player.weapon = null;
		player.skills[Skill.enumType.fight].ability = 0;
		battle(goblin => {
			goblin.muscle = 100;
			goblin.life = goblin.getFullPower();
			goblin.wound = 0;
			goblin.weapon = new Weapon(Weapon.enumModel.bow, Goods.enumMaterial.wood, 100);
			goblin.skills[Skill.enumType.archery].ability = goblin.skills[Skill.enumType.archery].potential = 100;
			// Runs inside the goblin callback, so it is set after leaveTown, leaving the player at
			// a tenth of full power.
			player.life = player.getFullPower() * 0.1f;
		});
		// The goblin's arrows fly with no dialog of their own.
		Assert.DoesNotContain(Modal.seen, s => float.TryParse(s.TrimStart(':'), out float chance));
		Assert.Contains(Modal.seen, s => s.Contains("戦闘に敗北しました"));
		Assert.True(Modal.last("あなたの人生は終了しました。"));
		Assert.Null(FormBase.control3DMap);
	}

	/// <summary>
	/// The caller must first put the player on a dungeon square. Returns null if no dungeon control
	/// opens within 500 frames.
	/// </summary>
	private Control3DDungeon enterDungeon() {
		Control3DMap map = FormBase.control3DMap;
		typeof(Control3DMap).GetField("zoomIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(map, true);
		frames(() => FormBase.control3DDungeon != null, 500);
		return FormBase.control3DDungeon;
	}

	[Fact]
	public void DungeonGoesBackToTheMapAndDown() {
		leaveTown();
		player.point = player.targetPoint = Play.square(Map.enumSquare.dungeon);
		Assert.NotNull(enterDungeon());
		Assert.Equal(1, player.depth);
		// The dungeon tool bar's first button asks the question below; the default Yes answer from
		// Play.start returns the player to depth 0 and the map.
		Play.click(Play.field<ToolBar>(FormBase.control3DDungeon, "toolBar"), 0);
		Assert.True(Modal.last("地上へ戻りますか？"));
		Assert.Equal(0, player.depth);
		Assert.NotNull(FormBase.control3DMap);

		ToolBar toolBar = Play.field<ToolBar>(enterDungeon(), "toolBar");
		// The second button goes one floor down, here from 1 to 2.
		Play.click(toolBar, 1);
		Assert.Equal(2, player.depth);

		// Three floors down the encounter is a party of three orcs that follows its leader.
		player.depth = 3;
		// Every App.rand draw returns 0.99 inside the lambda, so the encounter check is forced to
		// succeed.
		Play.withRand(0.99, () => {
			Assert.True(Game.checkBattle());
		});
		// Counts only orcs on the player's square at depth 3.
		Character[] orcs = Enumerable.Range(0, Character.data.len).Select(i => Character.data[i]).Where(c => c != null && c.tribe == Character.enumTribe.orc && c.point == player.point && c.depth == 3).ToArray();
		Assert.Equal(3, orcs.Length);
		Assert.All(orcs, c => Assert.Equal(orcs[0].leader, c.leader));

		// Starving on the next step ends the game there.
		player.goods.clear();
		player.muscle = player.fat = 1;
		Play.click(toolBar, 1);
		Assert.True(Modal.last("あなたの人生は終了しました。"));
		Assert.Null(FormBase.control3DDungeon);
	}

	[Fact]
	public void StarvingOnTheRoadWithoutAChildEndsTheGame() {
		leaveTown();
		Point mine = Play.square(Map.enumSquare.mine);
		player.point = mine;
		player.goods.clear();
		player.muscle = player.fat = 1;
		// The last night of a month, with someone's birthday after the player's death.
		Game.day = 31;
		Character neighbour = Character.addRand(player.tribe);
		neighbour.month = Game.month;
		neighbour.day = Game.day;
		step(FormBase.control3DMap, new Point(mine.X + 3, mine.Y));
		frames(() => FormBase.control3DMap == null, 100);
		Assert.Contains(Modal.seen, s => s.Contains(player.name + " は餓死しました！"));
		Assert.True(Modal.last("あなたの人生は終了しました。"));
		Assert.Null(FormBase.control3DMap);
		// The game ends but the main window is still created.
		Assert.True(Game.form.Created);
	}

	[Fact]
	public void StarvingInTheStableRebirthsIntoAChildAndClosingWithoutOneAsks() {
		Character child = Character.addRand(player.tribe);
		// Both father and leader point to the player, which lets the child be offered as an heir.
		child.father = player.id;
		child.leader = player.id;
		// A drawn heir can be too weak to live through the same night without food.
		child.muscle = child.fat = 50;
		player.goods.clear();
		player.muscle = player.fat = 1;
		bool stayed = false;
		// Declines the question of skipping transmigration. Other dialogs except
		// FormTransmigration get Play.yes. The transmigration form is closed first, and stayed
		// records whether it is still visible. The child's row is then double-clicked, and None
		// keeps the dialog open.
		Modal.reset(form => {
			if (Modal.text(form).Contains("転生をしないでよろしいですか？")) { return DialogResult.No; }
			if (!(form is FormTransmigration)) { return Play.yes(form); }
			form.Close();
			stayed = form.Visible;
			ListViewCharacter list = Modal.find<ListViewCharacter>(form, l => true);
			Play.call(Play.select(list, Array.IndexOf(list.list, child.id, 0, list.listCount)), "OnDoubleClick", EventArgs.Empty);
			return DialogResult.None;
		});
		// The inn's list rows sit 2 below the Sleep.enumType values, so this row is the stable.
		Play.call(Play.select(Play.field<ListView>(Play.page<TabPageInn>(), "listView"), (int)Sleep.enumType.stable - 2), "OnDoubleClick", EventArgs.Empty);
		Assert.Contains(Modal.seen, s => s.Contains(" は餓死しました！"));
		Assert.True(stayed);
		// Game.player now holds the child's id.
		Assert.Equal(child.id, Game.player);
		Assert.True(Modal.last(child.name + " に転生しました。"));
		Assert.NotNull(FormBase.panelCity);
	}

	[Fact]
	public void OnTheOwnSquareTheMapOffersARestAndTheSeaIsRefused() {
		leaveTown();
		Control3DMap map = FormBase.control3DMap;
		Cursor.Position = map.PointToScreen(new Point(map.ClientSize.Width / 2, map.ClientSize.Height / 2));
		// Sea goes first, so the final message checked after the loop comes from the plain.
		foreach (Map.enumSquare type in new[] { Map.enumSquare.sea, Map.enumSquare.plain }) {
			player.point = player.targetPoint = Play.square(type);
			frames(() => false, 200);
			Modal.reset(Play.yes);
			int day = Game.day;
			Play.call(map, "OnDoubleClick", EventArgs.Empty);
			// On the sea the double-click shows no dialog and spends no day. On the plain it shows
			// two dialogs and spends one day.
			Assert.Equal(type == Map.enumSquare.sea ? 0 : 2, Modal.seen.Count);
			Assert.Equal(type == Map.enumSquare.sea ? day : day + 1, Game.day);
		}
		Assert.True(Modal.last("一日休息しました。"));
	}

	[Fact]
	public void DungeonSearchFindsTheStairsAndThenLootThatOpensTheTrade() {
		leaveTown();
		player.point = player.targetPoint = Play.square(Map.enumSquare.dungeon);
		ToolBar toolBar = Play.field<ToolBar>(enterDungeon(), "toolBar");
		Dungeon dungeon = Dungeon.data[Dungeon.getID(player.point)];
		// With clear at 0, the first search can only find the stairs.
		dungeon.clear = 0;
		player.skills[Skill.enumType.wisdom].ability = 100;
		player.goods.clear();
		// In a trade dialog, the first goods row is double-clicked to take it before the dialog is
		// answered.
		Modal.reset(form => {
			if (form is FormTrade) {
				Play.call(Play.select(Modal.find<ListViewGoods>(form, l => true), 0), "OnDoubleClick", EventArgs.Empty);
			}
			return Play.yes(form);
		});
		// With every draw at 0, the first search finds the stairs and raises clear to 1. The
		// second finds a vein and a wrecked party, and its loot opens the trade.
		Play.withRand(0, () => {
			Play.click(toolBar, 2);
			Assert.True(Modal.last("次のフロアへの階段が見つかりました！"));
			Assert.Equal(1, dungeon.clear);
			Play.click(toolBar, 2);
		});
		Assert.Contains(Modal.seen, s => s.Contains("の鉱脈を見つけました！"));
		Assert.True(Modal.last("全滅したパーティーの残骸"));
		Assert.Equal(Goods.enumType.mine, player.goods[0].type);
		Assert.NotNull(FormBase.control3DDungeon);
	}
}
