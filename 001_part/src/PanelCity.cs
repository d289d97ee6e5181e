/*
 * Builds the screen for the city the player is standing in: a tab control of facility pages and a
 * toolbar for leaving town or opening the goods dialog. The constructor finds the city from the
 * player's map point, adds the home tab only when no home city is set or this city is it, and
 * offers to cash in any monster heads the player carries. update() refreshes the toolbar and only
 * the visible page, while a tab switch refreshes the newly selected page and resets the 3D
 * character. Leaving town disposes this panel, clears FormBase.panelCity and puts a new
 * Control3DMap on the game form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class PanelCity : Panel
{
	/// <summary>
	/// Values are the positions of the toolbar buttons in the order they are added; len is their
	/// count.
	/// </summary>
	private enum enumButton
	{
		map,
		goods,
		len,
	}
	/// <summary>
	/// Values must match the order the tab pages are added, because update and the tab handler cast
	/// SelectedIndex to this type; home is last because it is added only sometimes.
	/// </summary>
	private enum enumPage
	{
		guild,
		tavern,
		inn,
		market,
		temple,
		traning,
		home,
		len,
	}
	public TabControl	tabControl;
	
	private ToolBar toolBar;
	
	public PanelCity()
	{
		int	cityID = City.getID(Character.data[Game.player].point);
		City	city = City.data[cityID];
		
		BorderStyle = BorderStyle.Fixed3D;
		// The caption is the city name followed by its tribe name in parentheses.
		Text = city.name + " (" + Character.getTribeName(city.tribe) + ")";
		Size = new Size(640, 480);

		Controls.Add(tabControl = new TabControl());
		tabControl.Dock = DockStyle.Fill;
		
		// The order here fixes each page's index, which enumPage mirrors.
		tabControl.Controls.AddRange(new Control[]{
			new TabPageGuild(),
			new TabPageTavern(),
			new TabPageInn(),
			new TabPageMarket(),
			new TabPageTemple(),
			new TabPageTraning(),
		});
		// -1は通常移動時とワープ直後。他都市で購入した家はなしに
		if(Home.cityID == -1 || cityID == Home.cityID){
			// When this is skipped, no tab index maps to enumPage.home.
			tabControl.Controls.Add(new TabPageHome());
		}
		tabControl.SelectedIndexChanged+=new EventHandler(tabControl_SelectedIndexChanged);
		
		
		
		
		
		
		// ボタンメニュー
		Controls.Add(toolBar = new ToolBar());
		toolBar.Buttons.AddRange(new ToolBarButton[]{
			new ToolBarButton("外出"),
			new ToolBarButton("道具"),
		});
		toolBar.Buttons[(int)enumButton.map].ToolTipText = "都市の外へ出ます。";
		toolBar.Buttons[(int)enumButton.goods].ToolTipText = "所持品を装備、整理します。";
		toolBar.ButtonClick+=new ToolBarButtonClickEventHandler(toolBar_ButtonClick);
		

		// 討伐報酬
		Goods.Collection	goods = Character.data[Game.player].goods;
		// Adds up the price of every head item and skips empty slots; for example, heads priced
		// 300 and 500 give 800. A total of 0 means no prompt is shown.
		int	sum = 0;
		for(int i = 0; i < goods.len; i++){
			if(goods[i] == null){
				continue;
			}
			if(goods[i].type != Goods.enumType.head){
				continue;
			}
			sum += ((Head)goods[i]).price;
		}
		if(0 < sum){
			if(MessageBox.Show("モンスターの首を " + Util.lToString(sum) + "G に換金しますか？", "討伐賞金", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes){
				// From the end, since storing null packs the later items forward.
				for(int i = goods.len - 1; 0 <= i; i--){
					if(goods[i] == null){
						continue;
					}
					if(goods[i].type != Goods.enumType.head){
						continue;
					}
					goods[i] = null;
				}
				// The money is credited once, as the whole sum, after every head has been removed.
				Character.data[Game.player].money += sum;
				TextBoxLog.writeLine("賞金 " + Util.lToString(sum) + "G を獲得した。");
				
				MessageBox.Show("賞金 " + Util.lToString(sum) + "G を獲得しました。", "賞金獲得", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}
		// Refreshes the main form after any change to the player's money.
		FormBase.update();
	}
	public void update()
	{
		// ボタン
		if(Character.data[Game.player].command){
			toolBar.Buttons[(int)enumButton.map].Enabled = false;
		}
		else{
			toolBar.Buttons[(int)enumButton.map].Enabled = true;
		}
		
		// ページ
		if(tabControl == null){
			return;
		}
		
		TabPage	tabPage = tabControl.TabPages[tabControl.SelectedIndex];
		switch((enumPage)tabControl.SelectedIndex){
		case enumPage.guild:
			((TabPageGuild)tabPage).update();
			break;
		case enumPage.tavern:
			((TabPageTavern)tabPage).update();
			break;
		case enumPage.inn:
			((TabPageInn)tabPage).update();
			break;
		case enumPage.market:
			((TabPageMarket)tabPage).update();
			break;
		case enumPage.temple:
			((TabPageTemple)tabPage).update();
			break;
		case enumPage.traning:
			((TabPageTraning)tabPage).update();
			break;
		// The home page has its own inner tab control, so only the inner page selected there is
		// refreshed, with its index cast to Home.enumHouse.
		case enumPage.home:
			TabControl	tabControlHome = TabPageHome.tabControl;
			switch((Home.enumHouse)tabControlHome.SelectedIndex){
			case Home.enumHouse.main:
				TabPageHome.tabPageHomeMain.update();
				break;
			case Home.enumHouse.shop:
				TabPageHome.tabPageHomeShop.update();
				break;
			case Home.enumHouse.atelier:
				TabPageHome.tabPageHomeAtelier.update();
				break;
			case Home.enumHouse.ware:
				TabPageHome.tabPageHomeWare.update();
				break;
			}
			break;
		default:
			return;
		}
	}
	void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
	{
		enumButton	button = (enumButton)toolBar.Buttons.IndexOf(e.Button);
		switch(button){
		case enumButton.map:
			// 重量オーバーは移動が出来ない
			if(Game.checkWeightOver(Character.data[Game.player])){
				return;
			}
			
			// 移動
			int	memberCount = 0;
			int	feedSum = 0;
			for(int i = 0; i < Character.data.len; i++){
				Character	c = Character.data[i];
				if(c == null){
					continue;
				}
				if(c.leader != Character.data[Game.player].leader){
					continue;
				}
				memberCount++;
				feedSum += c.getFoodNum();
			}
			feedSum /= memberCount;
			string	text = "";
			if(feedSum <= 0){
				text = "食料がありませんが出発しますか？";
			}
			else if(feedSum <= 7){
				text = "食料が残り僅かですが出発しますか？";
			}
			if(text != ""){
				// Any answer other than Yes, including Cancel, keeps the party in town.
				if(MessageBox.Show(text, "食糧不足", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) != DialogResult.Yes){
					return;
				}
			}

			// The panel is disposed and its reference cleared before the road map is added in its
			// place.
			Dispose();
			FormBase.panelCity = null;
			
			// 道路マップ
			Game.form.Controls.Add(FormBase.control3DMap = new Control3DMap());
			// If the character shown in 3D does not have the player as leader, the view is
			// switched to the player.
			if(Character.data[Control3DCharacter.id].leader != Game.player){
				Control3DCharacter.id = Game.player;
			}

			break;
		case enumButton.goods:
			using (FormGoods formGoods = new FormGoods()) { formGoods.ShowDialog(); }
			// After the modal dialog closes, the handler is called directly with null args to
			// refresh the current tab.
			tabControl_SelectedIndexChanged(tabControl, null);
			break;
		}
	}
	void tabControl_SelectedIndexChanged(object sender, EventArgs e)
	{
		TabPage	tabPage = tabControl.TabPages[tabControl.SelectedIndex];
		switch((enumPage)tabControl.SelectedIndex){
		case enumPage.guild:
			((TabPageGuild)tabPage).update();
			break;
		case enumPage.tavern:
			((TabPageTavern)tabPage).update();
			break;
		case enumPage.inn:
			((TabPageInn)tabPage).update();
			break;
		case enumPage.market:
			((TabPageMarket)tabPage).update();
			break;
		case enumPage.temple:
			((TabPageTemple)tabPage).update();
			break;
		case enumPage.traning:
			((TabPageTraning)tabPage).update();
			break;
		case enumPage.home:
			((TabPageHome)tabPage).update();
			break;
		}
		
		// Only the tavern keeps a different character in the 3D view; every other page resets it
		// to the player.
		if(tabControl.SelectedIndex != (int)enumPage.tavern){
			Control3DCharacter.id = Game.player;
		}
		
		if(tabControl.SelectedIndex == (int)enumPage.home){
			// The first time the home tab is opened while the main house grade is still negative,
			// the main house is upgraded.
			if(Home.grade[(int)Home.enumHouse.main] < 0){
				Home.upgrade(Home.enumHouse.main);
			}
		}
	}
}
