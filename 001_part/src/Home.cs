/// <summary>
/// Static state for the player's home holdings: four building lines (house, shop, workshop,
/// warehouse), each with four grades. The instance constructor resets this state. upgrade pays for
/// and starts construction, and advanceDay counts construction days down and raises the grade when
/// they run out. doCommand sells and restocks the shop at most once between advanceDay calls,
/// guarded by the shared command flag. getCharm combines the house quality with the family's charm.
/// </summary>
public class Home {
	/// <summary>
	/// Builds the grade tables and the two 256-slot collections once per process. For shops,
	/// doCommand reads quality as the stock cap.
	/// </summary>
	static Home(){
		houses = new House[][]{
			new House[]{ // メイン・家
				new House("小屋",	1000000,	1000,	30,		25),
				new House("民家",	10000000,	10000,	60,		50),
				new House("豪邸",	100000000,	100000,	180,	75),
				new House("宮殿",	1000000000,	1000000,365,	100),
			},
			new House[]{ // 商店
				new House("小商店",	1000000,	100000,	30,		16),
				new House("中商店",	2000000,	500000,	60,		32),
				new House("大商店",	5000000,	1000000,90,		128),
				new House("巨大商店",10000000,	2000000,120,	256),
			},
			new House[]{ // 工房
				new House("練習工房",1000000,	10000,	30,		25),
				new House("趣味工房",2000000,	20000,	60,		50),
				new House("職人工房",5000000,	50000,	90,		75),
				new House("達人工房",10000000,	100000,	120,	100),
			},
			new House[]{ // 倉庫
				new House("小倉庫",	1000000,	10000,	30,		16),
				new House("中倉庫",	2000000,	50000,	60,		32),
				new House("大倉庫",	5000000,	100000,	90,		128),
				new House("巨大倉庫",10000000,	200000,	120,	256),
			},
		};
		// -1 means no city has been recorded yet; upgrade sets it.
		cityID = -1;
		goodsShop		= new Goods.Collection( 256 );
		goodsWarehouse	= new Goods.Collection( 256 );
	}
	public class House {
		public string	name;
		public int		price, upkeep, daysMax;
		public float	quality;
		public House( string _name, int _price, int _upkeep, int _daysMax, float _quality ){
			name	= _name;
			price	= _price;
			upkeep	= _upkeep;
			daysMax	= _daysMax;
			quality	= _quality;
		}
	};
	public enum enumHouse {
		main	= 0,
		shop	= 1,
		atelier	= 2,
		ware	= 3,
		len		= 4,
	};
	public static House[][]	houses;
	public static int	cityID;
	public static Goods.Collection	goodsShop, goodsWarehouse;
	public static int	money, sellPrice, buyPrice;
	/// <summary>
	/// grade -1 means not built; days counts construction days left, with 0 meaning nothing is
	/// being built.
	/// </summary>
	public static int[]	grade, days;
	public static bool	command;
	/// <summary>
	/// Resets every static field for a new game. sellPrice and buyPrice are percentages of an
	/// item's price.
	/// </summary>
	public Home(){
		cityID = -1;
		goodsShop.clear();
		goodsWarehouse.clear();
		money		= 0;
		sellPrice	= 100;
		buyPrice	= 50;
		grade		= new int[(int)enumHouse.len];
		for( int i=0; i<grade.Length; ++i ){
			grade[i] = -1;
		}
		days		= new int[(int)enumHouse.len];
	}
	public static void doCommand(){
		if( command ){
			return;
		}
		// 販売
		float sellRatio	= 1f - 0.9f * (sellPrice / 100f);
		for( int pos=0; pos<goodsShop.len; ++pos ){
			if( goodsShop[pos] == null ){
				continue;
			}
			float ran	= (float)App.rand.NextDouble();
			if( ran < sellRatio ){
				// The sale earns sellPrice% of the item's price, so an item priced 2000 earns 2000
				// at sellPrice 100.
				money += (int)((float)goodsShop[pos].getPrice() * (float)sellPrice / 100f);
				goodsShop[pos] = null;
			}
		}
		
		// 仕入れ
		if( 0 <= grade[1] ){
			int	num		= (int)houses[1][grade[1]].quality;
			// num is 16 to 256 by grade. Next excludes num/2, so at grade 0 count is 1 to 7.
			int	count	= App.rand.Next(1,num/2);
			float	buyRatio = (float)buyPrice / 100f;
			for( int i=0; i<count; ++i ){
				if( num <= goodsShop.count ){
					break;
				}
				// Each attempt buys with probability 1 - buyPrice/100, so buyPrice 100 never buys.
				if( buyRatio < (float)App.rand.NextDouble() ){
					Goods	add	= Goods.createArmRand( City.data[cityID].tribe );
					// Squaring a value in [0, 10) gives a quality in [0, 100) that is skewed
					// toward low values.
					add.setQuality( (float)System.Math.Pow(App.rand.NextDouble()*10,2) );
					int		price = (int)((float)add.getPrice() * (float)buyPrice / 100f );
					// Purchases come out of the home's money, not the player's.
					if( price <= money ){
						goodsShop[ goodsShop.getEmptyID() ] = add;
						money -= price;
					}
				}
			}
		}
		command = true;
	}
	/// <summary>
	/// A building whose counter reaches 0 this day gains one grade and is announced. Clearing
	/// command then allows one more doCommand.
	/// </summary>
	public static void advanceDay(){
		for( int i=0; i<(int)enumHouse.len; ++i ){
			if( days[i] == 0 ){
				continue;
			}
			--days[i];
			if( days[i] <= 0 ){
				++grade[i];
				string	name = houses[i][grade[i]].name;
				string	msg  = "自宅の " + name + " が完成";
				TextBoxLog.writeLine( msg + "した。" );
				System.Windows.Forms.MessageBox.Show( msg + "しました。", name + "完成",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
			}
		}
		command = false;
	}
	public static void upgrade( enumHouse _house ){
		int		h			= (int)_house;
		int		grade		= Home.grade[ h ];
		// The building is refused once it has reached its last grade.
		if( houses[h].Length-1 <= grade ){
			// これ以上拡張不可能
			System.Windows.Forms.MessageBox.Show( "これ以上拡張出来ません！", "改築",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
			return;
		}
		House	house		= houses[ h ][ grade + 1 ];
		// Only one construction per building line can run at a time.
		if( 0 < days[h] ){
			System.Windows.Forms.MessageBox.Show( house.name + "の完成まであと " + days[h] + "日かかります。", "建設中",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
			return;
		}
		string	title		= house.name + "建設";
		string	message		= "";
		if( 0 <= grade ){
			message			= house.name + "に改築すると";
		} else {
			message			= house.name + "を建設すると\n";
		}
		if(0 < house.price ){
			message			= message + "建設費が " + Util.lToString(house.price) + "G、\n";
		}
		int		upkeep		= house.upkeep;
		if( 0 < upkeep ){
			message			= message + "維持費が月当たり " + Util.lToString(upkeep) + "G、\n";
		}
		message				= message + "完成まで " + house.daysMax + "日 かかります。\n建設しますか？";
		if( System.Windows.Forms.MessageBox.Show( message, title,
			System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question )
			== System.Windows.Forms.DialogResult.Yes ){
			// The price is checked against the player's money, not the home's.
			if( Character.data[Game.player].money < house.price ){
				System.Windows.Forms.MessageBox.Show( "資金が足りません！", title,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
			} else {
				// The home city is reset to wherever the player stands at each construction;
				// doCommand and getCharm use it.
				cityID = City.getID( Character.data[Game.player].point );
				Character.data[Game.player].money -= house.price;
				// The grade itself rises only when advanceDay finishes the countdown.
				Home.days[ h ] = houses[ h ][ grade + 1 ].daysMax;
				string	titlePrev		= houses[ h ][ grade + 1 ].name + " の建設を開始";
				string	msgPrev			= Util.lToString(house.price) + "G を支払";
				TextBoxLog.writeLine( titlePrev + "した。" );
				TextBoxLog.writeLine( msgPrev + "った。" );
				System.Windows.Forms.MessageBox.Show( titlePrev + "しました。\n" + msgPrev + "いました。", title,
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
			}
		}
	}
	/// <summary>
	/// Returns 0 without a house. Otherwise the house quality is raised toward 100 by the average
	/// charm of living family members, excluding the player, who are in the home city. For example,
	/// quality 25 and an average of 40 give 25 + 75*0.4 = 55.
	/// </summary>
	public static float getCharm(){
		if( grade[0] < 0 ){
			return	0;
		}
		float	charm	= houses[0][ grade[0] ].quality;
		float	ability	=  0;
		int	num			=  0;
		for(int id=0; id<Character.data.len; ++id ){
			Character	chara	= Character.data[id];
			if( chara == null ){
				continue;
			}
			if( chara.id == Character.data[Game.player].id || chara.checkLive()==false ){
				continue;
			}
			if(Character.data[id].checkFamily()==false){
				continue;
			}
			if( chara.point != City.data[cityID].point ){
				continue;
			}
			ability	+= chara.skills[ Skill.enumType.charm ].ability;
			++num;
		}
		if( 0 < num ){
			ability   /= num;
			charm     += (100f - charm) * ability / 100f;
		}
		return	charm;
	}
}
