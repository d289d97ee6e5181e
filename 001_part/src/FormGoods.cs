/*
 * Shows the player's carried goods on the right and eight equipment slots on the left, and moves
 * items between them by double-click or context menu. Each action changes
 * Character.data[Game.player] directly, then calls update(), which rebuilds both lists so the rows
 * match the data again. Row indices are used as data indices: a goods row maps to the same goods
 * slot, and an equipment row maps to an equipType value. Context menus are rebuilt each time they
 * open, to fit the current selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

//道具管理画面
public class FormGoods : Form {

	//コントロール
	ListViewGoods listViewGoods;       //所持品
	ListView listViewEquip;            //装備一覧
	ToolBar toolBar;                   //ツールバー
	StatusBar statusBar;               //ステータスバー

	Character[] members;               //仲間達
	int memberNum;                     //仲間の個数

	/// <summary>
	/// One flag per enumColumn entry, so four flags.
	/// </summary>
	bool[] reverse = new bool[(int)enumColumn.len];       //ソート方向

	//コンストラクタ
	public FormGoods() {
		this.Size = new Size( 640, 480 );
		this.Text = Character.data[Game.player].name + " - 道具管理";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;

		//装備一覧
		ListView l = listViewEquip = new ListView();
		// WinForms docks controls in reverse order of addition, so the toolbar and status bar,
		// added last, take the full top and bottom edges before the two lists split what remains.
		this.Controls.Add(l);
		// Once docked left, only the width of 280 counts; docking overrides the height.
		l.Size = new Size( 280, 128 );
		l.Dock = DockStyle.Left;
		l.View = System.Windows.Forms.View.Details;
		l.GridLines = true;
		l.MultiSelect = false;
		l.FullRowSelect = true;
		l.HideSelection = false;
		l.Columns.Add( "部", 24, HorizontalAlignment.Left );
		l.Columns.Add( "装備", 96, HorizontalAlignment.Left );
		l.Columns.Add( "質", 24, HorizontalAlignment.Center );
		l.Columns.Add( "重量", 48, HorizontalAlignment.Right );
		l.Columns.Add( "価値", 80, HorizontalAlignment.Right );
		// Double-clicking a row unequips it, and the header is not clickable, so this list is
		// never re-sorted and row order stays as update() builds it.
		l.DoubleClick += new System.EventHandler( this.unequip );
		l.HeaderStyle = ColumnHeaderStyle.Nonclickable;
		l.ContextMenu = new ContextMenu();
		l.ContextMenu.Popup += new System.EventHandler( this.popup );
		
		//所持品
		ListView m = listViewGoods = new ListViewGoods( Character.data[Game.player].goods, "所持品" );
		// The handlers read SelectedIndices[0] as an index into the player's goods, so this list
		// must show one row per goods slot, in slot order.
		this.Controls.Add(m);
		m.Dock = DockStyle.Right;
		m.DoubleClick += new System.EventHandler( this.equip );
		m.ContextMenu = new ContextMenu();
		m.ContextMenu.Popup += new System.EventHandler( this.goodsContextMenu_Popup );
		
		//ステータスバー
		this.Controls.Add( this.statusBar = new StatusBar() );
		this.statusBar.Text = "アイテムを右クリックしてコマンドを選んで下さい。ダブルクリックでも装備を脱着出来ます。";
		this.statusBar.SizingGrip = false;
		
		//ツールバー
		this.Controls.Add( this.toolBar = new ToolBar() );
		// Buttons are identified by position, so this order must match enumButton.
		this.toolBar.Buttons.AddRange( new System.Windows.Forms.ToolBarButton[] {
			new ToolBarButton("戻る"),
		} );
		this.toolBar.Buttons[(int)enumButton.back].ToolTipText = "戻ります。";
		this.toolBar.ButtonClick +=new ToolBarButtonClickEventHandler( this.toolBar_ButtonClick );
		
		//メンバーの抜粋
		members = new Character[Character.data.len];
		memberNum = 0;
		for ( int i = 0; i < Character.data.len; i++ ) {
			Character member = Character.data[i];
			// Companions are characters other than the player who share the player's leader value.
			// members is sized to the full table, so only the first memberNum entries are valid.
			if ( member != null && member.id != Character.data[Game.player].id && member.leader == Character.data[Game.player].leader ) {
				members[memberNum] = member;
				memberNum ++;
			}
		}
		
		// Fills both lists before the form is first shown.
		update();
	}

	//内容更新
	void update() {
		// The equipment list gets one row per equipType in enum order, so row i is equipType i;
		// unequip and popup depend on this.
		listViewGoods.update();
		
		//装備アイテム一覧
		listViewEquip.BeginUpdate();
		listViewEquip.Items.Clear();
		for ( int i = 0; i < (int)equipType.len; i ++ ) {
			string partName = "";
			Goods equip = null;
			switch ( (equipType)i ) {
			case equipType.weapon: partName = "武"; break;
			case equipType.shield: partName = "盾"; break;
			case equipType.head: partName = "頭"; break;
			case equipType.body: partName = "胴"; break;
			case equipType.arms: partName = "腕"; break;
			case equipType.hands: partName = "手"; break;
			case equipType.legs: partName = "脚"; break;
			case equipType.feet: partName = "足"; break;
			}
			switch ( (equipType)i ) {
			case equipType.weapon:
				if ( Character.data[Game.player].weapon != null ) {
					equip = Character.data[Game.player].weapon;
				}
				break;
			
			case equipType.shield:
				if ( Character.data[Game.player].shield != null ) {
					equip = Character.data[Game.player].shield;
				}
				break;
			
			// Slots from head onward sit in equips at two less than their equipType: head (2)
			// reads equips[0], feet (7) reads equips[5].
			default:
				if ( Character.data[Game.player].equips[i-2] != null ) {
					equip = Character.data[Game.player].equips[i-2];
				}
				break;
			}
			if ( equip == null ) {
				// An empty slot row has only the part-name subitem; popup treats fewer than two
				// subitems as empty.
				listViewEquip.Items.Add( new System.Windows.Forms.ListViewItem( partName ) );
			} else {
				// Weight is truncated to one decimal, not rounded: 12.37 gives (int)12.37 = 12 and
				// (int)123.7 % 10 = 3, so "12.3kg".
				float weight = equip.getWeight();
				listViewEquip.Items.Add( new System.Windows.Forms.ListViewItem( new string[] {
					partName,
					equip.getName(),
					Util.percentToRank( equip.getQuality() ),
					( (int)weight ) + "." + ( ( (int)( weight * 10.0f ) ) % 10 ) + "kg",
					Util.lToString( equip.getPrice() ) + "G"
				} ) );
			}
		}
		listViewEquip.EndUpdate();
		FormBase.update();
	}
	
	//装備する
	void equip( object sender, System.EventArgs e ) {
		// Nothing is selected, so nothing is equipped.
		if ( listViewGoods.SelectedIndices.Count <= 0 ) {
			MessageBox.Show( "装備する道具を選択して下さい！", "装備", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}
		Goods goods = Character.data[Game.player].goods[listViewGoods.SelectedIndices[0]];
		
		//壊れていて装備出来ない場合、否認
		if ( goods.getQuality() <= 0 ) {
			MessageBox.Show( goods.getName() + " は装備出来ません！", "装備", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}

		// A negative value means no free slot. It is looked up before the selected item's own slot
		// is cleared, so a swap needs a free slot besides that one. Equipping into an empty slot
		// needs no free slot.
		int slot = Character.data[Game.player].goods.getEmptyID();	//装備を外すために必要なスロットID
		bool lackSlot = false;	//スロット不足
		
		//装備する
		switch ( goods.type ) {
		case Goods.enumType.weapon:
			if ( Character.data[Game.player].weapon != null ) {
				if ( slot < 0 ) {
					lackSlot = true;
					// This break only leaves the switch; lackSlot is checked below, and nothing
					// has changed yet.
					break;
				}
				Character.data[Game.player].goods[slot] = Character.data[Game.player].weapon;
			}
			// The old weapon, if any, has already been moved to the free slot, so replacing it
			// loses nothing.
			Character.data[Game.player].weapon = (Weapon)goods;
			break;
		
		case Goods.enumType.shield:
			if ( Character.data[Game.player].shield != null ) {
				if ( slot < 0 ) {
					lackSlot = true;
					break;
				}
				Character.data[Game.player].goods[slot] = Character.data[Game.player].shield;
			}
			Character.data[Game.player].shield = (Shield)goods;
			break;
		
		case Goods.enumType.equip:
			Equip equip = (Equip)goods;
			// Body parts are indexed in equips by their own part value, the same layout update()
			// reads with its offset of two.
			if ( Character.data[Game.player].equips[(int)equip.part] != null ) {
				if ( slot < 0 ) {
					lackSlot = true;
					break;
				}
				Character.data[Game.player].goods[slot] = Character.data[Game.player].equips[(int)equip.part];
			}
			Character.data[Game.player].equips[(int)equip.part] = equip;
			break;
		
		default:
			MessageBox.Show( goods.getName() + " は装備出来ません！", "装備", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}

		//スロット不足
		if ( lackSlot ) {
			// Returns before the selected goods slot is cleared, so the goods and equipment stay
			// as they were.
			MessageBox.Show( "持ち物が一杯で装備を外せません！", "装備", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}

		//アイテムを空に
		Character.data[Game.player].goods[listViewGoods.SelectedIndices[0]] = null;
		
		//画面を更新
		update();

		//ステータスバー
		string s = goods.getName() + " を装備しました。";
		// Set after update(), so the refresh does not overwrite the message.
		statusBar.Text = s;
	}
	
	//装備を外す
	void unequip( object sender, System.EventArgs e ) {
		//アイテムの空きID
		int slot = Character.data[Game.player].goods.getEmptyID();
		
		//空きがない
		if ( slot < 0 ) {
			// The free slot is checked before the selection, so a full bag gives this message even
			// when no row is selected.
			MessageBox.Show( "所持品が一杯で装備を外せません！", "外す", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}
		
		//選択無し
		if ( listViewEquip.SelectedIndices.Count <= 0 ) {
			MessageBox.Show( "外す装備を選択して下さい！", "外す", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}

		//外すアイテムをスロットに入れる
		string s = "";
		// The row index is cast straight to equipType, which relies on update() adding rows in
		// enum order.
		switch ( (equipType)listViewEquip.SelectedIndices[0] ) {
		case equipType.weapon:
			if ( Character.data[Game.player].weapon == null ) {
				MessageBox.Show( "武器を装備していません！", "外す", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			s = Character.data[Game.player].weapon.getName();
			Character.data[Game.player].goods[slot] = Character.data[Game.player].weapon;
			Character.data[Game.player].weapon = null;
			break;

		case equipType.shield:
			if ( Character.data[Game.player].shield == null ) {
				MessageBox.Show( "盾を装備していません！", "外す", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			s = Character.data[Game.player].shield.getName();
			Character.data[Game.player].goods[slot] = Character.data[Game.player].shield;
			Character.data[Game.player].shield = null;
			break;

		default:
			// Rows from head onward map back by subtracting two: row 4 (arms) becomes part 2 and
			// equips[2].
			Equip.enumPart part = (Equip.enumPart)( listViewEquip.SelectedIndices[0] - 2 );
			if ( Character.data[Game.player].equips[(int)part] == null ) {
				MessageBox.Show( Equip.parts[(int)part].name + " には装備していません！", "外す", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return;
			}
			s = Character.data[Game.player].equips[(int)part].getName();
			Character.data[Game.player].goods[slot] = Character.data[Game.player].equips[(int)part];
			Character.data[Game.player].equips[(int)part] = null;
			break;
		}
		
		//画面を更新
		update();

		//ステータスバー
		statusBar.Text = s + " を外しました。";
	}
	
	//捨てる
	void dump( object sender, System.EventArgs e ){
		//選択無し
		if ( listViewGoods.SelectedIndices.Count <= 0 ) {
			// Nothing is selected, so nothing is discarded.
			MessageBox.Show( "捨てる道具を選択して下さい！", "破棄", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}

		//アイテムを捨てる
		Goods item = Character.data[Game.player].goods[listViewGoods.SelectedIndices[0]];
		// The item is kept in a local before its slot is cleared, so its name can still be shown.
		Character.data[Game.player].goods[listViewGoods.SelectedIndices[0]] = null;

		//画面を更新
		update();

		//ステータスバー
		statusBar.Text = item.getName() + " を捨てました。";
	}
	
	//分割
	void split( object sender, System.EventArgs e ){
		// This is reached only from the context menu. That menu adds "分ける" only when an item is
		// selected, so SelectedIndices[0] exists here. The status text is whatever split returns.
		statusBar.Text = listViewGoods.goods.split( listViewGoods.SelectedIndices[0] );
		// Split may add or change goods slots, so the list is rebuilt to keep rows aligned with
		// slots.
		update();
	}
	
	//整理
	void mix( object sender, System.EventArgs e ){
		// Mix reorders the goods, so update() must run to match rows to the new slot order.
		listViewGoods.goods.mix();
		statusBar.Text = "整理しました。";
		update();
	}
	
	//ボタン
	void toolBar_ButtonClick( object sender, ToolBarButtonClickEventArgs e ){
		// Maps the clicked button to enumButton by its position in the toolbar.
		switch ( (enumButton)this.toolBar.Buttons.IndexOf( e.Button ) ) {
		case enumButton.back:
			// Reports OK to the caller of ShowDialog, then closes the form.
			this.DialogResult = DialogResult.OK;
			this.Close();
			break;
		}
	}
	
	
	
	//الالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالال
	//               ポップアップメニュー
	//الالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالالال

	//_/_/ 持ち物 _/_/_/_/_/_/_/
	void goodsContextMenu_Popup( object sender, System.EventArgs e ){
		Menu.MenuItemCollection items = ((ContextMenu)sender).MenuItems;
		// The menu is rebuilt on every popup, so items from an earlier selection never linger.
		items.Clear();
		if ( 0 < listViewGoods.SelectedIndices.Count ) {
			Goods goods = Character.data[Game.player].goods[listViewGoods.SelectedIndices[0]];
			// Weapon, shield and equip items can be equipped, and mine, ingot and food items can
			// be split. Any other type gets only the discard entry.
			switch ( goods.type ) {
			case Goods.enumType.weapon:
			case Goods.enumType.shield:
			case Goods.enumType.equip:
				items.Add( "装備する", new System.EventHandler( this.equip ) );
				break;
			
			case Goods.enumType.mine:
			case Goods.enumType.ingot:
			case Goods.enumType.food:
				items.Add( "分ける", new System.EventHandler( this.split ) );
				break;
			}
			items.Add( "捨てる", new System.EventHandler( this.dump ) );
		}
		// Tidying needs no selection, so it is always offered.
		items.Add( "整理", new System.EventHandler( this.mix ) );
	}
	
	//_/_/ 装備 _/_/_/_/_/_/_/
	void popup( object sender, System.EventArgs e ){
		Menu.MenuItemCollection items = ((ContextMenu)sender).MenuItems;
		items.Clear();
		// With no selection, or with an empty slot row that has only one subitem, the menu opens
		// empty.
		if ( listViewEquip.SelectedIndices.Count < 1 ) { return; }
		if ( listViewEquip.Items[listViewEquip.SelectedIndices[0]].SubItems.Count < 2 ) { return; }
		items.Add( "外す", new System.EventHandler( this.unequip ) );
	}
	
	
	//#################################################################################
	//定数
	//#################################################################################
	//ツールバーボタン
	enum enumButton {
		/// <summary>
		/// len is the count of buttons, one.
		/// </summary>
		back, len
	}
	
	//カラム
	enum enumColumn {
		name,		//名前
		weight,		//重量
		quality,	//品質
		price,		//価値
		len
	}
	
	//装備
	enum equipType {
		/// <summary>
		/// The order must match the rows built in update(), and every entry after shield must line
		/// up with Equip.enumPart at an offset of two.
		/// </summary>
		weapon, shield, head, body, arms, hands, legs, feet, len
	}
}
