/*
 * Defines six training courses, each with a price, multipliers for life, mental and fat, a muscle
 * target and per-skill targets. The courses are built once in the static constructor in Type
 * order. doTraning charges the price and raises muscle and each skill by a fraction of the gap to
 * its target, scaled by the condition rate. It then applies the multipliers. The one-argument
 * overload picks a course from the character's type and, for mages, the city's tribe.
 */
using System;

public class Traning
{
	public class Data{
		public string name;
		public int price;

		public float life;
		public float mental;

		public float fat;		
		public float muscle;

		public float[] skills;

		public Data( string _name, int _price, float _life, float _mental, float _fat, float _muscle, float[] _skills )
		{
			name = _name;

			price = _price;

			life = _life;
			mental = _mental;

			fat = _fat;
			muscle = _muscle;

			skills = _skills;
		}

	}

	public class DataCollection
	{
		public Data[] data;

		public DataCollection( Data[] _data )
		{
			data = _data;
		}

		public Data this[ int _index ]
		{
			get{
				return data[ _index ];
			}
		}

		public Data this[ Type _index ]
		{
			get{
				return data[ ( int )_index ];
			}
		}

		public int len{
			get{
				return data.Length;
			}
		}
	}

	public enum Type
	{
		muscle,
		study,
		fight,
		archery,
		magery,
		smith,

		len
	}

	public static DataCollection data;

	static Traning()
	{
		// Slots must follow Type order, because the Type indexer casts the enum straight to an
		// index. Each skills array is read at indexes 0 up to Skill.enumType.len.
		Data[] newData = new Data[ 6 ];

		// 筋トレ
		newData[ 0 ] = new Data( "筋力", 10000, 0.9f, 0.9f, 0.99f, 100.0f, new float[ 6 ] { 0, 0, 0, 0, 0, 0 } );

		// 学問
		newData[ 1 ] = new Data( "学問", 10000, 1.0f, 0.9f, 1.0f, 0, new float[ 6 ] { 100, 0, 0, 0, 0, 0 } );

		// 戦闘訓練
		newData[ 2 ] = new Data( "戦術", 15000, 0.9f, 0.9f, 0.99f, 25, new float[ 6 ] { 0, 0, 100, 0, 0, 0 } );

		// 射撃訓練
		newData[ 3 ] = new Data( "弓術", 50000, 0.95f, 0.9f, 0.995f, 10, new float[ 6 ] { 0, 0, 25, 100, 0, 0 } );

		// 魔法研究
		newData[ 4 ] = new Data( "魔法", 100000, 0.95f, 0.9f, 1.0f, 0, new float[ 6 ] { 50, 0, 0, 0, 100, 0 } );

		// 武器研究
		newData[ 5 ] = new Data( "鍛冶", 50000, 0.95f, 0.9f, 0.995f, 25, new float[ 6 ] { 0, 0, 0, 0, 0, 100 } );

		data = new DataCollection( newData );
	}

	// 訓練
	public static void doTraning( Character _character, Data _data )
	{
		Data td = _data;
		Character c = _character;
		string message = "";

		// 料金
		{
			c.money -= td.price;
		}
		if( c.leader == Game.player ){
			TextBoxLog.writeLine( c.name + "は " + td.name + " の訓練を受けた。" );
		}

		// 筋力
		{
			if( c.muscle < td.muscle )
			{
				// 増加値=(必要値-現在値)/100*調子
				float muscle = ( td.muscle - c.muscle ) / 100 * c.getConditionRate();
				if( muscle < 0 ){ muscle = 0; }
				if( 0 < muscle ){
					message = c.name + "の 筋力が " + Util.rateToAdjective( muscle ) + "上がった。";
				}else{
					message = "全く効果が無かった。";
				}
				c.muscle += muscle;
			}
		}

		// スキル
		{
			for( int i = 0; i < (int)Skill.enumType.len; i ++ )
			{
				if( td.skills[ i ] <= c.skills[ i ].ability ){
					continue;
				}

				float potential = c.skills[ i ].potential;
				// The skill's own potential caps the target. With a course target of 100 and a
				// potential of 80, gains aim at 80.
				if( td.skills[ i ] < c.skills[ i ].potential ){
					potential = td.skills[ i ];
				}

				// 能力=(上限値-現在値)/100*調子
				float ability = ( potential - c.skills[ i ].ability ) / 100 * c.getConditionRate();
				if( ability < 0 ){ ability = 0; }
				c.skills[ i ].ability += ability;
				if( 0 < ability ){
					// message is overwritten at each step, so only the last muscle or skill result
					// gets logged.
					message = c.name + "の " + Skill.names[ i ] + "が " + Util.rateToAdjective( ability ) + "上がった。";
				}else{
					message = "全く効果が無かった。";
				}
			}
		}

		if( c.leader == Game.player ){
			TextBoxLog.writeLine( message );
		}

		// 結果
		{
			// Multipliers below 1 shrink these values. For example, 0.9 turns life 50 into 45.
			c.life *= td.life;
			c.mental *= td.mental;
			c.fat *= td.fat;
		}

		c.command = true;
	}

	public static void doTraning( Character _character, Type _type )
	{
		doTraning( _character, data[ _type ] );
	}

	// 職業に応じた訓練
	public static void doTraning( Character _character )
	{
		Character c = _character;
		// Muscle training is the default for any character type not handled below.
		Type type = Type.muscle;

		switch( c.getType() )
		{
			case Character.enumType.fighter:
			{
				int n = App.rand.Next( 2 );
				if( n == 0 ){
					type = Type.muscle;
				}else{
					type = Type.fight;
				}
				break;
			}
			case Character.enumType.archer:
			{
				// Archers pick muscle training with a 1 in 4 chance and archery otherwise.
				// Fighters split evenly between muscle and fight.
				int n = App.rand.Next( 4 );
				if( n == 0 ){
					type = Type.muscle;
				}else{
					type = Type.archery;
				}
				break;
			}
			case Character.enumType.mage:
			{
				if( City.data[ City.getID( c.point ) ].tribe == Character.enumTribe.elf ){
					type = Type.magery;
				}else{
					type = Type.study;
				}
				break;
			}
		}

		doTraning( _character, type );
	}
}
