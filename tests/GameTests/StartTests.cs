/*
 * Drives the game's start-up, product-key dialog, version box, new game and character entry panel
 * through its menus and controls. It checks the window title, the dialog texts Modal records and
 * the character record the panel edits. Each test starts from Play.start or Play.newGame and sets
 * its own Modal answer, because Modal.seen and the answer are static and shared by every test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class StartTests {
	[Fact]
	public void MainChecksTheKeyAndOpensTheWindowMarkedUnregistered() {
		// Written only by the timer delegate, so both stay null if it never fires before Main
		// returns.
		string title = null, menus = null;
		Play.start();
		// Disposes the window Play.start left, before Main runs.
		Game.form.Dispose();
		// Play.yes answers every dialog Main raises, the key prompt among them, which reset
		// records as seen[0].
		Modal.reset(Play.yes);
		// A Windows Forms timer ticks on the message loop Main runs, so after 300 ms it reads the
		// window Main opened and closes it; that close is what lets the call below return.
		Timer timer = new Timer();
		timer.Interval = 300;
		timer.Tick += delegate {
			// Stopped first so the delegate runs only once.
			timer.Stop();
			title = Game.form.Text;
			menus = Game.form.Menu.MenuItems[0].Text + Game.form.Menu.MenuItems[1].Text;
			Game.form.Close();
		};
		timer.Start();
		Play.call(typeof(Game), "Main");
		// Modal.text records the caption, a colon, then the message, so the prompt's caption is at
		// the start.
		Assert.StartsWith("プロダクトキー登録", Modal.seen[0]);
		Assert.False(App.registered);
		Assert.Equal("Freedom Fantasy （プロダクトキー未登録）", title);
		Assert.Equal("ファイル(&F)ヘルプ(&H)", menus);
	}

	[Fact]
	public void AWrongKeyIsRefusedAndTheDialogStays() {
		Play.start();
		bool stayed = false;
		// The handler works the key form itself: it types a wrong key into its first TextBox,
		// presses OK, and reads Visible while the form is still open; Cancel then closes it, and
		// every other dialog gets OK.
		Modal.reset(f => {
			if (f is FormRegister) {
				Modal.find<TextBox>(f, t => true).Text = "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE";
				Modal.button(f, "OK").PerformClick();
				// Still visible after OK means the wrong key did not close the form.
				stayed = f.Visible;
				return DialogResult.Cancel;
			}
			return DialogResult.OK;
		});
		Play.menu(FormBase.enumMenu.help, 1).PerformClick();
		Assert.True(stayed);
		// seen[0] is the key form; the refusal message opened from its OK button comes next.
		Assert.Contains("プロダクトキーが違います！", Modal.seen[1]);
		Assert.False(App.registered);
		// A refused key writes no key file.
		Assert.False(System.IO.File.Exists(App.productKeyPath));
	}

	[Fact]
	public void VersionInformation() {
		Play.start();
		Play.menu(FormBase.enumMenu.help, 0).PerformClick();
		// Modal.last looks only at the last dialog, as caption and message joined by a colon.
		Assert.True(Modal.last("Freedom Fantasy のバージョン情報:Freedom Fantasy\n\nVersion: 20101111"));
	}

	[Fact]
	public void NewGameBuildsTheWorldAndOkPlacesThePlayerInACityOfTheTribe() {
		Character player = Play.newGame();
		// At least four cities, the same minimum the map editor enforces on save.
		Assert.True(4 <= City.getCount());
		Assert.True(0 < Dungeon.data.data.Length && Dungeon.data[0] != null);
		Assert.True(Character.getCount() > 1);
		// The entry panel is gone once OK has been accepted.
		Assert.Null(FormBase.panelEntry);
		int city = City.getID(player.point);
		Assert.True(0 <= city);
		Assert.Equal(Character.enumTribe.human, City.data[city].tribe);
		Assert.NotNull(FormBase.panelCity);
		Assert.NotNull(FormBase.control3DCharacter);
		Assert.NotNull(FormBase.listViewData);
		Assert.NotNull(FormBase.textBoxLog);
		Assert.NotNull(FormBase.listViewParty);
		Assert.StartsWith("無題 - Freedom Fantasy", Game.form.Text);
		Play.frame();
	}

	[Fact]
	public void EntryTabsChangeTheCharacterAndOkIsRefusedOverBudgetOrDead() {
		Play.start();
		Play.menu(FormBase.enumMenu.file, 0).PerformClick();
		TabControl tabs = PanelEntry.tabControl;
		// Selecting the tab by its enum index brings its controls up; the selected page is
		// returned.
		Func<PanelEntry.tabPageType, TabPage> page = type => {
			tabs.SelectedIndex = (int)type;
			return tabs.SelectedTab;
		};
		TabPage physical = page(PanelEntry.tabPageType.physical);
		// Changing the combo writes straight to the player record, so the tribe asserts at once.
		Play.field<ComboBox>(physical, "comboBoxTribe").SelectedIndex = (int)Character.enumTribe.elf;
		Character player = Character.data[Game.player];
		Assert.Equal(Character.enumTribe.elf, player.tribe);
		Play.field<RadioButton>(physical, "radioButtonFemale").Checked = true;
		Play.field<TrackBar[]>(physical, "trackBar")[0].Value = 30;
		Play.field<ComboBox>(physical, "comboBoxHair").SelectedIndex = 0;
		// Set to red so the check below proves the colour dialog replaced it.
		player.hairColor = System.Drawing.Color.Red;
		Modal.reset(f => {
			// Common dialogs are hosted by a form of this type name; OK is clicked on it, and
			// returning None lets that click close it.
			if (f.GetType().Name != "DialogForm") { return Play.yes(f); }
			Modal.button(f, "OK").PerformClick();
			return DialogResult.None;
		});
		Play.field<Button>(physical, "buttonHairColor").PerformClick();
		Assert.Equal(Character.sexType.female, player.sex);
		Assert.Equal(30, player.age);
		// Hair index 0 stands for the enum value -1.
		Assert.Equal((Character.enumHair)(-1), player.hair);
		Assert.NotEqual(System.Drawing.Color.Red, player.hairColor);

		TabPage social = page(PanelEntry.tabPageType.status);
		Modal.find<TextBox>(social, t => true).Text = "Taro";
		// Both status bars at 100 give 1000000 money, over budget, so OK is disabled.
		Play.field<TrackBar[]>(social, "trackBar")[0].Value = 100;
		Play.field<TrackBar[]>(social, "trackBar")[1].Value = 100;
		Assert.Equal("Taro", player.name);
		Assert.Equal(1000000, player.money);
		Assert.False(Modal.button(FormBase.panelEntry, "OK").Enabled);
		// Set back to 0 so that the later OK check depends only on death.
		Play.field<TrackBar[]>(social, "trackBar")[0].Value = 0;
		Play.field<TrackBar[]>(social, "trackBar")[1].Value = 0;

		// Indexed [skill, column]: column 1 is potential and column 0 is ability, as the asserts
		// show.
		TrackBar[,] skills = Play.field<TrackBar[,]>(page(PanelEntry.tabPageType.skill), "trackBar");
		skills[(int)Skill.enumType.fight, 1].Value = 30;
		skills[(int)Skill.enumType.fight, 0].Value = 25;
		Assert.Equal(30, player.skills[Skill.enumType.fight].potential);
		Assert.Equal(25, player.skills[Skill.enumType.fight].ability);
		Play.field<ComboBox>(page(PanelEntry.tabPageType.equip), "comboBoxWeapon").SelectedIndex = 1;
		Assert.NotNull(player.weapon);
		// Showing the character keeps its gear, life and wound as they are.
		Weapon weapon = player.weapon = new Weapon(Play.field<Weapon[]>(typeof(TabPageEntryEquip), "weapon")[1]);
		weapon.quality = 77;
		// update must keep the same weapon object and its quality.
		PanelEntry.update();
		Assert.Same(weapon, player.weapon);
		Assert.Equal(77, weapon.quality);
		// Set directly on the record; opening the condition tab below must not overwrite them.
		float life = player.life = player.getFullPower() * 0.555f, wound = player.wound = player.getFullPower() * 0.105f;

		TrackBar[] condition = Play.field<TrackBar[]>(page(PanelEntry.tabPageType.condition), "trackBar");
		Assert.Equal(life, player.life);
		Assert.Equal(wound, player.wound);
		// Picks a value other than the current one so the assignment raises a change.
		int mental = condition[1].Value == 40 ? 41 : 40;
		condition[1].Value = mental;
		Assert.Equal(mental, player.mental);
		StatusBar status = Modal.find<StatusBar>(FormBase.panelEntry, b => true);
		// A monster tribe makes status panel 1 show the unsupported message.
		Play.field<ComboBox>(page(PanelEntry.tabPageType.physical), "comboBoxTribe").SelectedIndex = (int)Character.enumTribe.goblin;
		Assert.Equal("モンスターでのプレイは未対応です。", status.Panels[1].Text);
		// Life 0 shows the dead message and keeps OK disabled.
		condition[0].Value = 0;
		Assert.Equal(0, Character.data[Game.player].life);
		Assert.Equal("死んでいます...", status.Panels[1].Text);
		Assert.False(Modal.button(FormBase.panelEntry, "OK").Enabled);

		// Cancel removes the entry panel and its 3D view.
		Modal.button(FormBase.panelEntry, "キャンセル").PerformClick();
		Assert.Null(FormBase.panelEntry);
		Assert.Null(FormBase.control3DCharacter);
	}
}
