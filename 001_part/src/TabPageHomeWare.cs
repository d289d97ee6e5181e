/*
 * Warehouse tab page: the warehouse goods list is docked left and the player's carried goods
 * right, with a one-button toolbar and a status bar. Double-clicking either list moves its
 * selected item to the other after checks for emptiness, selection and capacity, then
 * FormBase.update refreshes the shared views. update() hides every control while the warehouse
 * grade is negative. Otherwise it refreshes both lists, names the tab after the current grade's
 * house, sets the upgrade button state and shows used and total capacity in the warehouse column
 * header.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class TabPageHomeWare : TabPage {

  //####################################################################################################
  //●enum

  //────────────────────────────────────────

  private enum enumButton {
    upgrade,
    len,
  }

  //────────────────────────────────────────

  private enum enumColumn {
    name,
    price,
    weight,
    quality,
    len,
  }

  //####################################################################################################
  //●フィールド

  //────────────────────────────────────────
  //○

  private ListViewGoods[] listView;

  //────────────────────────────────────────
  //○他フォームコントロール

  private ToolBar toolBar;
  private StatusBar statusBar;

  //────────────────────────────────────────
  //○カラム逆順ボタン押下フラグ

  private bool[] reverseWare = new bool[(int)enumColumn.len];
  private bool[] reverseOwn = new bool[(int)enumColumn.len];

  //####################################################################################################
  //★コンストラクタ

  public TabPageHomeWare() {

    //タブページを作成
    Text = "倉庫";

    //リストビューを作成
    listView = new ListViewGoods[] {new ListViewGoods(Home.goodsWarehouse, "倉庫"), new ListViewGoods(Character.data[Game.player].goods, "所持品")};
    // The code below reaches these two lists through ListViewGoods.enumList.home and own, so those
    // values must index the warehouse list and the carried list here.
    int i;

    //リストビューを描画
    for(i = 0;i < listView.Length;i++) {
      Controls.Add(listView[i]);
    }

    //リストビューをドッキング
    listView[(int)ListViewGoods.enumList.home].Dock = DockStyle.Left;
    listView[(int)ListViewGoods.enumList.own].Dock = DockStyle.Right;

    //リストビューにスクリプトを登録
    listView[(int)ListViewGoods.enumList.home].DoubleClick += new EventHandler(leftToRight);
    // Double-click direction follows the docking: the left warehouse list sends items to the
    // player, and the right list sends them into the warehouse.
    listView[(int)ListViewGoods.enumList.own].DoubleClick += new EventHandler(rightToLeft);

    //ツールバーを描画
    Controls.Add(toolBar = new ToolBar());

    //ツールバーを作成
    toolBar.Buttons.AddRange(new ToolBarButton[] {new ToolBarButton("改築")});
    // toolBar_ButtonClick turns a button's position back into enumButton, so the button order must
    // follow that enum.
    toolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar_ButtonClick);

    //ステータスバーを作成
    Controls.Add(statusBar = new StatusBar());
    statusBar.SizingGrip = false;
    statusBar.Text = "出し入れする道具をダブルクリックして出し入れして下さい。";
  }

  //####################################################################################################
  //★更新

  public void update() {

    //────────────────────────────────────────
    //○情報取得

    int homeID;

    //────────

    if(0 <= Home.grade[(int)Home.enumHouse.ware]) {

      //表示
      foreach(Control ctrl in Controls) {
        ctrl.Visible = true;
      }

    } else {

      //非表示
      foreach(Control ctrl in Controls) {
        // A negative grade means there is no warehouse yet, so every child control is hidden and
        // the rest of update() is skipped.
        ctrl.Visible = false;
      }
      return;
    }

    //────────────────────────────────────────
    //○更新

    //────────

    if((homeID = Home.grade[(int)Home.enumHouse.ware]) < 0) {
      return;
    }

    //────────

    //アイテムパネルを更新
    int i;
    // Both lists redraw, and then homeID, the current grade, indexes the warehouse house table for
    // the tab name, the upgrade limit and the capacity.
    for(i = 0;i < listView.Length;i++) {
      listView[i].update();
    }

    //ページ名を変更
    Text = Home.houses[(int)Home.enumHouse.ware][homeID].name;

    //----------

    //情報を取得
    ToolBarButton button = toolBar.Buttons[(int)enumButton.upgrade];

    //----------

    if((Home.houses[(int)Home.enumHouse.ware].Length - 1) <= homeID) {

      //最高グレードまで改築されている場合
      button.Enabled = false;
      // Button stays disabled while the grade is at or above the warehouse's last grade.
      button.ToolTipText = "これ以上の改築は出来ません";

    } else if(0 < Home.days[(int)Home.enumHouse.ware]) {

      //改築中の場合
      button.Enabled = false;
      // A positive day count means an upgrade is in progress, and the tooltip shows the days left.
      button.ToolTipText = "改築完了まであと " + Home.days[(int)Home.enumHouse.ware] + "日";
    } else {

      //改築可能な場合
      button.Enabled = true;
      // Enabled only below the top grade with no days remaining; with 4 house grades, that means
      // grades 0 to 2 once their day count is zero.
      button.ToolTipText = "改築して、より多くの道具を格納出来るようにします。";
    }

    //----------

    //倉庫カラムを更新
    ColumnHeader header = listView[(int)ListViewGoods.enumList.home].Columns[(int)ListViewGoods.enumList.home];
    // Shows used slots over the current house's quality; 5 goods in a house of quality 20 gives 倉庫
    // (5/20), and rightToLeft uses the same quality as its limit.
    header.Text = "倉庫 (" + Home.goodsWarehouse.count + "/" + Home.houses[(int)Home.enumHouse.ware][homeID].quality + ")";
  }

  //####################################################################################################
  //★スクリプト

  //────────────────────────────────────────
  //○

  private void leftToRight(object sender, EventArgs e) {

    //倉庫が空だったら
    if(listView[(int)ListViewGoods.enumList.home].goods.count <= 0) {
      // The checks run in order: empty warehouse, nothing selected, then carried goods full (count
      // reaching the collection's len); each one warns and stops.
      MessageBox.Show("倉庫内には何もありません！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //選択項目がなかったら
    if(listView[(int)ListViewGoods.enumList.home].SelectedIndices.Count <= 0) {
      MessageBox.Show("出庫する道具を選択して下さい！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //枠が一杯だったら
    if(listView[(int)ListViewGoods.enumList.own].goods.len <= Character.data[Game.player].goods.count) {
      MessageBox.Show("所持品が一杯です！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //選択アイテムの情報を取得
    int index = listView[(int)ListViewGoods.enumList.home].SelectedIndices[0];
    // The name is read before the move because the source slot is set to null afterwards.
    String name = Home.goodsWarehouse[index].getName();

    //出庫処理
    listView[(int)ListViewGoods.enumList.own].goods[listView[(int)ListViewGoods.enumList.own].goods.getEmptyID()] = listView[(int)ListViewGoods.enumList.home].goods[index];
    // The item reference goes into the slot getEmptyID gives on the carried list, and then the
    // warehouse slot is cleared.
    listView[(int)ListViewGoods.enumList.home].goods[index] = null;

    //更新
    FormBase.update();

    //ステータスバー表示
    statusBar.Text = name + " を倉庫から出しました。";
  }

  //────────────────────────────────────────
  //○

  private void rightToLeft(object sender, EventArgs e) {

    //所持品がなかったら
    if(Character.data[Game.player].goods.count <= 0) {
      MessageBox.Show("所持品がありません！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //選択項目がなかったら
    if(listView[(int)ListViewGoods.enumList.own].SelectedIndices.Count <= 0) {
      MessageBox.Show("入庫する道具を選択して下さい！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //倉庫の容量を超えていたら
    if(Home.houses[(int)Home.enumHouse.ware][Home.grade[(int)Home.enumHouse.ware]].quality <= listView[(int)ListViewGoods.enumList.home].goods.count) {
      // Capacity is the quality of the house at the current grade, so with quality 20 a count of
      // 20 already blocks storing.
      MessageBox.Show("倉庫が一杯です！", "入庫", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }

    //選択アイテムの情報を取得
    int index = listView[(int)ListViewGoods.enumList.own].SelectedIndices[0];
    String name = Character.data[Game.player].goods[index].getName();

    //入庫処理
    listView[(int)ListViewGoods.enumList.home].goods[listView[(int)ListViewGoods.enumList.home].goods.getEmptyID()] = listView[(int)ListViewGoods.enumList.own].goods[index];
    listView[(int)ListViewGoods.enumList.own].goods[index] = null;

    //更新
    FormBase.update();

    //ステータスバー表示
    statusBar.Text = name + " を倉庫にしまいました。";
  }

  //────────────────────────────────────────
  //○

  private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {

    //----------

    //情報を取得
    enumButton index = (enumButton)toolBar.Buttons.IndexOf(e.Button);

    //----------

    switch(index) {

      //────────

      case enumButton.upgrade:
        // Home.upgrade handles the upgrade itself, and FormBase.update then runs after any button
        // click.
        Home.upgrade(Home.enumHouse.ware);
        break;
    }
    FormBase.update();
  }

  //####################################################################################################
  //★共通処理

  //────────────────────────────────────────
  //○並び替え

  private Goods.enumColumn getSort(int column) {
    // Maps a page column to a goods sort key; the name column sorts by goods type, and an unknown
    // column gives none.
    switch((enumColumn)column) {
      case enumColumn.name:
        return(Goods.enumColumn.type);
      case enumColumn.price:
        return(Goods.enumColumn.price);
      case enumColumn.weight:
        return(Goods.enumColumn.weight);
      case enumColumn.quality:
        return(Goods.enumColumn.quality);
      default:
        return(Goods.enumColumn.none);
    }
  }
}
