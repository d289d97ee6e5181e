/*
 * Builds one dungeon record for each map square marked as a dungeon and keeps them in a static
 * collection sized from the map's dungeon-square count. addRandAll scans rows top to bottom and
 * each row left to right, so slot indexes follow that order. getID finds a slot again by searching
 * for its position. Each dungeon gets a random name and a random set of floors.
 */
using System.Drawing;

public class Dungeon{
	public const int len = 256;

	public class Collection
	{
		public Dungeon[] data;

		public Collection( int _len )
		{
			// The slot count comes from the number of dungeon squares on the map.
			data = new Dungeon[ Map.getSquareNum( Map.enumSquare.dungeon ) ];
		}

		public Dungeon this[ int index ]
		{
			get{
				return data[ index ];
			}
			set{
				data[ index ] = value;
			}
		}

		public int len{
			get{
				return data.Length;
			}
		}

		/// <summary>
		/// Counts only the non-null slots, so it can be lower than len.
		/// </summary>
		public int count
		{
			get{
				int newLen = 0;
				for( int i = 0; i < data.Length; i ++ )
				{
					if( data[ i ] != null ){
						newLen ++;
					}
				}
				return newLen;
			}
		}
	}

	// 床
	public class Floor{
		public Color color;

		public void createRand()
		{
			// Each channel falls in 64..127. For example, draws of 0, 32 and 63 give the color
			// (64, 96, 127).
			color = Color.FromArgb( 64 + App.rand.Next( 64 ), 64 + App.rand.Next( 64 ), 64 + App.rand.Next( 64 ) );
		}
	}

	public string name;
	public Point point;
	public int clear;
	public Floor[] floor;

	// 洞窟を作る
	public void setRand( Point _point )
	{
		name = NameData.getRandName() + "の洞窟";
		point = _point;
		// Next(8) yields 0..7, so a dungeon has 8 to 15 floors.
		floor = new Floor[ 8 + App.rand.Next( 8 ) ];

		for( int i = 0; i < floor.Length; i ++ )
		{
			floor[ i ] = new Floor();
			floor[ i ].createRand();
		}
	}

	public static Dungeon.Collection data = new Collection( 256 );

	// 洞窟を作って追加
	public static void addRandAll()
	{
		int num = 0;
		for( int y = 0; y < Map.size.Height; y ++ )
		{
			for( int x = 0; x < Map.size.Width; x ++ )
			{
				if( Map.map[ x, y ] == Map.enumSquare.dungeon )
				{
					data[ num ] = new Dungeon();
					data[ num ].setRand( new Point( x, y ) );
					num ++;
				}
			}
		}
	}

	// 洞窟を探す
	public static int getID( Point _point )
	{
		// Null slots are skipped. Returns the first slot whose position matches, or -1 if none
		// does.
		for( int i = 0; i < data.len; i ++ )
		{
			Dungeon d = data[ i ];
			if( d != null ){
				if( _point == d.point )
				{
					return i;
				}
			}
		}
		return -1;
	}
}
