/*
 * A temple page that heals the player through a toolbar button and offers burial and
 * transmigration from context menus on two character lists. Each action compares the player's
 * money with an entry in Temple.price, asks for confirmation, then changes money and writes to the
 * log. update() enables healing only when the player is wounded, disables every toolbar button
 * once the player has acted today, and refreshes both lists.
 */
using System;
using System.Windows.Forms;

public class TabPageTemple : TabPage
{
	private enum enumButton
	{
		heal,
		len,
	}
	/// <summary>
	/// The two lists are filtered to dead characters and to transmigration candidates; each one's
	/// list array maps a row to a character id.
	/// </summary>
	private ListViewCharacter listViewDead;
	private ListViewCharacter listViewTransmigration;
	
	private ToolBar toolBar;
	
	
	private StatusBar statusBar;
	
	public TabPageTemple()
	{
		Text = "寺院";
		
		Controls.Add(toolBar = new ToolBar());
		toolBar.Buttons.AddRange(new ToolBarButton[]{
			new ToolBarButton("治療"),
		});

		toolBar.Buttons[(int)enumButton.heal].ToolTipText = "治療を受けると、怪我の回復が早くなります。\n重症の場合は、治療を受けなければ悪化します。";
		toolBar.ButtonClick+=new ToolBarButtonClickEventHandler(toolBar_ButtonClick);

		// The lists sit one above the other under the toolbar, each 172 px tall, so the second
		// starts 172 px below the first.
		int	y = toolBar.Height;
		ListViewCharacter	l;

		l = listViewDead = new ListViewCharacter(ListViewCharacter.enumFilter.dead);
		Controls.Add(l);
		l.Size = new System.Drawing.Size(624, 172);
		l.Location = new System.Drawing.Point(0, y);
		l.ContextMenu = new ContextMenu();
		l.ContextMenu.Popup+=new EventHandler(deadPopup);
		y += l.Height;

		l = listViewTransmigration = new ListViewCharacter(ListViewCharacter.enumFilter.transmigration);
		Controls.Add(l);
		l.Size = new System.Drawing.Size(624, 172);
		l.Location = new System.Drawing.Point(0, y);
		l.ContextMenu = new ContextMenu();
		l.ContextMenu.Popup+=new EventHandler(transmigrationPopup);
		
		Controls.Add(statusBar = new StatusBar());
		statusBar.Text = "リストを右クリックするか、ダブルクリックしてコマンドを選んで下さい。";
		statusBar.SizingGrip = false;
	}
	public void update()
	{
		// A wound of zero or less leaves nothing to heal.
		if(Character.data[Game.player].wound <= 0){
			toolBar.Buttons[(int)enumButton.heal].Enabled = false;
		}
		else{
			toolBar.Buttons[(int)enumButton.heal].Enabled = true;
		}

		// Acting today overrides the wound check and disables every button.
		if(Character.data[Game.player].command){
			for(int i = 0; i < toolBar.Buttons.Count; i++){
				toolBar.Buttons[i].Enabled = false;
			}
		}
		listViewDead.update();
		listViewTransmigration.update();
	}
	void heal()
	{
		// The confirmation comes before the money check, and any answer other than Yes cancels.
		if(MessageBox.Show(Util.lToString(Temple.price[(int)Temple.enumPrice.heal]) + "G の寄付が必要です。\n寄付しますか？", "治療", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes){
			return;
		}
		if(Character.data[Game.player].money < Temple.price[(int)Temple.enumPrice.heal]){
			MessageBox.Show("寄付金が足りません！", "治療", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		// Temple.heal takes the fee, and Game.doCommand then spends the day's action.
		Temple.heal(Game.player);
		
		TextBoxLog.writeLine(Character.data[Game.player].name + " は寺院で治療を受けた。");
		
		statusBar.Text = "治療を受けました。";
		
		Game.doCommand();
		
		update();
	}
	/// <summary>
	/// An empty string means the burial is allowed; the same check disables the menu item.
	/// </summary>
	string	checkCanBury()
	{
		if(Character.data[Game.player].money < Temple.price[(int)Temple.enumPrice.bury]){
			return "寄付金が足りません！";
		}
		return "";
	}
	void bury(object sender, EventArgs e)
	{
		string	reason = checkCanBury();
		if(reason != ""){
			MessageBox.Show(reason, "葬儀", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		long	price = Temple.price[(int)Temple.enumPrice.bury];
		if(MessageBox.Show(Util.lToString(price) + "G 寄付しますか？", "葬儀", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes){
			return;
		}
		
		// The fee is deducted before the selected character is cleared.
		Character.data[Game.player].money -= price;
		int	id = listViewDead.list[listViewDead.SelectedIndices[0]];
		// The name is read before Character.clear so the log and status text can still use it.
		string	name = Character.data[id].name;
		
		Character.clear(id);
		
		TextBoxLog.writeLine(name + " の葬儀を行った。");
		TextBoxLog.writeLine(Util.lToString(price) + "G を寄付した。");
		
		// 仲間がこのメッセージを表示後も次のキャラクタに移動してしまうので、予め全員分の行動を終了させる
		for(int i = 0; i < Character.data.len; i++){
			Character	c = Character.data[i];
			if(c == null){
				continue;
			}
			if(c.leader != Character.data[Game.player].leader){
				continue;
			}
			// Only living members of the player's party are logged as attending and marked as
			// having acted.
			if(c.checkLive() == false){
				continue;
			}
			TextBoxLog.writeLine(c.name + " が参列した。");
			c.command = true;
		}
		
		FormBase.update();
		
		// The same text is shown in the status bar and in the message box.
		statusBar.Text = name + " の葬儀を行いました。\n" + Util.lToString(price) + "G を寄付しました。";
		
		MessageBox.Show(statusBar.Text, "葬儀", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}
	string	checkCanTransmigration()
	{
		if(Character.data[Game.player].money < Temple.price[3]){
			return "寄付金" + Util.lToString(Temple.price[3]) + "G が足りません！";
		}
		return "";
	}
	void transmigration(object sender, EventArgs e)
	{
		string	reason = checkCanTransmigration();
		if(reason != ""){
			MessageBox.Show(reason, "転生", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		// The old name is kept because the player's name is read again after the transmigration
		// and can differ from it.
		string	oldName = Character.data[Game.player].name;
		// If the transmigration fails, nothing is charged.
		if(Temple.transmigration(listViewTransmigration.list[listViewTransmigration.SelectedIndices[0]]) == false){
			return;
		}
		string	name = Character.data[Game.player].name;
		
		// The fee is taken only after the transmigration has succeeded.
		Character.data[Game.player].money -= Temple.price[3];
		TextBoxLog.writeLine(Util.lToString(Temple.price[3]) + "G を寄付した。");

		FormBase.update();
		
		string	text = oldName + " は " + Util.lToString(Temple.price[3]) + "G を寄付して " + name + " に転生しました。";
		statusBar.Text = text;

		MessageBox.Show(text, "転生の儀式", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}
	void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
	{
		enumButton	button = (enumButton)toolBar.Buttons.IndexOf(e.Button);
		switch(button){
		case enumButton.heal:
			heal();
			break;
		}
	}
	void deadPopup(object sender, EventArgs e)
	{
		Menu.MenuItemCollection	items = ((ContextMenu)sender).MenuItems;
		items.Clear();
		// With no selected row, the menu stays empty.
		if(listViewDead.SelectedIndices.Count <= 0){
			return;
		}
		items.Add("葬儀", new EventHandler(bury));
		if(checkCanBury() != ""){
			items[items.Count - 1].Enabled = false;
		}
	}
	void transmigrationPopup(object sender, EventArgs e)
	{
		Menu.MenuItemCollection	items = ((ContextMenu)sender).MenuItems;
		items.Clear();
		if(listViewTransmigration.SelectedIndices.Count <= 0){
			return;
		}
		// Unlike burial, this item stays enabled even when money is short; the money check runs
		// when it is clicked.
		items.Add("転生", new EventHandler(transmigration));
	}
}
