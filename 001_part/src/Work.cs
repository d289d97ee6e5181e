//　仕事変更システム
// 複雑化しやすいので簡単な物にしとくべし

/// <summary>仕事クラス</summary>
public class Work
{
	/// <summary>
	/// Scales the performance score into gold added above the base salary.
	/// </summary>
	static public int bonusRate = 20000;
	static public DataCollection data = new DataCollection();
	/// <summary>
	/// life, mental and fat are multipliers applied after each shift; fame and power are targets
	/// that the character's values rise toward; skills are weights in Skill.enumType order that
	/// also cap skill growth.
	/// </summary>
	public class Data
	{
		public string name;
		public int baseSalary;
		public float life;
		public float mental;
		public float fat;
		public float fame;
		public float power;
		public float[] skills;

		public Data( string _name, int _baseSalary, float _life, float _mental, float _fat, float _fame, float _power, float[] _skills )
		{
			name = _name;
			baseSalary = _baseSalary;
			life = _life;
			mental = _mental;
			fat = _fat;
			fame = _fame;
			power = _power;
			skills = _skills;
		}

	}

	public class DataCollection
	{
		/// <summary>
		/// Entries must stay in enumType order, since the enum indexer uses position.
		/// </summary>
		public Data[] data = new Data[] {
			 new Data(
		        "農業",
		        4000,
		        0.95f, 0.90f, 0.995f, 10.0f,
		        25.0f,
		        new float[]{ 
					25.0f , 0.0f, 0.0f, 0.0f, 0.0f, 0.0f,
			}),
			 new Data(
		        "建築",
		        3000,
		        0.90f, 0.90f, 0.990f, 25.0f,
		        50.0f,
		        new float[]{ 
						 0.0f , 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, }),
			new Data(
		        "販売",
		        2000,
		        0.95f, 0.90f, 0.999f, 50.0f,
		        10.0f,
		        new float[]{ 
						 0.0f , 50.0f, 0.0f, 0.0f, 0.0f, 0.0f, }),
			new Data(
		        "鍛冶",
		        1000,
		        0.90f, 0.90f, 0.995f, 25.0f,
		        25.0f,
		        new float[]{ 
						 0.0f , 0.0f, 0.0f, 0.0f, 0.0f, 75.0f, }),
			new Data(
		        "衛兵",
		        1000,
		        0.90f, 0.90f, 0.99f, 50.0f,
		        50.0f,
		        new float[]{ 
						  50.0f, 0.0f, 50.0f, 0.0f, 0.0f, 0.0f, })
		};
		public Data this[ int _index ] { get { return data[ _index ]; } }
		public Data this[ enumType _index ] { get { return this[ ( int )_index ]; } }
		public int len { get { return data.Length; } }

	}

	public enum enumType { farm, build, sale, smith, guard, len }

	static public int doWork( enumType _type, Character _character )
	{

		Work.Data work = data[ _type ];
		Character c = _character;
		float r = 0;
		float ability = 0;
		// The score mixes strength and skills weighted in percent.
		ability += c.getFullPower() * work.power / 100;
		for ( int i = 0 ; i < work.skills.Length ; i++ )
		{
			ability += c.skills[ i ].ability * work.skills[ i ] / 100;
		}
		r = ability / 100;
		// Example for farm: fullPower 40 and wisdom 41 give 10 + 10.25 = 20.25, r ≈ 0.2025, and
		// with condition rate 1 the salary is 4000 + 4050 = 8050.
		int salary = work.baseSalary + ( int )( r * c.getConditionRate() * bonusRate );
		// Integer division rounds down to whole hundreds: 8050 becomes 8000.
		salary = salary / 100 * 100;
		c.money += salary;

		// Only members of the player's party are logged.
		if ( c.leader == Character.data[ Game.player ].leader )
			TextBoxLog.writeLine( c.name + "は " + work.name + "の仕事で " + Util.lToString( salary ) + "G 獲得した。" );
		//名声増減
		if ( c.fame < work.fame )
		{
			// Fame rises by 1% of the gap, scaled by condition; it never falls here.
			float fame = ( work.fame - c.fame ) / 100f * c.getConditionRate();
			c.fame += fame;
			if ( c.leader == Character.data[ Game.player ].leader ) TextBoxLog.writeLine( c.name + "の 名声が " + Util.rateToAdjective( fame ) + "上がった。" );
		}

		//筋力増減
		if ( c.muscle < work.power )
		{
			float power = ( work.power - c.muscle ) / 100f * c.getConditionRate();
			c.muscle += power;
			if ( c.leader == Character.data[ Game.player ].leader ) TextBoxLog.writeLine( c.name + "の 筋力が " + Util.rateToAdjective( power ) + "上がった。" );
		}
		for ( int i = 0 ; i < 6 ; i++ )
		{
			Skill skill = c.skills[ i ];
			float potential = skill.potential;
			// The target is the lower of potential and the job's weight: potential 60 with weight
			// 25 caps growth at 25.
			if ( work.skills[ i ] < skill.potential )
			{
				potential = work.skills[ i ];
			}
			if ( skill.ability < potential )
			{
				float up = ( potential - skill.ability ) / 100f * c.getConditionRate();
				skill.ability += up;
				if ( c.leader == Character.data[ Game.player ].leader )
					TextBoxLog.writeLine( c.name + "の " + Skill.names[ i ] + "が " + Util.rateToAdjective( up ) + "上がった。" );
			}
		}

		// The multipliers are below 1, so each shift drains life, mental and fat.
		c.life *= work.life;
		c.mental *= work.mental;
		c.fat *= work.fat;
		c.command = true;
		return salary;
	}

	static public int doWork( Character _character )
	{
		Character c = _character;
		//キャラステータスで仕事決定
		enumType type = enumType.farm;
		//一番能力の高いスキルを選ぶ
		Skill.enumType sType = Skill.enumType.wisdom;

		for ( int i = 0 ; i < 6 ; i++ )
		{
			// Strict comparison keeps the earlier skill on a tie.
			if ( c.skills[ sType ].ability < c.skills[ i ].ability ) sType = ( Skill.enumType )i;
		}
		// Strength above the best skill picks build before the skill itself is considered.
		if ( c.skills[ sType ].ability < c.getFullPower() )
		{
			type = enumType.build;
		}
		//全体的に能力が低い時
		else if ( c.skills[ sType ].ability < 10 )
		{
			type = enumType.farm;
		}
		else
		{
			// archery and magery fall through and keep farm; guard is never chosen here.
			switch ( sType )
			{
				case Skill.enumType.fight:
					type = enumType.build;
					break;
				case Skill.enumType.wisdom:
				case Skill.enumType.charm:
					type = enumType.sale;
					break;
				case Skill.enumType.smith:
					type = enumType.smith;
					break;
			}
		}
		return doWork( type, _character );

	}
}
