using System;
using System.Windows.Forms;

/// <summary>
/// 武器
/// </summary>
public class Weapon : Goods {
	/// <summary>
	/// Each entry holds the base data for one weapon type, and the models table is indexed by
	/// enumModel.
	/// </summary>
	public class Model {
		/*
		 * param
		 */
						// 名前
		public string	name;
						// 重量
		public float	weight;
						// 刃部分
		public float	edge;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_name">名前</param>
		/// <param name="_weight">重量</param>
		/// <param name="_edge">刃部分</param>
		public Model(string _name, float _weight, float _edge)
		{
			name = _name;
			weight = _weight;
			edge = _edge;
		}
	}

	/*
	 * enum
	 */

	public enum enumModel {
		none = -1,
		knife = 0,	// 短剣
		sword = 1,	// 剣
		axe = 2,	// 斧
		mace = 3,	// メイス
		balrog = 4,	// BALROG

		bow = 5,	// 弓
		wand = 6,	// 杖

		/// <summary>
		/// len matches the number of entries in models, and the two must stay the same when a type
		/// is added.
		/// </summary>
		len = 7,
	}

	/*
	 * param
	 */
						// 武器種類
	public enumModel	model;
						// 金属
	public enumMaterial	material;
						// 品質
	public float		quality;

	/*
	 * static param
	 */

						// 武器モデルの配列
	public static Model[] models = {
								 // 重量
								   // 刃部分
		new Model( "短剣", 1.0f, 100.0f ),
		new Model( "剣"	 , 2.5f, 100.0f ),
		new Model( "斧"	 , 5.0f,  50.0f ),
		new Model( "メイス", 10.0f, 25.0f),
		new Model( "大剣", 20.0f, 100.0f),
		new Model( "弓矢", 2.5f, 100.0f),
		new Model( "杖", 1.0f, 0.0f)
	};

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="_model">武器種類</param>
	/// <param name="_material">金属種類</param>
	/// <param name="_quality">品質</param>
	public Weapon(Weapon.enumModel _model, Goods.enumMaterial _material, float _quality)
	{
		type = Goods.enumType.weapon;
		model = _model;
		material = _material;
		quality = _quality;
	}

	/// <summary>
	/// コピーコンストラクタ
	/// </summary>
	/// <param name="_weapon">コピー元武器</param>
	public Weapon(Weapon _weapon)
	{
		type = Goods.enumType.weapon;
		model = _weapon.model;
		material = _weapon.material;
		quality = _weapon.quality;
	}

	/// <summary>
	/// 名称
	/// </summary>
	/// <returns>名称文字列</returns>
	public string getName()
	{
		// material and model index the static tables directly, so enumModel.none or len would be
		// out of range here.
		return Goods.materials[(int)material].name + "の" + Weapon.models[(int)model].name;
	}

	/// <summary>
	/// 重量
	/// </summary>
	/// <returns>重量</returns>
	public float getWeight()
	{
		// The weight is the material weight times the model weight, so the table value works as a
		// multiplier for each model.
		return Goods.materials[(int)material].weight * Weapon.models[(int)model].weight;
	}

	/// <summary>
	/// 価値
	/// </summary>
	/// <returns>価値</returns>
	public long getPrice()
	{
		float price;

		// 金属と重量から素材の価値を算出
		price = Goods.materials[(int)material].price * getWeight() * 2.0f;
		// 品質に応じて価値を算出
		price = (quality < 50.0f) ?
					(float)(price / 2.0f + price * quality / 100.0f)
					: (float)(price + price * (float)System.Math.Pow(quality - 50.0f, 2) / 100.0f);

		// 杖と弓は金属をそのまま使っていないので値段を上げる
		if (model == enumModel.wand) {
			price *= 100;
		}
		if (model == enumModel.bow) {
			price *= 10;
		}

		// The cast to int comes before the division, so the result is rounded down to whole
		// hundreds, e.g. 5678.9 becomes 5600. Prices under 100 become 0.
		return (int)price / 100 * 100;
	}

	/// <summary>
	/// 刃
	/// </summary>
	/// <returns>刃で攻撃するときの値</returns>
	public float getEdge()
	{
		// A model whose edge is 0, such as the wand, always yields 0 whatever its quality.
		return Weapon.models[(int)model].edge * quality / 100.0f;
	}
}
