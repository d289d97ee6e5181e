/*
 * Main game window: sets its icon, size and close handler, and builds a menu bar whose File and
 * Help lists are rebuilt each time they open. Game screens live in static fields that stay null
 * until that part of the game exists. update() and the handlers test those fields to tell whether
 * a game is running or a battle is on. New, Open, Close, Save and Exit go through the shared Game
 * and File classes, and closing the window runs the same save prompt as New.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

public class FormBase : Form {

  //####################################################################################################
  //●enum

  //────────────────────────────────────────
  //○汎用

  public enum enumMenu {
    file,
    help,
    len,
  }

  //────────────────────────────────────────
  //○メニュー「ファイル」

  public enum menuFileType {

    newGame,
    openGame,
    closeGame,
    saveGame,
    exit,
    len,
  }

  //####################################################################################################
  //●フィールド

  //────────────────────────────────────────
  //○表示パネル

  public static Control3DCharacter control3DCharacter;
  public static Control3DMap control3DMap;
  public static Control3DDungeon control3DDungeon;
  public static Control3DBattle control3DBattle;
  public static PanelData listViewData;
  public static TextBoxLog textBoxLog;
  public static ListViewParty listViewParty;
  public static PanelEntry panelEntry;
  public static PanelCity panelCity;
  public static FormReport formReport;

  //####################################################################################################
  //★コンストラクタ

  public FormBase() {

    //────────────────────────────────────────
    //○ウインドウ

    //ウインドウアイコンを登録
    Icon = new Icon(App.icoDirectory + "Freedom Fantasy.ico");

    //ウインドウサイズを変更
    Size = new Size(892, 778);

    //ウインドウ閉じるスクリプトを登録
    this.Closing += new System.ComponentModel.CancelEventHandler(closing);

    //────────────────────────────────────────
    //○メニューバー

    //しか変数
    int i;

    //----------

    //メニューを作成
    Menu = new MainMenu(new MenuItem[] {
      new MenuItem("ファイル(&F)"),
      new MenuItem("ヘルプ(&H)"),
    });

    //----------

    //共通化
    for(i = 0;i < (int)enumMenu.len;i++) {
      // Each top item gets a placeholder child so it opens as a drop-down and raises Popup; file()
      // and help() clear that placeholder when they refill the list.
      Menu.MenuItems[i].MenuItems.Add("");
    }

    //----------

    //メニューを登録
    Menu.MenuItems[(int)enumMenu.file].Popup += new EventHandler(file);
    Menu.MenuItems[(int)enumMenu.help].Popup += new EventHandler(help);
  }

  //####################################################################################################
  //★更新

  public static void update() {
    // Until the log box exists the title is only the game name. After that it is prefixed with the
    // save file name, or with an untitled marker when none is set, and a notice is appended while
    // the product key is unregistered.
    String title = "";

    //未完成の場合はウィンドウタイトルを変更しない
    if(textBoxLog != null) {

      //タイトル文字列を作成
      if(File.name == "") {
        title = "無題";
      } else {
        title = File.name;
      }
      title += " - ";
    }
    title += "Freedom Fantasy";
    if(!App.registered) {
      title += " （プロダクトキー未登録）";
    }

    //ウインドウタイトルを変更
    Game.form.Text = title;

    //パーティ名を更新
    if(panelCity != null) {
      // Each panel is refreshed only if it currently exists, so update() can run before a game has
      // started.
      panelCity.update();
    }

    //各ビューを更新
    if(listViewData != null) {
      listViewData.update();
    }
    if(listViewParty != null) {
      listViewParty.update();
    }
  }

  //####################################################################################################
  //★スクリプト

  //────────────────────────────────────────
  //○

  private void file(object sender, EventArgs e) {

    //----------

    //ゲームが開始されていないかのフラグ
    bool notStart = false;

    //----------

    //ゲームが開始されていないかを調べる
    if(textBoxLog == null) {
      // The log box marks a running game; without it, Close, Save and Save As are disabled below.
      notStart = true;
    }

    //----------

    //メニューを取得
    Menu.MenuItemCollection collection = Menu.MenuItems[(int)enumMenu.file].MenuItems;

    //項目をクリアして、登録
    collection.Clear();
    // The list is cleared and rebuilt on every opening so enabled states match the current game;
    // each disable step targets the last added item, so it must directly follow that item's Add.
    collection.Add(new MenuItem("新規作成(&N)", new EventHandler(fileNew), Shortcut.CtrlN));
    collection.Add(new MenuItem("開く(&O)...", new EventHandler(open)));
    collection.Add(new MenuItem("閉じる(&C)", new EventHandler(close)));

    //ゲームが開始されていないかを調べる
    if(notStart) {

      //使用不可ステータスを変更
      collection[collection.Count - 1].Enabled = false;
    }

    collection.Add("-");
    collection.Add(new MenuItem("上書き保存(&S)", new EventHandler(save), Shortcut.CtrlS));

    //ゲームが開始されていないかを調べる
    if(notStart) {

      //使用不可ステータスを変更
      collection[collection.Count - 1].Enabled = false;
    }

    collection.Add(new MenuItem("名前を付けて保存(&A)...", new EventHandler(saveAs)));

    //ゲームが開始されていないかを調べる
    if(notStart) {

      //使用不可ステータスを変更
      collection[collection.Count - 1].Enabled = false;
    }

    collection.Add("-");
    collection.Add(new MenuItem("終了(&X)", new EventHandler(exit), Shortcut.AltF4));
  }

  //────────────────────────────────────────
  //○

  private void help(object sender, EventArgs e) {

    //メニューを取得
    Menu.MenuItemCollection collection = Menu.MenuItems[(int)enumMenu.help].MenuItems;

    //メニューを登録
    collection.Clear();
    // Rebuilt on every opening, which also replaces the placeholder child.
    collection.Add("バージョン情報(&A)", new EventHandler(HelpVersion));
    collection.Add("プロダクトキー登録(&R)", new EventHandler(HelpRegister));
  }

  //────────────────────────────────────────
  //○ファイル

  private void fileNew(object sender, EventArgs e) {

    //----------

    //戦闘中だったら
    if(FormBase.control3DBattle != null) {

      //警告表示
      if(MessageBox.Show("戦闘中は保存出来ません。\n終了しますか？", "終了", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes) {
        // During a battle no save is offered: only Yes continues, while No and Cancel both keep
        // the current game.
        return;
      }
    } else {

      //ゲームが開始されていたら
      if(panelCity != null || control3DMap != null || control3DDungeon != null) {

        //保存の確認
        switch(MessageBox.Show("保存しますか？", "終了", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning)) {

          //キャンセル
          case DialogResult.Cancel:
            // No falls through the switch and continues without saving; Yes continues only if the
            // save succeeds, so a failed or cancelled save stops the new game.
            return;

          //はい
          case DialogResult.Yes:
            if(!File.save()) {
              return;
            }
            break;
        }
      }
    }

    //----------

    //ゲームを閉じる
    Game.close();

    //ゲームを初期化
    Game.day = Game.month = Game.year = 1;

    //都市データを作成
    City.data = new City.Collection(City.len);
    // Each collection is allocated at its fixed length and then filled with random entries, and
    // all game data is generated before the entry panel below is created and updated.
    City.addRandAll();

    //引越先データを作成
    new Home();

    //ダンジョンデータを作成
    Dungeon.data = new Dungeon.Collection(Dungeon.len);
    Dungeon.addRandAll();

    //キャラクターデータを作成
    Character.data = new Character.Collection(Character.len);
    Character.addRandAll();
    // The player is the character at index 0 of the newly generated list.
    Game.player = 0;

    //ファイル名を消去
    File.fullName = File.name = "";

    //エントリーパネルを描画
    Game.form.Controls.Add(panelEntry = new PanelEntry());
    // The entry panel is added to the form first and then refreshed through its static update.
    PanelEntry.update();

    //3Dメインパネルを描画
    Game.form.Controls.Add(control3DCharacter = new Control3DCharacter());
  }

  //────────────────────────────────────────
  //○ファイル

  private void open(object sender, EventArgs e) {

    //無料期間終了ユーザーが使用していたら
    if(!App.registered) {

      //警告表示
      MessageBox.Show("送金登録が済んでいないので、この機能は制限されています！", "送金未登録制限", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      // Opening a saved game is refused while App.registered is false.
      return;
    }

    //----------

    //名前データを作成
    new NameData();

    //ダイアログを表示
    if(!File.open()) {
      // The current game is closed and Game.start runs only after File.open reports success;
      // otherwise the running game is left as it was.
      return;
    }

    //ゲームを閉じる
    Game.close();

    //ゲームを開始
    Game.start();

    //ウインドウを更新
    update();
  }

  //────────────────────────────────────────
  //○ファイル

  private void close(object sender, EventArgs e) {

    //終了の確認
    if(Game.gameEndQuestion() != DialogResult.Cancel) {
      //ゲームを閉じる
      Game.close();

      //ファイル名を消去
      File.fullName = File.name = "";
    }
  }

  //────────────────────────────────────────
  //○ファイル

  private void save(object sender, EventArgs e) {

    //ファイル名が未入力だったら
    if(File.fullName == "") {

      //保存処理
      saveAs(sender, e);

    } else {

      //保存
      if(File.save(File.fullName)) {

        //更新
        update();
      }
    }
  }

  //────────────────────────────────────────
  //○ファイル

  private void saveAs(object sender, EventArgs e) {

    //保存
    if(File.save()) {

      //更新
      update();
    }
  }

  //────────────────────────────────────────
  //○

  private void exit(object sender, EventArgs e) {

    //終了の確認
    if(Game.gameEndQuestion() != DialogResult.Cancel) {

      //ゲームを閉じる
      Game.close();

      //ウインドウを閉じる
      Close();
    }
  }

  //────────────────────────────────────────
  //○ヘルプ /A

  private void HelpVersion(object sender, EventArgs e) {

    //バージョン情報を表示
    MessageBox.Show("Freedom Fantasy\n\nVersion: " + 20101111 + "\n\nCopyright (C) Sybelor privevan", "Freedom Fantasy のバージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
  }

  //────────────────────────────────────────
  //○ヘルプ /R

  private void HelpRegister(object sender, EventArgs e) {

    //登録済みの場合
    if(App.registered) {
      // The registration form opens only while unregistered; otherwise this notice is shown and
      // the method stops.
      MessageBox.Show("プロダクトキー登録は完了しています。", "プロダクトキー登録", MessageBoxButtons.OK, MessageBoxIcon.Information);
      return;
    }

    //送金フォームを表示
    new FormRegister().ShowDialog();
  }

  //────────────────────────────────────────
  //○ウインドウ

  private void closing(object sender, System.ComponentModel.CancelEventArgs e) {

    //戦闘中だったら
    if(FormBase.control3DBattle != null) {

      //警告表示
      if(MessageBox.Show("戦闘中は保存出来ません。\n終了しますか？", "終了", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes) {
        // Same prompts as starting a new game, but a refusal sets e.Cancel so the window stays
        // open.
        e.Cancel = true;
      }
    } else {

      //ゲームが開始されていたら
      if(panelCity != null || control3DMap != null || control3DDungeon != null) {

        //保存の確認
        switch(MessageBox.Show("保存しますか？", "終了", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning)) {

          //キャンセル
          case DialogResult.Cancel:
            e.Cancel = true;
            break;

          //はい
          case DialogResult.Yes:
            // A failed or cancelled save keeps the window open; answering No skips saving and lets
            // it close.
            if(!File.save()) {
              e.Cancel = true;
            }
            break;
        }
      }
    }
  }
}
