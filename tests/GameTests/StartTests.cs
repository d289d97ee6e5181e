using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class StartTests {
	[Fact]
	public void MainChecksTheKeyAndOpensTheWindowMarkedUnregistered() {
		string title = null, menus = null;
		Play.start();
		Game.form.Dispose();
		Modal.reset(Play.yes);
		Timer timer = new Timer();
		timer.Interval = 300;
		timer.Tick += delegate {
			timer.Stop();
			title = Game.form.Text;
			menus = Game.form.Menu.MenuItems[0].Text + Game.form.Menu.MenuItems[1].Text;
			Game.form.Close();
		};
		timer.Start();
		Play.call(typeof(Game), "Main");
		Assert.StartsWith("プロダクトキー登録", Modal.seen[0]);
		Assert.False(App.registered);
		Assert.Equal("Freedom Fantasy （プロダクトキー未登録）", title);
		Assert.Equal("ファイル(&F)ヘルプ(&H)", menus);
	}

	[Fact]
	public void AWrongKeyIsRefusedAndTheDialogStays() {
		Play.start();
		bool stayed = false;
		Modal.reset(f => {
			if (f is FormRegister) {
				Modal.find<TextBox>(f, t => true).Text = "AAAAA-BBBBB-CCCCC-DDDDD-EEEEE";
				Modal.button(f, "OK").PerformClick();
				stayed = f.Visible;
				return DialogResult.Cancel;
			}
			return DialogResult.OK;
		});
		Play.menu(FormBase.enumMenu.help, 1).PerformClick();
		Assert.True(stayed);
		Assert.Contains("プロダクトキーが違います！", Modal.seen[1]);
		Assert.False(App.registered);
		Assert.False(System.IO.File.Exists(App.productKeyPath));
	}

	[Fact]
	public void VersionInformation() {
		Play.start();
		Play.menu(FormBase.enumMenu.help, 0).PerformClick();
		Assert.True(Modal.last("Freedom Fantasy のバージョン情報:Freedom Fantasy\n\nVersion: 20101111"));
	}

	[Fact]
	public void NewGameBuildsTheWorldAndOkPlacesThePlayerInACityOfTheTribe() {
		Character player = Play.newGame();
		Assert.True(4 <= City.getCount());
		Assert.True(0 < Dungeon.data.data.Length && Dungeon.data[0] != null);
		Assert.True(Character.getCount() > 1);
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
	public void EntryTabsChangeTheCharacterAndOkIsRefusedForADeadOne() {
		Play.start();
		Play.menu(FormBase.enumMenu.file, 0).PerformClick();
		Character player = Character.data[Game.player];
		for (int page = 0; page < (int)PanelEntry.tabPageType.len; page++) {
			PanelEntry.tabControl.SelectedIndex = page;
		}
		Modal.find<TrackBar>(PanelEntry.tabControl.TabPages[(int)PanelEntry.tabPageType.condition], t => true).Value = 0;
		PanelEntry.update();
		Assert.Equal(0, player.life);
		Assert.False(Modal.button(FormBase.panelEntry, "OK").Enabled);

		Modal.button(FormBase.panelEntry, "キャンセル").PerformClick();
		Assert.Null(FormBase.panelEntry);
		Assert.Null(FormBase.control3DCharacter);
	}
}
