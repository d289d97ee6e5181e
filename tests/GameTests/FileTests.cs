/*
 * Covers saving and loading through the File menu, the close, exit and window prompts, rolling
 * into a new year, bankruptcy, and the daily food sharing outside town. Each test starts a new
 * game and gets its own temporary file, whose name comes from a 32-digit Guid. Dispose turns
 * registration back off and deletes the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class FileTests : IDisposable {
	private readonly Character player = Play.newGame();
	private readonly string path = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N") + ".ff");

	public void Dispose() {
		App.registered = false;
		// File.Delete does not throw when the file was never written.
		System.IO.File.Delete(path);
	}

	private static Func<Form, DialogResult> answer(string _file, DialogResult _question) {
		// File dialogs are given _file. Other dialogs go through Play.yes: a Yes/No question gets
		// _question, and an OK box gets OK. With answer(path, Cancel), a save question is
		// therefore cancelled.
		return f => f.GetType().Name == "DialogForm" ? Modal.file(f, _file) : Play.yes(f) == DialogResult.Yes ? _question : DialogResult.OK;
	}

	[Fact]
	public void SaveAsWritesTheGameAndOpenReadsItBackBehindTheKeyCheck() {
		Game.day = 5;
		string name = player.name;
		Modal.reset(answer(path, DialogResult.Yes));
		Play.menu(FormBase.enumMenu.file, 5).PerformClick();
		Assert.True(System.IO.File.Exists(path));
		// Item 1 is refused while unregistered, shown by the limit message.
		Play.menu(FormBase.enumMenu.file, 4).PerformClick();

		Play.menu(FormBase.enumMenu.file, 1).PerformClick();
		Assert.True(Modal.last("送金登録が済んでいないので、この機能は制限されています！"));

		App.registered = true;
		Game.day = 9;
		// Day 9 and a blank name are both overwritten by the load, back to day 5 and the saved
		// name.
		player.name = "";
		Play.menu(FormBase.enumMenu.file, 1).PerformClick();
		Assert.True(Modal.last("を読み込みました。"));
		Assert.Equal(5, Game.day);
		Assert.Equal(name, Character.data[Game.player].name);
		Assert.NotNull(FormBase.panelCity);
		Assert.NotNull(FormBase.textBoxLog);
	}

	[Fact]
	public void CloseExitAndTheWindowAskToSave() {
		// With fullName already set, the save prompt can write to path without a file dialog.
		File.fullName = path;
		Modal.reset(answer(path, DialogResult.Cancel));
		Play.menu(FormBase.enumMenu.file, 2).PerformClick();
		Assert.True(Modal.last("保存しますか？"));
		Assert.NotNull(FormBase.panelCity);
		Assert.Equal(path, File.fullName);

		Game.form.Close();
		Play.menu(FormBase.enumMenu.file, 7).PerformClick();
		// The test expects three dialogs once the window close and exit have both been cancelled.
		Assert.Equal(3, Modal.seen.Count);
		Assert.True(Game.form.Visible);
		Assert.NotNull(FormBase.panelCity);

		Modal.reset(answer(path, DialogResult.No));
		Play.menu(FormBase.enumMenu.file, 7).PerformClick();
		// Answering No closes the game: the city panel and log are gone and the window is hidden.
		Assert.Null(FormBase.panelCity);
		Assert.Null(FormBase.textBoxLog);
		Assert.Single(Modal.seen);
		Assert.False(Game.form.Visible);
	}

	[Fact]
	public void DaysRollOverWithTheMonthlyReportAndStopAtYearTwoUnregistered() {
		Game.month = 12;
		Game.day = 31;
		player.money = 100000;
		// Sleeping in the standard inn room on 31 December rolls the date to 1 January of year 2
		// and opens the monthly expense report.
		Play.call(Play.select(Play.field<ListView>(Play.page<TabPageInn>(), "listView"), (int)Sleep.enumType.standard - 2), "OnDoubleClick", EventArgs.Empty);
		Assert.Equal(2, Game.year);
		Assert.Equal(1, Game.day);
		Assert.Contains("\r\n2年1月1日", TextBoxLog.log);
		Assert.Contains(Modal.seen, s => s.StartsWith("経費支払"));
		Assert.Contains(Modal.seen, s => s.Contains("プロダクトキー登録が済んでいないので、ここで終了します。"));
		Assert.Null(FormBase.textBoxLog);
	}

	[Fact]
	public void TheReportEndsTheGameOfABankruptPlayer() {
		// Any money below zero counts as bankrupt in the report.
		player.money = -1;
		new FormReport().ShowDialog();
		Assert.True(Modal.last("は破産しました！"));
		Assert.Null(FormBase.panelCity);
	}

	[Fact]
	public void OutOfTownAMemberWithoutFoodIsGivenSomeAndTheHomeCountsItsDays() {
		Character member = Character.addRand(player.tribe);
		member.leader = player.id;
		member.goods.clear();
		player.goods.clear();
		player.goods[0] = new Food(10);
		player.point = player.targetPoint = Play.square(Map.enumSquare.plain);
		// The shop's countdown falls from 2 to 1 over the day.
		Home.days[(int)Home.enumHouse.shop] = 2;
		Game.advanceDay();
		Assert.Contains(member.name + " は " + player.name + " に食料を分けてもらった。", TextBoxLog.log);
		Assert.Equal(1, Home.days[(int)Home.enumHouse.shop]);
	}
}
