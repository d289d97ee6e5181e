/*
 * Lets the user pick a weapon, a shield, six armour pieces and a clothing colour for the character
 * selected by PanelEntry.id. A static constructor builds fixed catalogs of sample goods, and each
 * page's constructor fills one combo box per slot from them, with a blank first item. update
 * selects the items that match the character's gear. The handlers replace the character's gear and
 * call PanelEntry.update(). A combo index maps to a catalog entry as the index minus one, so the
 * combo boxes and the catalogs must keep the same order.
 */
using System.Windows.Forms;
using System.Drawing;

public class TabPageEntryEquip : TabPage {
	/// <summary>
	/// Passed as the last constructor argument of every catalog item built in the static
	/// constructor.
	/// </summary>
	private const float q = 50;
	private static Weapon[] weapon;
	private static Shield[] shield;
	/// <summary>
	/// Rows are armour sets and columns are parts; the row count is derived from equip.Length
	/// divided by Equip.enumPart.len.
	/// </summary>
	private static Equip[,] equip;
	
	private ComboBox comboBoxWeapon;
	private ComboBox comboBoxShield;
	private ComboBox[] comboBoxEquip = new ComboBox[(int)Equip.enumPart.len];
	
	/// <summary>
	/// Static and set to null in the static constructor, then reassigned by each page's
	/// constructor; update checks for null before colouring it.
	/// </summary>
	private static Button buttonClothColor;
	
	static TabPageEntryEquip()
	{
		// Catalog order is combo order: item 1+i shows weapon[i], so inserting or reordering
		// entries here changes which weapon an existing combo index refers to.
		weapon = new Weapon[]{
			new Weapon( Weapon.enumModel.bow,
				Goods.enumMaterial.wood, q ),
			new Weapon( Weapon.enumModel.wand,
				Goods.enumMaterial.wood, q ),
			
			new Weapon( Weapon.enumModel.knife,
				Goods.enumMaterial.iron, q ),
			new Weapon( Weapon.enumModel.sword,
				Goods.enumMaterial.iron, q ),
			new Weapon( Weapon.enumModel.axe,
				Goods.enumMaterial.iron, q ),
			new Weapon( Weapon.enumModel.mace,
				Goods.enumMaterial.iron, q ),
			new Weapon( Weapon.enumModel.balrog,
				Goods.enumMaterial.iron, q ),
			
			new Weapon( Weapon.enumModel.knife,
				Goods.enumMaterial.mithril, q ),
			new Weapon( Weapon.enumModel.sword,
				Goods.enumMaterial.mithril, q ),
			new Weapon( Weapon.enumModel.axe,
				Goods.enumMaterial.mithril, q ),
			new Weapon( Weapon.enumModel.mace,
				Goods.enumMaterial.mithril, q ),
			new Weapon( Weapon.enumModel.balrog,
				Goods.enumMaterial.mithril, q ),
			
			new Weapon( Weapon.enumModel.knife,
				Goods.enumMaterial.balrog, q ),
			new Weapon( Weapon.enumModel.sword,
				Goods.enumMaterial.balrog, q ),
			new Weapon( Weapon.enumModel.axe,
				Goods.enumMaterial.balrog, q ),
			new Weapon( Weapon.enumModel.mace,
				Goods.enumMaterial.balrog, q ),
			new Weapon( Weapon.enumModel.balrog,
				Goods.enumMaterial.balrog, q ),
		};
		
		// Same rule as the weapons: combo item 1+i shows shield[i].
		shield = new Shield[]{
			new Shield( Shield.enumModel.small,
				Goods.enumMaterial.iron, q ),
			new Shield( Shield.enumModel.normal,
				Goods.enumMaterial.iron, q ),
			new Shield( Shield.enumModel.small,
				Goods.enumMaterial.mithril, q ),
			new Shield( Shield.enumModel.normal,
				Goods.enumMaterial.mithril, q ),
			new Shield( Shield.enumModel.small,
				Goods.enumMaterial.balrog, q ),
			new Shield( Shield.enumModel.normal,
				Goods.enumMaterial.balrog, q ),
		};
		
		// Seven rows: one cloth set, then chain and plate for each of iron, mithril and balrog.
		// Columns 0 to 5 are filled as head, body, arms, hands, legs and feet. The handlers index
		// columns by (int)Equip.enumPart, so that enum's values must line up with these columns.
		equip = new Equip[1+2+2+2, (int)Equip.enumPart.len];
		equip[0, 0] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.head, Goods.enumMaterial.cloth, q );
		equip[0, 1] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.body, Goods.enumMaterial.cloth, q );
		equip[0, 2] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.arms, Goods.enumMaterial.cloth, q );
		equip[0, 3] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.hands,Goods.enumMaterial.cloth, q );
		equip[0, 4] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.legs, Goods.enumMaterial.cloth, q );
		equip[0, 5] = new Equip( Equip.enumModel.cloth,
			Equip.enumPart.feet, Goods.enumMaterial.cloth, q );

		equip[1, 0] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.head, Goods.enumMaterial.iron, q );
		equip[1, 1] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.body, Goods.enumMaterial.iron, q );
		equip[1, 2] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.arms, Goods.enumMaterial.iron, q );
		equip[1, 3] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.hands,Goods.enumMaterial.iron, q );
		equip[1, 4] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.legs, Goods.enumMaterial.iron, q );
		equip[1, 5] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.feet, Goods.enumMaterial.iron, q );
		
		equip[2, 0] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.head, Goods.enumMaterial.iron, q );
		equip[2, 1] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.body, Goods.enumMaterial.iron, q );
		equip[2, 2] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.arms, Goods.enumMaterial.iron, q );
		equip[2, 3] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.hands,Goods.enumMaterial.iron, q );
		equip[2, 4] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.legs, Goods.enumMaterial.iron, q );
		equip[2, 5] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.feet, Goods.enumMaterial.iron, q );
		
		equip[3, 0] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.head, Goods.enumMaterial.mithril, q );
		equip[3, 1] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.body, Goods.enumMaterial.mithril, q );
		equip[3, 2] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.arms, Goods.enumMaterial.mithril, q );
		equip[3, 3] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.hands,Goods.enumMaterial.mithril, q );
		equip[3, 4] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.legs, Goods.enumMaterial.mithril, q );
		equip[3, 5] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.feet, Goods.enumMaterial.mithril, q );
		
		equip[4, 0] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.head, Goods.enumMaterial.mithril, q );
		equip[4, 1] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.body, Goods.enumMaterial.mithril, q );
		equip[4, 2] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.arms, Goods.enumMaterial.mithril, q );
		equip[4, 3] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.hands,Goods.enumMaterial.mithril, q );
		equip[4, 4] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.legs, Goods.enumMaterial.mithril, q );
		equip[4, 5] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.feet, Goods.enumMaterial.mithril, q );
		
		equip[5, 0] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.head, Goods.enumMaterial.balrog, q );
		equip[5, 1] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.body, Goods.enumMaterial.balrog, q );
		equip[5, 2] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.arms, Goods.enumMaterial.balrog, q );
		equip[5, 3] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.hands,Goods.enumMaterial.balrog, q );
		equip[5, 4] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.legs, Goods.enumMaterial.balrog, q );
		equip[5, 5] = new Equip( Equip.enumModel.chain,
			Equip.enumPart.feet, Goods.enumMaterial.balrog, q );
		
		equip[6, 0] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.head, Goods.enumMaterial.balrog, q );
		equip[6, 1] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.body, Goods.enumMaterial.balrog, q );
		equip[6, 2] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.arms, Goods.enumMaterial.balrog, q );
		equip[6, 3] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.hands,Goods.enumMaterial.balrog, q );
		equip[6, 4] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.legs, Goods.enumMaterial.balrog, q );
		equip[6, 5] = new Equip( Equip.enumModel.plate,
			Equip.enumPart.feet, Goods.enumMaterial.balrog, q );
		
		buttonClothColor = null;
	}
	
	public TabPageEntryEquip()
	{
		this.Text = "装備";
		// x also serves as the top margin; each row moves down by ystep pixels.
		int x = 8, y = x, ystep = 32;
		Label label;
		{
			this.Controls.Add( label = new Label() );
			label.Text = "武";
			label.Width = 24;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Location = new Point( x, y );
			
			this.Controls.Add( comboBoxWeapon = new ComboBox() );
			comboBoxWeapon.Location = new Point( x+24, y );
			
			// Item 0 is a blank entry that stands for nothing equipped. update selects it for a
			// null slot, and the handler turns it back into null.
			comboBoxWeapon.Items.Add( "" );
			for( int i=0; i<weapon.Length; ++i ) comboBoxWeapon.Items.Add( weapon[i].getName() );
			
			y += ystep;
			
			this.Controls.Add( label = new Label() );
			label.Text = "盾";
			label.Width = 24;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Location = new Point( x, y );
			
			this.Controls.Add( comboBoxShield = new ComboBox() );
			comboBoxShield.Items.Add( "" );
			comboBoxShield.Location = new Point( x+24, y );
			
			for( int i=0; i<shield.Length; ++i ) comboBoxShield.Items.Add( shield[i].getName() );
			
			// A double step leaves an empty row between the shield box and the armour part boxes.
			y += ystep*2;
			
			for( int i=0; i<(int)Equip.enumPart.len; ++i ) {
				this.Controls.Add( label = new Label() );
				label.Text = Equip.parts[i].name;
				label.Width = 24;
				label.TextAlign = ContentAlignment.MiddleCenter;
				label.Location = new Point( x, y );
				
				this.Controls.Add( comboBoxEquip[i] = new ComboBox() );
				ComboBox box = comboBoxEquip[i];
				box.Location = new Point( x+24, y );
				
				box.Items.Add( "" );
				// equip.Length counts every cell of the 2D array, so dividing by the part count
				// gives the 7 rows; each part's box therefore gets 7 items after the blank one.
				for( int j=0; j<equip.Length/(int)Equip.enumPart.len; ++j )
					box.Items.Add( equip[j,i].getName() );
				y += ystep;
			}
			y += ystep;
			
			this.Controls.Add( label = new Label() );
			label.Width = 32;
			label.Location = new Point( x, y );
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Text = "服色";
			this.Controls.Add( buttonClothColor = new Button() );
			buttonClothColor.Location = new Point( x+32, y );
			
			y += buttonClothColor.Height+x;
		}
		
		//EventHandlerを登録し、データが変更された時の処理を実装
		comboBoxWeapon.SelectedIndexChanged += new System.EventHandler( comboBoxWeapon_SelectedIndexChanged );
		comboBoxShield.SelectedIndexChanged += new System.EventHandler( comboBoxShield_SelectedIndexChanged );
		// Handlers are bound by position to boxes 0 through 5. Each handler indexes the table and
		// the character by its own enumPart value, so box i must correspond to part i.
		comboBoxEquip[0].SelectedIndexChanged += new System.EventHandler( comboBoxEquipHead_SelectedIndexChanged );
		comboBoxEquip[1].SelectedIndexChanged += new System.EventHandler( comboBoxEquipBody_SelectedIndexChanged );
		comboBoxEquip[2].SelectedIndexChanged += new System.EventHandler( comboBoxEquipArms_SelectedIndexChanged );
		comboBoxEquip[3].SelectedIndexChanged += new System.EventHandler( comboBoxEquipHands_SelectedIndexChanged );
		comboBoxEquip[4].SelectedIndexChanged += new System.EventHandler( comboBoxEquipLegs_SelectedIndexChanged );
		comboBoxEquip[5].SelectedIndexChanged += new System.EventHandler( comboBoxEquipFeet_SelectedIndexChanged );
		
		buttonClothColor.Click += new System.EventHandler( buttonClothColor_Click );
	}
	
	// Set while update() shows the character's gear, so the handlers don't replace it.
	private bool updating = false;
	/// <summary>
	/// Pushes the character's current gear into the controls.
	/// </summary>
	public void update()
	{
		Character chara = Character.data[PanelEntry.id];
		updating = true;
		
		//装備リスト更新
		{
			// A weapon is matched by material and model only, so the random quality set on
			// selection does not stop it from finding its catalog row. If nothing matches, the box
			// keeps its previous selection.
			if( chara.weapon == null ) comboBoxWeapon.SelectedIndex = 0;
			else for( int i=0; i<weapon.Length; ++i ) {
				Weapon w = weapon[i];
				if( chara.weapon.material == w.material && chara.weapon.model == w.model ) {
					comboBoxWeapon.SelectedIndex = 1+i;
					break;
				}
			}
			if( chara.shield == null ) comboBoxShield.SelectedIndex = 0;
			else for( int i=0; i<shield.Length; ++i ) {
				Shield s = shield[i];
				if( chara.shield.material == s.material && chara.shield.model == s.model ) {
					comboBoxShield.SelectedIndex = 1+i;
					break;
				}
			}
			// For each part, row j of that part's column maps to combo item 1+j, the same offset
			// used for the weapon and shield boxes.
			for( int i=0; i<(int)Equip.enumPart.len; ++i ) {
				ComboBox box = comboBoxEquip[i];
				if( chara.equips[i] == null ) box.SelectedIndex = 0;
				else {
					for( int j=0; j<equip.Length/(int)Equip.enumPart.len; ++j ) {
						Equip e = equip[j,i];
						if( chara.equips[i].material == e.material && chara.equips[i].model == e.model ) {
							comboBoxEquip[i].SelectedIndex = 1+j;
							break;
						}
					}
				}
			}
			
			// Shows the character's clothColor as the button background, skipped while no button
			// has been created yet.
			if( buttonClothColor != null ) buttonClothColor.BackColor = chara.clothColor;
		}
		updating = false;
	}
	
	//--- 以下、ボタンやエディットボックスなどが操作された時に起動
	private void comboBoxWeapon_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		// A SelectedIndex of -1 (no selection) or 0 (the blank item) gives j < 0 and unequips.
		// Otherwise, for example, index 3 gives j = 2, the iron knife.
		int j = comboBox.SelectedIndex-1;
		if( j < 0 ) chara.weapon = null;
		else {
			// The character gets a newly constructed Weapon built from the catalog entry, not the
			// shared catalog instance. Its quality is then replaced by Goods.getRandArmQuality for
			// the character's tribe.
			chara.weapon = new Weapon( weapon[j] );
			chara.weapon.quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxShield_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		if( j < 0 ) chara.shield = null;
		else {
			// Same pattern as the weapon: a new Shield built from the catalog row, with its
			// quality replaced per tribe.
			chara.shield = new Shield( shield[j] );
			chara.shield.quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipHead_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// The part fixes the column and j picks the set: index 4 in this box gives j = 3, so
		// equip[3, part], the mithril chain row.
		int part = (int)Equip.enumPart.head;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipBody_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// Same steps as the head handler, using the body column and slot.
		int part = (int)Equip.enumPart.body;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipArms_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// Same steps, using the arms column and slot.
		int part = (int)Equip.enumPart.arms;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipHands_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// Same steps, using the hands column and slot.
		int part = (int)Equip.enumPart.hands;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipLegs_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// Same steps, using the legs column and slot.
		int part = (int)Equip.enumPart.legs;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	private void comboBoxEquipFeet_SelectedIndexChanged( object sender, System.EventArgs e )
	{
		if( updating ) return;
		ComboBox comboBox = (ComboBox)sender;
		
		Character chara = Character.data[PanelEntry.id];
		int j = comboBox.SelectedIndex-1;
		// Same steps, using the feet column and slot.
		int part = (int)Equip.enumPart.feet;
		if( j < 0 ) chara.equips[part] = null;
		else {
			chara.equips[part] = new Equip( equip[j,part] );
			chara.equips[part].quality = Goods.getRandArmQuality( chara.tribe );
		}
		
		PanelEntry.update();
	}
	
	//--- 服色変更
	private void buttonClothColor_Click( object sender, System.EventArgs e )
	{
		// Before the dialog opens, writes one console line per part slot; a null slot writes only
		// the newline.
		Character chara = Character.data[PanelEntry.id];
		for( int i=0; i<(int)Equip.enumPart.len; ++i ) {
			System.Console.Write(chara.equips[i]);
			if( chara.equips[i] != null ) System.Console.Write("\t"+chara.equips[i].getName());
			System.Console.Write("\n");
		}
		// The using block disposes the dialog. Only OK stores the colour, in both the character
		// and the button, while PanelEntry.update() runs either way. No updating guard is needed,
		// because update only sets BackColor and never raises Click.
		using( ColorDialog dialog = new ColorDialog() ) {
			if( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
				buttonClothColor.BackColor = chara.clothColor = dialog.Color;
			}
		}
		PanelEntry.update();
	}
}
