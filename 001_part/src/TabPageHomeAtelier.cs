/*
 * Home-screen workshop tab where the player forges equipment from ingots and melts metal goods
 * back into ingots. Its controls stay hidden until the atelier exists. update() shows them, titles
 * the tab by the atelier's grade and sets both toolbar buttons. Selecting an ingot in the
 * inventory list fills four recipe lists, one per equipment kind, with items previewed at quality
 * 50. The make button turns the selected ingot and recipe into a new item. Melting is offered from
 * the inventory's context menu and is checked by getCanMelt both when the menu opens and when the
 * command runs.
 */
using System;
using System.Windows.Forms;

public class TabPageHomeAtelier : TabPage
{
    #region フィールド
    TabControl         tabControl;
    ListViewGoods      listViewOwn;
    ToolBar            toolBar;
    StatusBar          statusBar;
    /// <summary>
    /// One page and one recipe list per equipment kind. Index i matches pageName[i] and pageType
    /// value i, which make() and updateListMake() rely on when casting the tab index.
    /// </summary>
    TabPage[]          tabPage    = new TabPage [4];
    ListView[]         listViewMake = new ListView[4];
    bool[]             reverse     = new bool [4];
    static string[]    pageName   =
        new string[] { "武器", "盾", "鎖帷子", "鎧" };
    #endregion
    #region 列挙
    /// <summary>
    /// Values are positions in toolBar.Buttons, so they must follow the order in which the
    /// constructor adds the buttons.
    /// </summary>
    enum enumButton
    {
        make = 0,
        upgrade,
        len,
    }
    enum enumColumn
    {
        name = 0,
        price,
        weight,
        quality,
        len,
    }
    enum pageType
    {
        weapon = 0,
        shield,
        chain,
        plate,
        len,
    }
    #endregion
    /// <summary>
    /// Builds the tab control with four recipe lists, then the inventory list, context menu,
    /// toolbar and status bar.
    /// </summary>
    public TabPageHomeAtelier()
    {
        this.Text = "工房";
        //TabControl
        tabControl         = new TabControl();
        this.Controls.Add( tabControl );
        tabControl.Width = 288;
        tabControl.Dock = DockStyle.Left;
        //TabPage[]
        for( int i = 0; i < 4; i++ ) {
            tabControl.TabPages.Add(
                tabPage[i]         = new TabPage( pageName[i] )
            );
            // Each recipe list is single-select with full-row selection. Rows are later added in
            // enum order, so a selected row index can be cast back to a model or part.
            tabPage    [i].Controls.Add(
                listViewMake[i] = new ListView()
            );
            ListView    listView   = listViewMake[i];
            listView.View          = View.Details;
            listView.GridLines     = true;
            listView.MultiSelect   = false;
            listView.FullRowSelect = true;
            listView.HideSelection = false;
            listView.Dock          = DockStyle.Fill;
            listView.HeaderStyle   = ColumnHeaderStyle.Nonclickable;
            listView.Columns.Add( "作成リスト",  96, HorizontalAlignment.Center );
            listView.Columns.Add( "標準価値",    80, HorizontalAlignment.Right );
            listView.Columns.Add( "重量",        48, HorizontalAlignment.Right );
        }
        //ListViewOwn
        this.Controls.Add( listViewOwn = new ListViewGoods() );
        listViewOwn.Dock = DockStyle.Right;
        listViewOwn.SelectedIndexChanged +=
            new EventHandler( listViewOwn_SelectedIndexChanged );
        //ContextMenu
        listViewOwn.ContextMenu = new ContextMenu();
        listViewOwn.ContextMenu.Popup +=
            new System.EventHandler( popup );
        this.Controls.Add( toolBar        = new ToolBar() );
        toolBar.Buttons.AddRange( new ToolBarButton [] {
            new ToolBarButton( "作成" ),
            new ToolBarButton( "改築" ),
        } );
        toolBar.ButtonClick   +=
            new ToolBarButtonClickEventHandler( toolBar_ButtonClick );
        this.Controls.Add( statusBar      = new StatusBar() );
        statusBar.SizingGrip  = false;
        statusBar.Text        = "所持品を右クリックしてコマンドを選んで下さい。";
        // Every control starts hidden so that update() alone decides whether the atelier can be
        // used.
        foreach( Control c in this.Controls ) {
            c.Visible = false;
        }
        update();
    }
    /// <summary>
    /// Rebuilds all four recipe lists from the inventory selection. When nothing is selected or the
    /// selected good is not an ingot, every list is left empty.
    /// </summary>
    void updateListMake()
    {
        for( int i = 0; i < 4; i++ ) {
        ListView   listView     = listViewMake[i];
        // BeginUpdate/EndUpdate batch the clear and refill of each list so it redraws once.
        listView.BeginUpdate();
        listView.Items.Clear();
        if( 0 < listViewOwn.SelectedIndices.Count           &&
            Character.data[Game.player].goods[listViewOwn.SelectedIndices[0]].type == Goods.enumType.ingot ) {
            Ingot      ingot        = (Ingot)
                Character.data[Game.player].goods[listViewOwn.SelectedIndices[0]];
            switch( (pageType)i ) {
            case pageType.weapon: {
                // Previews use the ingot's material at fixed quality 50, so the listed price is a
                // standard value and not what make() will produce.
                for( int j = 0; j < (int)Weapon.enumModel.len; j++ ) {
                    Weapon       weapon   = new Weapon(
                        (Weapon.enumModel)j, ingot.getMaterial(), 50
                    );
                    // The weight text keeps one truncated decimal. For 2.37, the integer part is 2
                    // and (int)23.7 % 10 = 3, shown as 2.3kg.
                    listView.Items.Add( new ListViewItem( new string []
                        {
                            weapon.getName(), Util.lToString( weapon.getPrice() )     + "G",
                            (int)weapon.getWeight() + "." + (int)( weapon.getWeight() * 10 ) % 10 + "kg",
                        }
                    ) );
                }
            } break;
            case pageType.shield: {
                for( int j = 0; j < (int)Shield.enumModel.len; j++ ) {
                    Shield       shield   = new Shield(
                        (Shield.enumModel)j, ingot.getMaterial(), 50
                    );
                    listView.Items.Add( new ListViewItem( new string []
                        {
                            shield.getName(), Util.lToString( shield.getPrice() )     + "G",
                            (int)shield.getWeight() + "." + (int)( shield.getWeight() * 10 ) % 10 + "kg"
                        }
                    ) );
                }
            } break;
            case pageType.chain: {
                // Chain and plate pages list one row per body part, with the model fixed to chain
                // or plate.
                for( int j = 0; j < (int)Equip.enumPart.len; j++ ) {
                    Equip        equip   = new Equip(
                        Equip.enumModel.chain, (Equip.enumPart)j, ingot.getMaterial(), 50
                    );
                    listView.Items.Add( new ListViewItem( new string []
                        {
                            equip.getName(), Util.lToString( equip.getPrice() )     + "G",
                            (int)equip.getWeight() + "." + (int)( equip.getWeight() * 10 ) % 10 + "kg"
                        }
                    ) );
                }
            } break;
            case pageType.plate: {
                for( int j = 0; j < (int)Equip.enumPart.len; j++ ) {
                    Equip        equip   = new Equip(
                        Equip.enumModel.plate, (Equip.enumPart)j, ingot.getMaterial(), 50
                    );
                    listView.Items.Add( new ListViewItem( new string []
                        {
                            equip.getName(), Util.lToString( equip.getPrice() )     + "G",
                            (int)equip.getWeight() + "." + (int)( equip.getWeight() * 10 ) % 10 + "kg"
                        }
                    ) );
                }
            } break;
            }
        }
        listView.EndUpdate();
        }//for
    }
    /// <summary>
    /// Shows or hides every control depending on whether the atelier grade is at least 0. It then
    /// refreshes the inventory list, the recipe lists and the two buttons.
    /// </summary>
    public void update()
    {
        if( 0 <= Home.grade[(int)Home.enumHouse.atelier] ) {
            foreach( Control c in this.Controls ) {
                c.Visible = true;
            }
        } else {
            foreach( Control c in this.Controls ) {
                c.Visible = false;
            }
            return;
        }
        {
            int nowGrade = Home.grade[(int)Home.enumHouse.atelier];
            if( nowGrade < 0 ) return;
            this.Text =
                Home.houses[(int)Home.enumHouse.atelier][nowGrade].name;
        listViewOwn.update();
        updateListMake();
        // make() sets the player's command flag itself, so this button stays disabled after one
        // item is made until that flag is cleared.
        toolBar.Buttons[(int)enumButton.make].Enabled =
            ( Character.data[Game.player].command ) ? false : true;
        toolBar.Buttons[(int)enumButton.make].ToolTipText =
            "指定したインゴットから、選択した武器を作成します。\n";

        ToolBarButton buttonUpgrade= toolBar.Buttons[(int)enumButton.upgrade];
        // The atelier's last grade offers no upgrade.
        if( Home.houses[(int)Home.enumHouse.atelier].Length - 1 <= nowGrade ) {
            buttonUpgrade.Enabled     = false;
            buttonUpgrade.ToolTipText = "これ以上の改築は出来ません。";
        } else if( 0               < Home.days[(int)Home.enumHouse.atelier] ) {
            buttonUpgrade.Enabled     = false;
            buttonUpgrade.ToolTipText = "改築完了まで" +
                Home.days[(int)Home.enumHouse.atelier] + "日";
        } else {
            buttonUpgrade.Enabled     = true;
            buttonUpgrade.ToolTipText =
                "より高品質な武具を作りやすい環境に改良します。";
        }
        }
    }
    /// <summary>
    /// Checks run in this order: full inventory, no inventory selection, selection not an ingot, no
    /// recipe chosen. The first one that fails is shown and nothing changes.
    /// </summary>
    public void make()
    {
        ListView      listView     = listViewMake[tabControl.SelectedIndex];
        string        text         = "";
        if( Character.data[Game.player].goods.len      <= Character.data[Game.player].goods.count ) {
            text    = "所持品が一杯です。";
        }
        else if( listViewOwn.SelectedIndices.Count     <= 0 ) {
            text    = "所持品リストから使用するインゴットを選択して下さい。";
        }
        else if( Character.data[Game.player].goods[listViewOwn.SelectedIndices[0]].type
                                 != Goods.enumType.ingot ) {
            text    = "所持品リストからインゴットを選択して下さい。";
        }
        else if( listView.SelectedIndices.Count        <= 0 ) {
            text    = "作成リストから作成する武具を選択して下さい。";
        }
        if( text              != "" ) {
            System.Windows.Forms.MessageBox.Show( text, "作成",
                MessageBoxButtons.OK, MessageBoxIcon.Warning );
            return;
        }
        Ingot          ingot        = (Ingot)Character.data[Game.player].goods[listViewOwn.SelectedIndices[0]];
        // Maximum quality is the mean of a random quality roll for the player and the current
        // atelier grade's quality, e.g. (60 + 80) * 0.5 = 70.
        float         qualityMax   = ( Goods.getRandArmQuality( Character.data[Game.player] )
                                     + Home.houses[(int)Home.enumHouse.atelier][Home.grade[(int)Home.enumHouse.atelier]].quality ) * 0.5f;
        // The free slot is fetched before the item is built. The full-inventory check above runs
        // first, so a free slot is expected here.
        int           id           = Character.data[Game.player].goods.getEmptyID();
        switch( (pageType)tabControl.SelectedIndex ) {
        case pageType.weapon: {
            // The selected row index is cast straight to the model enum, which works because
            // updateListMake adds rows in enum order.
            Weapon    weapon       = new Weapon(
                (Weapon.enumModel)listView.SelectedIndices[0], ingot.getMaterial(), qualityMax
            );
            // If the ingot is lighter than the item, the method returns before any weight is taken
            // or any slot is filled.
            if( ingot.weight <  weapon.getWeight() ) {
                System.Windows.Forms.MessageBox.Show( "インゴットが足りません！", "作成",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }
            ingot.weight     -= weapon.getWeight();
            Character.data[Game.player].goods[id] = weapon;
        } break;
        case pageType.shield: {
            Shield    shield       = new Shield(
                (Shield.enumModel)listView.SelectedIndices[0], ingot.getMaterial(), qualityMax
            );
            if( ingot.weight <  shield.getWeight() ) {
                System.Windows.Forms.MessageBox.Show( "インゴットが足りません！", "作成",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }
            ingot.weight     -= shield.getWeight();
            Character.data[Game.player].goods[id] = shield;
        } break;
        case pageType.chain: {
            Equip     equip        = new Equip(
                Equip.enumModel.chain, (Equip.enumPart)listView.SelectedIndices[0],
                ingot.getMaterial(), qualityMax
            );
            if( ingot.weight <  equip.getWeight() ) {
                System.Windows.Forms.MessageBox.Show( "インゴットが足りません！", "作成",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }
            ingot.weight     -= equip.getWeight();
            Character.data[Game.player].goods[id] = equip;
        } break;
        case pageType.plate: {
            Equip     equip        = new Equip(
                Equip.enumModel.plate, (Equip.enumPart)listView.SelectedIndices[0],
                ingot.getMaterial(), qualityMax
            );
            if( ingot.weight <  equip.getWeight() ) {
                System.Windows.Forms.MessageBox.Show( "インゴットが足りません！", "作成",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }
            ingot.weight     -= equip.getWeight();
            Character.data[Game.player].goods[id] = equip;
        } break;
        }
        // The name is read from the newly filled slot before the ingot slot may be cleared.
        string        equipName    = Character.data[Game.player].goods[id].getName();
        // Setting command marks the player's action as taken, which disables the make button at
        // the next update().
        Character.data[Game.player].command = true;
        Skill     skill        = Character.data[Game.player].skills[Skill.enumType.smith];
        // Gain shrinks as ability nears potential and with low life, wounds and low mental.
        // Potential 80, ability 40, full life, no wound and mental 50 give 0.4 * 1 * 1 * 0.5 =
        // 0.2.
        float     add          =(skill.potential - skill.ability) / 100.0f
                               *(Character.data[Game.player].life / Character.data[Game.player].getFullPower() )
                               *(1.0f - Character.data[Game.player].wound / Character.data[Game.player].getFullPower() )
                               *(Character.data[Game.player].mental / 100.0f);
        skill.ability         += add;
        TextBoxLog.writeLine(
            Character.data[Game.player].name + " の鍛冶技術が "
          + Util.rateToAdjective(add) + "上昇した。"
        );
        // An ingot spent down to zero or below is removed from the slot still selected in the
        // inventory list.
        if( ingot.weight         <= 0 ) {
            Character.data[Game.player].goods[listViewOwn.SelectedIndices[0]] = null;
        }
        TextBoxLog.writeLine(
            Character.data[Game.player].name + " は "
          + equipName + " を作成した。"
        );
        statusBar.Text    = equipName + " を作成しました。";
        System.Windows.Forms.MessageBox.Show( equipName + " を作成しました。", "武具作成",
            MessageBoxButtons.OK, MessageBoxIcon.Information
        );
        // The command is processed and every form refreshes only after all inventory and skill
        // changes are done.
        Game.doCommand();
        FormBase.update();
    }
    /// <summary>
    /// Returns an empty string when the selected good can be melted, otherwise the message to show.
    /// The checks run in order: full inventory, no selection, already an ingot, then material,
    /// where only iron, mithril and balrog pass.
    /// </summary>
    string getCanMelt()
    {
        if( Character.data[Game.player].goods.len      <= Character.data[Game.player].goods.count ) {
            return "所持品が一杯です！";
        }
        if( listViewOwn.SelectedIndices.Count     <= 0 ) {
            return "熔解する道具を所持品リストから選んで下さい！";
        }
        int        index        = listViewOwn.SelectedIndices[0];
        if( Character.data[Game.player].goods[index].type == Goods.enumType.ingot ) {
            return "これは既にインゴットです！";
        }
        switch( Character.data[Game.player].goods[index].getMaterial() ) {
        case Goods.enumMaterial.iron:
        case Goods.enumMaterial.mithril:
        case Goods.enumMaterial.balrog: {
            return "";
        }
        }
        return Character.data[Game.player].goods[index].getName() + " は熔解出来ません！";
    }
    /// <summary>
    /// Re-checks with getCanMelt before acting and shows its message on failure.
    /// </summary>
    void melt( object sender, EventArgs e )
    {
        string     text         = getCanMelt();
        if( text              != "" ) {
            System.Windows.Forms.MessageBox.Show( text, "熔解",
                MessageBoxButtons.OK, MessageBoxIcon.Warning );
            return;
        }
        int        index        = listViewOwn.SelectedIndices[0];
        switch( Character.data[Game.player].goods[index].getMaterial() ) {
        // Other materials are already refused by getCanMelt, so this branch does nothing.
        default:
            return;
        case Goods.enumMaterial.iron:
        case Goods.enumMaterial.mithril:
        case Goods.enumMaterial.balrog: {
            // The ingot starts with the source item's full weight.
            Ingot      ingot    = new Ingot( Character.data[Game.player].goods[index].getMaterial(),
                Character.data[Game.player].goods[index].getWeight() );
            // The status text is built before the source slot is cleared, because it reads the
            // source item's name.
            statusBar.Text     =
                Character.data[Game.player].goods[index].getName() + " から " +
                ingot.getName() + " を生成しました。";
            // Mine-type goods yield only their quality share, so weight 10 at quality 40 gives an
            // ingot of weight 4.
            if( Character.data[Game.player].goods[index].type == Goods.enumType.mine ) {
                ingot.weight  *= Character.data[Game.player].goods[index].getQuality() / 100;
            }
            // The source slot is emptied before an empty slot is requested for the ingot.
            Character.data[Game.player].goods[index]  = null;
            Character.data[Game.player].goods[Character.data[Game.player].goods.getEmptyID()] = ingot;
            FormBase.update();
        } break;
        }
    }
    /// <summary>
    /// Maps the clicked button to enumButton by its position. Upgrade hands off to Home.upgrade and
    /// refreshes every form so the new grade or day count appears.
    /// </summary>
    void toolBar_ButtonClick( object sender, ToolBarButtonClickEventArgs e )
    {
        ToolBar     toolBar        = (ToolBar)sender;
        switch( (enumButton)toolBar.Buttons.IndexOf( e.Button ) ) {
        case enumButton.make: {
            make();
        } break;
        case enumButton.upgrade: {
            Home.upgrade( Home.enumHouse.atelier );
            FormBase.update();
        } break;
        }
    }
	/// <summary>
	/// Any change of inventory selection rebuilds the recipe lists, so they always follow the
	/// currently selected ingot.
	/// </summary>
	void listViewOwn_SelectedIndexChanged(object sender, System.EventArgs e)
	{
        updateListMake();
	}
	/// <summary>
	/// The menu is rebuilt on each popup. The melt entry appears only when something is selected
	/// and is greyed out when getCanMelt returns a message.
	/// </summary>
	void popup(object sender, System.EventArgs e)
	{
        ContextMenu menu       = (ContextMenu)sender;
        Menu.MenuItemCollection items = menu.MenuItems;
        items.Clear();
        if( 0 < listViewOwn.SelectedIndices.Count ) {
            items.Add( "熔解", new EventHandler( melt ) );
            string text        = getCanMelt();
            if( text          != "" ) items[items.Count - 1].Enabled = false;
        }
	}
}
