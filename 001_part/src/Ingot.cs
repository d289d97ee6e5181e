using System.Windows.Forms;

/// <summary>
/// インゴット
/// 主に鍛冶で使用
/// </summary>
public class Ingot : Goods {
	/*
	 * param
	 */
						// 金属
	public enumMaterial	material;
						// 重量
	public float		weight;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="_material">金属</param>
	/// <param name="_weight">重量</param>
	public Ingot(Goods.enumMaterial _material, float _weight)
	{
		type = Goods.enumType.ingot;
		material = _material;
		// weight is the ingot's own amount, not a multiplier.
		weight = _weight;
	}

	/// <summary>
	/// 名前
	/// </summary>
	public string getName()
	{
		// アイテムの名称
		return Goods.materials[(int)material].name + "のインゴット";
	}

	/// <summary>
	/// 価値
	/// </summary>
	public long getPrice()
	{
		// 金属の値段
		return (int)(Goods.materials[(int)getMaterial()].price * getWeight());
	}
}
