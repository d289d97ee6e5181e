/*
 * Models one character skill as a current ability plus a potential, with a fixed six-entry
 * collection that can be indexed by number or by enumType and can fill every skill with random
 * values.
 */
using System;

/// <summary>技術</summary>
public class Skill
{
	#region 型定義

	/// <summary>コレクションクラス</summary>
	public class Collection
	{
		private Skill[] data;

		public Collection()
		{

			// Six slots, in the same order as enumType and names.
			data = new Skill[ 6 ];
			for ( int i = 0 ; i < data.Length ; i++ ) data[ i ] = new Skill();

		}

		public Skill this[ int _index ] { get { return data[ _index ]; } set { data[_index] = value; } }
		public Skill this[ enumType _index ] { get { return data[ ( int )_index ]; } set { data[ ( int )_index ] = value; } }
		public int len { get { return data.Length; } }

		public void setRand()
		{
			for ( int i = 0 ; i < 6 ; i++ )
			{
				data[ i ].setRand();
			}
		}
	}

	public enum enumType { wisdom, charm, fight, archery, magery, smith, len };

	#endregion 型定義

	static public string[] names = new string[] {
		"知識", "魅力", "戦術","弓術", "魔法", "鍛冶"
	};

	/// <summary><strong>現在能力</strong></summary>
	public float ability = 0;
	/// <summary><strong>潜在能力</strong></summary>
	public float potential = 0;

	public void setRand()
	{
		// potential = 50 ± 50u² for uniform u, so it stays between 0 and 100 and clusters near 50;
		// u = 0.5 gives 62.5 or 37.5.
		potential = 50 + ( App.rand.Next( 2 ) == 0 ?
						( float )Math.Pow( App.rand.NextDouble() * Math.Sqrt( 50 ), 2 ) :
						-( float )Math.Pow( App.rand.NextDouble() * Math.Sqrt( 50 ), 2 )
		);
		// ability = potential·u², so it stays below potential: potential 64 with u 0.5 gives 16.
		ability = ( float )Math.Pow( App.rand.NextDouble() * Math.Sqrt( potential ), 2 );
	}
}
