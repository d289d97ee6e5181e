using System;
using System.Windows.Forms;
using Xunit;

public class HomeTests {
	private readonly Character player = Play.newGame();

	private TabPageHome home() {
		player.money = 100000000;
		foreach (TabPage tab in FormBase.panelCity.tabControl.TabPages) {
			if (tab is TabPageHome) {
				FormBase.panelCity.tabControl.SelectedTab = tab;
			}
		}
		Modal.pump();
		return (TabPageHome)FormBase.panelCity.tabControl.SelectedTab;
	}

	[Fact]
	public void BuildingTakesTheMoneyAndIsDoneAfterItsDays() {
		home();
		Assert.Equal(100000000 - Home.houses[0][0].price, player.money);
		Assert.Equal(Home.houses[0][0].daysMax, Home.days[0]);
		for (int i = 0; i < Home.houses[0][0].daysMax; i++) {
			Home.advanceDay();
		}
		Assert.Equal(0, Home.grade[0]);
		Assert.True(Modal.last("自宅の 小屋 が完成しました。"));
	}
}
