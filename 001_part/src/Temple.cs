/// <summary>
/// Temple services are paid from a character's money, with prices indexed in enumPrice order (heal
/// 5000 up to trans 10000000). heal lowers wound by 1 down to 0, charges the heal price, logs only
/// for the player's party and sets the command flag. The parameterless transmigration opens the
/// selection dialog only when the player has a living child of age 0 or more. The overload asks for
/// confirmation and gathers weapon, shield, equips, goods and money for inheritance. It then
/// releases the old player's followers, clears that character, switches Game.player and offers the
/// goods in a trade dialog.
/// </summary>
public class Temple{

	// 料金
	public class PriceCollection
	{
		public int[] data;

		public PriceCollection( int[] _data )
		{
			data = _data;
		}

		public int this[ int _index ]
		{
			get{
				return data[ _index ];
			}
		}

		public int this[ enumPrice _index ]
		{
			get{
				return data[ ( int )_index ];
			}
		}
	}
	public static PriceCollection price = new PriceCollection( new int[]{ 5000, 100000, 1000000, 10000000 } );

	// 料金種別
	public enum enumPrice{
		heal,
		bury,
		marry,
		trans,
		len
	}

	// 治療
	public static void heal( int _id )
	{
		Character character = Character.data[ _id ];
		City city = City.data[ City.getID( character.point ) ];
		character.wound -= 1.0f;
		if( character.wound < 0.0f )
		{
			character.wound = 0.0f;
		}
		if( character.leader == Game.player )
		{
			string text = character.name + " は";
			if( city.tribe == Character.enumTribe.elf )
			{
				text += "エルフの不思議な治療を受けた。";
			}
			else
			{
				text += "寺院で治療を受けた。";
			}
			TextBoxLog.writeLine( text );
		}
		character.money -= Temple.price[ Temple.enumPrice.heal ];
		character.command = true;
	}

	// 転生
	public static bool transmigration()
	{
		int n = 0;
		for( int i = 0; i < Character.data.len; i ++ )
		{
			Character c = Character.data[ i ];
			if( c != null ){
				if( c.id != Character.data[ Game.player ].id )
				{
					if( c.father == Character.data[ Game.player ].id || c.mother == Character.data[ Game.player ].id )
					{
						if( 0 <= c.age && c.checkLive() ){
							n += 1;
						}
					}
				}
			}
		}

		if( 0 < n ){
			FormTransmigration formTransmigration = new FormTransmigration();
			if( formTransmigration.ShowDialog() == System.Windows.Forms.DialogResult.OK ){
				return true;
			}
		}
		return false;
	}

	// 転生
	public static bool transmigration( int _nextCharacter )
	{
		{
			string text = Character.data[ _nextCharacter ].name + " に転生します。\n" + Character.data[ Game.player ].name + " の命は失われます。";
			if( Character.data[ _nextCharacter ].leader == Game.player )
			{
				text += "\n装備、所持品、資金は相続されます。";
			}
			else
			{
				text += "\n仲間ではないので相続は出来ません。";
			}
			text += "\n転生しますか？";
	
			if( System.Windows.Forms.MessageBox.Show( text,"転生の儀式",System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes ){
				return false;
			}
		}

		Goods.Collection goods = new Goods.Collection( 256 );
		long addMoney = 0;

		// The dialog text tests leader against Game.player, while this check compares against the
		// player's own leader. The wording and the actual inheritance only agree when those two
		// values are equal.
		if( Character.data[ _nextCharacter ].leader == Character.data[ Game.player ].leader ){
			// 装備、所持品を相続
			{
				if( Character.data[ Game.player ].weapon != null ){
					goods[ goods.count ] = Character.data[ Game.player ].weapon;
				}
				if( Character.data[ Game.player ].shield != null ){
					goods[ goods.count ] = Character.data[ Game.player ].shield;
				}
				for( int i = 0; i < (int)Equip.enumPart.len; i ++ )
				{
					if( Character.data[ Game.player ].equips[ i ] != null )
					{
						goods[ goods.count ] = Character.data[ Game.player ].equips[ i ];
					}
				}
				for( int i = 0; i < Character.data[ Game.player ].goods.len; i ++ )
				{
					if( goods.len <= goods.count ){
						break;
					}
					if( Character.data[ Game.player ].goods[ i ] != null )
					{
						goods[ goods.count ] = Character.data[ Game.player ].goods[ i ];
					}
				}
				addMoney = Character.data[ Game.player ].money;
			}
		}

		// 現プレイヤのデータを消す
		{
			for( int i = 0; i < Character.data.len; i ++ )
			{
				Character c = Character.data[ i ];
				if( c != null ){
					if( c.leader == Character.data[ Game.player ].id ){
						c.leader = c.id;
					}
				}
			}
			Character.clear( Game.player );
		}

		Game.player = _nextCharacter;

		Character.data[ Game.player ].money += addMoney;

		if( 0 < addMoney ){
			System.Windows.Forms.MessageBox.Show( Util.lToString( addMoney ) + "G を相続しました。", "相続", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information );
		}

		if( 0 < goods.count ){
			FormTrade trade = new FormTrade( goods, Character.data[ Game.player ].goods, "遺産", "所持品", "遺産相続" );
			trade.ShowDialog();
		}

		Control3DCharacter.id = Game.player;

		TextBoxLog.writeLine( Character.data[ Game.player ].name + " に転生した。" );
		System.Windows.Forms.MessageBox.Show( Character.data[ Game.player ].name + " に転生しました。", "転生", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information );

		return true;
	}
}
