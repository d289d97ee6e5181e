/*
 * Lists a Goods.Collection as a four-column details view (name, quality rank, weight, price) and
 * reorders the collection itself when a header is clicked. init sets up the view and columns,
 * hooks columnClick and fills the rows through update; columnClick bubble-sorts the shared
 * collection in place, flips that column's direction flag and calls update again.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// 品物一覧リストビュー
/// </summary>
public class ListViewGoods : ListView {
	/// <summary>
	/// Values follow the order in which init adds the columns, so a clicked column index casts
	/// straight to this enum.
	/// </summary>
	public enum enumColumn {
		none = -1,

		name = 0,		// 名前
		weight = 2,		// 重量
		quality = 1,	// 品質
		price = 3,		// 価値

		len = 4
	}

	// TabPageHomeWare のリストビュー
	public enum enumList { home, own }

	/*
	 * param
	 */
					// 表示された事のある品物
	public Goods.Collection	goods;
					// 売却モード ゴールドを半額表示する
	private bool	forSell;
					// 項目名
	private string	name;
					// 列情報の転置用
	private bool[]	reverse = new bool[(int)enumColumn.len];

	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="_goods">品物の一覧</param>
	/// <param name="_name">品物名</param>
	/// <param name="_priceName">価格名</param>
	/// <param name="_forSell">売却モード</param>
	public ListViewGoods(Goods.Collection _goods, string _name, string _priceName, bool _forSell)
	{
		init(_goods, _name, _priceName, _forSell);
	}

	public ListViewGoods(Goods.Collection _goods, string _name, string _priceName)
	{
		init(_goods, _name, _priceName, false);
	}

	public ListViewGoods(Goods.Collection _goods, string _name)
	{
		init(_goods, _name, "価値", false);
	}

	public ListViewGoods()
	{
		init(Character.data[Game.player].goods, "所持品", "価値", false);
	}

	public void init(Goods.Collection _goods, string _name, string _priceName, bool _forSell) {
		goods = _goods;
		name = _name;
		forSell = _forSell;

		View = View.Details;
		GridLines = true;
		MultiSelect = false;
		FullRowSelect = true;
		HideSelection = false;
		
		Width = 288;

		Columns.Add(name, 112, HorizontalAlignment.Left);
		Columns.Add("質", 24, HorizontalAlignment.Right);
		Columns.Add("重量", 64, HorizontalAlignment.Right);
		Columns.Add(_priceName, 80, HorizontalAlignment.Right);

		ColumnClick += new ColumnClickEventHandler(columnClick);

		update();
	}

	/// <summary>
	/// 情報一覧を更新
	/// </summary>
	public void update() {
		Goods goods;

		int x, i;
		// The header shows the collection's count over its len.
		Columns[0].Text = name + "(" + this.goods.count + "/" + this.goods.len + ")";

		Items.Clear();

		x = this.goods.count;
		for(i = 0; i < x; i++) {
			goods = this.goods[i];

			if (goods!=null) {
				float f = goods.getWeight();
				string[] s;
				// Weight is truncated to one decimal: 2.37 gives 2 and (int)23.7 % 10 = 3, so
				// "2.3kg". Sell mode halves the price with integer division, so 155 becomes 77.
				s = new string[] {
					goods.getName(),
					Util.percentToRank(goods.getQuality()),
					(int)f + "." + (int)(f * 10) % 10 + "kg",
					(forSell ? Util.lToString(goods.getPrice() / 2) : Util.lToString(goods.getPrice())) + "G",
				};
				Items.Add(new ListViewItem(s));
			}
		}
	}

	/*
	 * event
	 */

	/// <summary>
	/// 列をクリック
	/// </summary>
	/// <param name="sender">呼び出し元</param>
	/// <param name="e">引数</param>
	private void columnClick(Object sender, ColumnClickEventArgs e) {

		bool modified;

		if (goods.count < 2 || e.Column == -1) return;

		do {
			modified = false;
			for (int i = 0; i < goods.count - 1; i++) {
				// With reverse false, fs[0] is the earlier element, so a pair swaps when its
				// weight, quality or price is smaller (descending) or its type is larger
				// (ascending by type); a true flag swaps the roles and so the direction.
				Goods[] fs = {
								 goods[i + (reverse[e.Column] ? 1 : 0)],
								 goods[i + (reverse[e.Column] ? 0 : 1)],
							 };
				bool dirty = false;

				switch((enumColumn)e.Column) {
				case enumColumn.name:
					if (fs[0].type > fs[1].type) dirty = true;
					break;

				case enumColumn.weight:
					if (fs[0].getWeight() < fs[1].getWeight()) dirty = true;
					break;

				case enumColumn.quality:
					if (fs[0].getQuality() < fs[1].getQuality()) dirty = true;
					break;

				case enumColumn.price:
					if (fs[0].getPrice() < fs[1].getPrice()) dirty = true;
					break;
				}

				if (dirty) {
					Goods temp = goods[i];
					goods[i] = goods[i + 1];
					goods[i + 1] = temp;
					modified = true;
				}
			}
		
		} while(modified);
	
		// The flag is toggled only after sorting, so the next click on the same column sorts the
		// other way.
		reverse[e.Column] = !reverse[e.Column];
	
		update();
	}
}
