/*
 * Lets the user move goods between two collections shown side by side, the first docked left and
 * the second right. Double-clicking an item in either list moves it into the first empty slot of
 * the other collection, and both list views are then refreshed from the collection objects, which
 * are changed in place. A single toolbar button closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

//===============================================
//
//		持ち込み画面
//
//===============================================
/// <summary>
/// 持ち込み画面
/// </summary>
public class FormTrade : Form{
	private Goods.Collection[] goods;
	/// <summary>
	/// リストビュー
	/// </summary>
	private enum enumList{
		parent,
		child,
	}
	/// <summary>
	/// カラム
	/// </summary>
	private enum enumColumn{
		name,
		weight,
		quality,
		len,
	}
	//	ツールバー
	private enum enumButton{
		end,
		len,
	}
	private ListViewGoods[] listView = new ListViewGoods[2];
	private ToolBar toolBar;
	private StatusBar statusBar;
	public FormTrade(Goods.Collection _parentGoods
					,Goods.Collection _childGoods,string _parentTitle,string _childTitle,string _title){
		// Index 0 holds the left (parent) collection and index 1 the right (child) one, matching
		// the enumList values that index both this array and listView.
		goods = new Goods.Collection[]{_parentGoods,_childGoods};
		//フォーム
		Text = _title;
		Size = new Size(640,480);
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		MinimizeBox = MaximizeBox = false;
		// リストビュー
		Controls.Add(listView[(int)enumList.parent] = new ListViewGoods(goods[(int)enumList.parent],_parentTitle));
		listView[(int)enumList.parent].Dock = DockStyle.Left;
		listView[(int)enumList.parent].DoubleClick += new EventHandler(leftToRight);
		listView[(int)enumList.parent].ContextMenu = new ContextMenu();
		Controls.Add(listView[(int)enumList.child] = new ListViewGoods(goods[(int)enumList.child],_childTitle));
		listView[(int)enumList.child].Dock = DockStyle.Right;
		listView[(int)enumList.child].DoubleClick += new EventHandler(rightToLeft);
		listView[(int)enumList.child].ContextMenu = new ContextMenu();

		// ツールバー
		Controls.Add(toolBar = new ToolBar());
		toolBar.Buttons.AddRange(new ToolBarButton[]{
									new ToolBarButton("終了")
									});
		toolBar.Buttons[(int)enumButton.end].ToolTipText = "終了";
		toolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar_ButtonClick);

		// ステータスバー
		Controls.Add(statusBar = new StatusBar());
		statusBar.SizingGrip = false;
		statusBar.Text = "移動する道具をダブルクリックして下さい。";

		update();
	}

	//=========================================
	//		更新処理
	//=========================================
	/// <summary>
	/// 更新処理
	/// </summary>
	private void update(){
		// Each list view redraws from its own collection, so this runs after any change to either
		// side.
		for(int i=0;i<listView.Length;i++){
			listView[i].update();
		}
	}

	//=========================================
	//		道具移動
	//=========================================
	/// <summary>
	/// 道具移動
	/// </summary>
	private void trans(int _src){
		// The destination is always the side opposite the source: parent goes to child and child
		// goes to parent.
		int dst = (int)enumList.child;
		if(_src == (int)enumList.child){dst = (int)enumList.parent;}

		int emptyID = goods[dst].getEmptyID();
		// A negative id means the destination has no free slot, so the warning is shown and
		// nothing moves.
		if(emptyID < 0){
			MessageBox.Show("これ以上移動出来ません！","取得",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return;
		}
		// The first selected row's index is used directly as the slot index in the source
		// collection; the same object is placed in the destination slot and the source slot is
		// cleared, so the item ends up in only one of the two collections.
		int srcID = listView[_src].SelectedIndices[0];
		goods[dst][emptyID] = goods[_src][srcID];
		goods[_src][srcID] = null;
		update();
	}

	//=========================================
	//		左から右に渡す
	//=========================================
	/// <summary>
	/// 左から右に渡す
	/// </summary>
	private void leftToRight(object sender,EventArgs e){
		trans((int)enumList.parent);
	}

	//=========================================
	//		右から左に渡す
	//=========================================
	/// <summary>
	/// 右から左に渡す
	/// </summary>
	private void rightToLeft(object sender,EventArgs e){
		trans((int)enumList.child);
	}

	//=========================================
	//		ToolBar.ButtonClickイベントハンドラ
	//=========================================
	private void toolBar_ButtonClick(object sender,ToolBarButtonClickEventArgs e){
		// The clicked button's position in the toolbar is mapped onto enumButton, so button order
		// must match that enum; only the first, end, closes the form.
		switch((enumButton)toolBar.Buttons.IndexOf(e.Button)){
		case enumButton.end:
			Close();
			break;
		}
	}
}
