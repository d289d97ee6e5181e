/*
 * Holds the game's global state (calendar, current player index and main form) and drives play
 * from Main. Main loads the map, shows the main form and then loops, updating and rendering the
 * active 3D views and pumping window messages until the form is gone. start() and close() build
 * and tear down the form's child views through static FormBase fields, and advanceDay() runs one
 * simulated day: party movement, character and city actions, food sharing, daily upkeep and the
 * calendar. Encounters, party weight, death and the exit save prompt are handled by the remaining
 * static methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

//===============================================
//
//		ゲーム
//
//===============================================
/// <summary>
/// ゲームクラス
/// </summary>
public class Game{
	// バージョン
	public const int version = 20101111;

	// ほんとはよくないけど（ｒｙ
	//【メインフォーム】
	public static FormBase form = null;

	// 日付関連
	// 年
	public static int year = 1;
	// 月
	public static int month = 1;
	// 日
	public static int day = 1;

	//【プレイヤー】
	public static int player = 0;

	//【月ごとの日数】
	public static int[] dayMax = new int[]{
		0,31,28,31,30,31,
		30,31,31,30,31,30,31
	};

	//=========================================
	//		メイン
	//=========================================
	/// <summary>
	/// メイン
	/// </summary>
	[STAThread]
	static void Main(){
		// プロダクトキー確認
		File.checkPrductKey();

		// 町名称
		new NameData();
		
		// マップデータを開く
		Map.open(Map.directory + "default.ffm");
		Map.encircleSea();

		// フォーム初期化
		form = new FormBase();
		form.Show();
		FormBase.update();

		// メインループ
		while(form != null && form.Created){
			// Only one of the map, dungeon and battle views is updated per pass, in that order of
			// priority, while the character view is updated alongside whichever is active;
			// rendering below follows the same choice.
			if(FormBase.control3DMap != null){FormBase.control3DMap.update();}
			else if(FormBase.control3DDungeon != null){FormBase.control3DDungeon.update();}
			else if(FormBase.control3DBattle != null){FormBase.control3DBattle.update();}
			if(FormBase.control3DCharacter != null){FormBase.control3DCharacter.update();}

			if(FormBase.control3DMap != null){FormBase.control3DMap.render();}
			else if(FormBase.control3DDungeon != null){FormBase.control3DDungeon.render();}
			else if(FormBase.control3DBattle != null){FormBase.control3DBattle.render();}
			if(FormBase.control3DCharacter != null){FormBase.control3DCharacter.render();}
			// Pumping messages here keeps the form responsive and lets it close; once it is
			// disposed, Created turns false and the loop, and with it Main, ends.
			Application.DoEvents();
		}
	}

	//=========================================
	//		開始処理
	//=========================================
	/// <summary>
	/// 開始処理
	/// </summary>
	public static void start(){
		// 入場YN
		if(FormBase.panelEntry != null){
			FormBase.panelEntry.Dispose();
			FormBase.panelEntry = null;
		}

		// ダンジョン
		if(0 <= Dungeon.getID(Character.data[player].point) && 1 <= Character.data[player].depth && FormBase.control3DDungeon == null){
			form.Controls.Add(FormBase.control3DDungeon = new Control3DDungeon());
		}
		else

		// 町
		if(0 <= City.getID(Character.data[player].point) && FormBase.panelCity == null){
			form.Controls.Add(FormBase.panelCity = new PanelCity());
		}
		else

		// マップ
		if(FormBase.control3DMap == null){
			form.Controls.Add(FormBase.control3DMap = new Control3DMap());
		}

		// 3Dキャラクター
		if(FormBase.control3DCharacter == null){
			form.Controls.Add(FormBase.control3DCharacter = new Control3DCharacter());
		}
		// The character view is pointed at the current player even when the view already existed.
		Control3DCharacter.id = player;

		// キャラクターデータ
		if(FormBase.listViewData == null){
			form.Controls.Add(FormBase.listViewData = new PanelData());
		}

		// ログ
		if(FormBase.textBoxLog == null){
			form.Controls.Add(FormBase.textBoxLog = new TextBoxLog());
		}

		// パーティ
		if(FormBase.listViewParty == null){
			form.Controls.Add(FormBase.listViewParty = new ListViewParty(ListViewCharacter.enumFilter.party));
		}

		FormBase.update();
	}

	//=========================================
	//		解放処理
	//=========================================
	/// <summary>
	/// 解放処理
	/// </summary>
	public static void close(){
		// 入場YN
		if(FormBase.panelEntry != null){FormBase.panelEntry.Dispose();FormBase.panelEntry = null;}
		// Each control is disposed and its field set to null, so the null checks in start() build
		// fresh controls on the next call.
		if(FormBase.panelCity != null){FormBase.panelCity.Dispose();FormBase.panelCity = null;}
		if(TabPageHome.tabPageHomeMain != null){TabPageHome.tabPageHomeMain.Dispose();TabPageHome.tabPageHomeMain = null;}
		if(TabPageHome.tabPageHomeShop != null){TabPageHome.tabPageHomeShop.Dispose();TabPageHome.tabPageHomeShop = null;}
		if(TabPageHome.tabPageHomeAtelier != null){TabPageHome.tabPageHomeAtelier.Dispose();TabPageHome.tabPageHomeAtelier = null;}
		if(TabPageHome.tabPageHomeWare != null){TabPageHome.tabPageHomeWare.Dispose();TabPageHome.tabPageHomeWare = null;}
		// 3Dマップ
		if(FormBase.control3DMap != null){FormBase.control3DMap.Dispose();FormBase.control3DMap = null;}
		// 3Dダンジョン
		if(FormBase.control3DDungeon != null){FormBase.control3DDungeon.Dispose();FormBase.control3DDungeon = null;}
		// 戦闘
		if(FormBase.control3DBattle != null){FormBase.control3DBattle.Dispose();FormBase.control3DBattle = null;}
		// 3Dキャラクター
		if(FormBase.control3DCharacter != null){FormBase.control3DCharacter.Dispose();FormBase.control3DCharacter = null;}
		// キャラクターデータ
		if(FormBase.listViewData != null){FormBase.listViewData.Dispose();FormBase.listViewData = null;}
		// ログ
		if(FormBase.textBoxLog != null){FormBase.textBoxLog.Dispose();FormBase.textBoxLog = null;}
		// パーティ
		if(FormBase.listViewParty != null){FormBase.listViewParty.Dispose();FormBase.listViewParty = null;}

		FormBase.update();
	}

	//=========================================
	//		日付文字列を取得
	//=========================================
	/// <summary>
	/// 日付文字列を取得
	/// </summary>
	public static string getCalendarText(){
		// For example year 3, month 4, day 5 gives "3年4月5日".
		return year + "年" + month + "月" + day + "日";
	}

	//=========================================
	//		キャラクター操作を処理
	//=========================================
	/// <summary>
	/// キャラクター操作を処理
	/// </summary>
	public static void doCommand(){
		// キャラクターの行動
		Character.doCommandAll();
		// 町の行動
		City.doCommandAll();
		// 家の行動
		Home.doCommand();
	}

	//=========================================
	//		キャラクターのパーティの重量限界
	//=========================================
	/// <summary>
	/// キャラクターのパーティの重量限界を取得
	/// </summary>
	public static float getPartyWeightMax(Character _leader){
		// The party limit is the sum of getFullPower over living characters whose leader is this
		// leader. The leader is counted when its own leader is its id.
		float weightMax = 0.0f;
		for(int i=0;i<Character.data.len;i++){
			Character character = Character.data[i];
			if(character != null && character.leader == _leader.id && character.checkLive()){
				weightMax += character.getFullPower();
			}
		}
		return weightMax;
	}

	//=========================================
	//		キャラクターのパーティの重量
	//=========================================
	/// <summary>
	/// キャラクターのパーティの重量を取得
	/// </summary>
	public static float getPartyWeight(Character _leader){
		// Sums the goods weight of the same members counted by getPartyWeightMax, so the two
		// totals compare like with like.
		float weight = 0.0f;
		for(int i=0;i<Character.data.len;i++){
			Character character = Character.data[i];
			if(character != null && character.leader == _leader.id && character.checkLive()){
				weight += character.getGoodsWeight();
			}
		}
		return weight;
	}

	//=========================================
	//		重量オーバーの警告
	//=========================================
	public static bool checkWeightOver(Character _leader){
		// パーティ重量限界を超えていたら
		if(getPartyWeightMax(_leader) < getPartyWeight(_leader)){
			// The warning fires only when the weight strictly exceeds the limit; a load exactly at
			// the limit returns false.
			MessageBox.Show("所持品の重量が限界を超えています！\n所持品を減らして下さい。"
								,"重量オーバー",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return true;
		}
		return false;
	}

	//=========================================
	//		メンバーの平均魅力取得
	//=========================================
	/// <summary>
	/// メンバーの平均魅力を取得
	/// </summary>
	private static float getMemberCharm(Character _leader){
		// Averages the charm skill ability over live followers of the leader, leaving the leader
		// out; with followers at 10 and 20 the result is 15, and with no followers it stays 0
		// instead of dividing by zero.
		float charm = 0.0f;
		float count = 0;
		for(int i=0;i<Character.data.len;i++){
			Character character = Character.data[i];
			if(character != null
					&& character.leader == _leader.id
					&& character.id != _leader.id
					&& character.checkLive()){
				charm += character.skills[Skill.enumType.charm].ability;
				count++;
			}
		}
		if(0 < count){
			charm /= count;
		}
		return charm;
	}

	//=========================================
	//		日を進める
	//=========================================
	/// <summary>
	/// 日を進める
	/// </summary>
	public static void advanceDay(){
		// 目的地点変更を適用
		TextBoxLog.log = Game.getCalendarText();
		// Only leaders (leader == id) are checked here.
		for(int i=0;i<Character.data.len;i++){
			Character character = Character.data[i];
			if(character == null
					|| character.leader != character.id
					|| character.point == character.getNextPoint()){
				continue;
			}
			Point tp = character.getNextPoint();
			if(character.point == tp){
				character.targetPoint = character.point;
			}
		}

		for(int i=0;i<Character.data.len;i++){
			Character character = Character.data[i];
			if(character == null
					|| character.leader == character.id){
				continue;
			}
			// Followers are snapped onto their leader's position, target and depth, so they travel
			// with the leader; Character.data is indexed here by the leader field.
			character.point = character.targetPoint = Character.data[character.leader].point;
			character.depth = Character.data[character.leader].depth;
		}

		// 行動処理
		Game.doCommand();

		// 食料配布
		for(int i=0;i<Character.data.len;i++){
			Character member = Character.data[i];
			// A member qualifies for food only if alive, not a monster, outside every city, in a
			// party with more than one live member, holding no food and having a free goods slot.
			if(member == null
					|| !member.checkLive()
					|| member.checkMonster()
					|| 0 <= City.getID(member.point)
					|| member.getLiveMemberLen() <= 1
					|| 0 < member.getFoodNum()
					|| member.goods.count >= member.goods.len){
				continue;
			}
			Character giver = null;
			// The giver is the other party member with the most food, needing at least two; on a
			// tie the earlier index wins because the comparison is strict.
			for(int j=0;j<Character.data.len;j++){
				Character other = Character.data[j];
				if(i == j
						|| other == null
						|| other.leader != member.leader
						|| other.getFoodNum() < 2){continue;}
				if(giver == null || other.getFoodNum() > giver.getFoodNum()){
					giver = other;
				}
			}
			if(giver == null){continue;}
			// 奪う
			int goodsID = member.goods.getEmptyID();
			if(0 <= goodsID){
				// One unit is taken from the giver's first food stack that has any; a stack that
				// reaches zero is removed from its slot.
				for(int j=0;j<giver.goods.len;j++){
					Goods goods = giver.goods[j];
					if(goods == null
							|| goods.type != Goods.enumType.food
							|| ((Food)goods).num < 1){continue;}
					
					((Food)goods).num--;
					if(0 < ((Food)goods).num){break;}
					giver.goods[j] = null;
					break;
				}
				// 加算
				member.goods[goodsID] = new Food(1);
				// The sharing is logged only when the receiving member's leader is the player.
				if(member.leader == Game.player){
					TextBoxLog.writeLine(member.name + " は " + giver.name + " に食料を分けてもらった。");
				}
			}
		}

		// キャラクターの生存処理
		Character.advanceDayAll();
		// The player died with no heir: the game is over and the day ends here.
		if(Character.data[Game.player] == null){return;}
		// 町の日計算
		City.advanceDayAll();
		// 家の日計算
		Home.advanceDay();

		// キャラクター追加
		if(Character.getCount() < Character.getDefaultNum()){Character.addRand();}

		// 日を進める
		day++;
		// 日修正
		if(Game.dayMax[Game.month] < Game.day){
			// dayMax is indexed by month with an unused entry at 0 and no leap years, so after
			// day++ takes February 28 to 29, the month becomes 3 and the day 1; after December 31
			// the month passes 12 and rolls over to January of the next year.
			Game.month++;
			// 日修正
			Game.day = 1;
			// 月修正
			if(12 < Game.month){
				Game.year++;
				// 月修正
				Game.month = 1;
			}
		}
		// ログ：日付
		TextBoxLog.writeLine(Game.getCalendarText());
		//月始めは結果報告
		if(Game.day == 1){using(FormReport formReport = new FormReport()){formReport.ShowDialog();}}

		// 送金未登録チェック
		if(!App.registered){
			// Unregistered play stops once the date reaches January 1 or any day after year 1; the
			// user may save first, and close() then tears down all views.
			if(Game.month == 1 && Game.day == 1 || 1 < Game.year){
				if(MessageBox.Show("プロダクトキー登録が済んでいないので、ここで終了します。\nプロダクトキー登録が済めば、この続きから再開出来ます。\n保存しますか？"
									,"送金未登録制限",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes){
					File.save();
				}
				Game.close();
			}
		}
	}

	//=========================================
	//		出合いチェック
	//=========================================
	/// <summary>出合いチェック</summary>
	/// <remarks>戦闘に入る時、true</remarks>
	/// <returns>成功時return true;</returns>
	public static bool checkBattle(){
		Character.enumTribe type = Character.enumTribe.goblin;
		int num = 0;
		//町では回避
		if(0 <= City.getID(Character.data[Game.player].point)){return false;}
		
		// ダンジョンの場合
		if(0 <= Dungeon.getID(Character.data[Game.player].point) && 1 <= Character.data[Game.player].depth){
			// In a dungeon at depth d, half of the checks end with no encounter; otherwise the
			// group size is drawn from 1 to d, and tougher tribes come deeper but in smaller
			// numbers. For example at depth 9 a balrog group of 1 to 9 is quartered to 0 to 2, and
			// the floor below raises 0 to 1.
			int d = Character.data[Game.player].depth;
			// ランダムで回避['ω']
			if(App.rand.Next(2) == 0){return false;}
			// ランダム人数
			num = App.rand.Next(1,d+1);
			// 種族
			if(d < 4){
				switch(App.rand.Next(2)){
				case 0:
					type = Character.enumTribe.goblin;
					break;
				case 1:
					type = Character.enumTribe.orc;
					break;
				}
			}
			else if(d < 8){
				switch(App.rand.Next(2)){
				case 0:
					type = Character.enumTribe.orc;
					break;
				case 1:
					type = Character.enumTribe.troll;
					num /= 2;
					break;
				}
			}
			else{
				switch(App.rand.Next(2)){
				case 0:
					type = Character.enumTribe.troll;
					num /= 2;
					break;
				case 1:
					type = Character.enumTribe.balrog;
					num /= 4;
					break;
				}
			}
			if(num < 1){num = 1;}
		}
		else{
			// 地上の出合いチェック
			Point point = Character.data[Game.player].point;
			Map.Square square = Map.squares[Map.map[point.X,point.Y]];

			// The square's encounter value acts as a probability: a draw in [0,1) above that value
			// means no encounter, so a value of 0.25 gives about a one in four chance.
			float i = (float)App.rand.NextDouble();
			if(square.encounter < i){return false;}

			switch(Map.map[point.X,point.Y]){
			case Map.enumSquare.mountain:
			case Map.enumSquare.mine:
				switch(App.rand.Next(2)){
				case 0:
					type = Character.enumTribe.goblin;
					break;
				case 1:
					type = Character.enumTribe.orc;
					break;
				}
				num = App.rand.Next(1,3);
				break;
			case Map.enumSquare.road:
				type = Character.enumTribe.goblin;
				num = 1;
				break;
			default:
				// Off mountains, mines and roads, three draws out of four give a goblin and one an
				// orc, always alone.
				switch(App.rand.Next(4)){
				case 0:
				case 1:
				case 2:
					type = Character.enumTribe.goblin;
					break;
				case 3:
					type = Character.enumTribe.orc;
					break;
				}
				num = 1;
				break;
			}
		}

		// 集団生成
		int id = Character.getEmptyID();
		// With no free character slot the encounter is dropped and false is returned.
		if(id < 0){return false;}
		Character leader = Character.data[id] = Character.addRand(type);
		leader.point = leader.targetPoint = Character.data[Game.player].point;
		leader.depth = Character.data[Game.player].depth;

		// 集団
		if(8 <= num){num = 7;}
		// The size is capped at 7 and then reduced by one for the leader, so num now counts the
		// followers to add; the loop stops early when no slot is free.
		num--;
		if(0 < num){
			for(int i=1;i<=num;i++){
				int memberID = Character.getEmptyID();
				if(memberID < 0){break;}
				Character member = Character.addRand(type);
				member.leader = leader.id;
				member.point = member.targetPoint = leader.point;
				member.depth = leader.depth;
			}
		}

		string str = leader.getTribeName();
		// The party wording is used only when more than one follower was requested after the
		// reduction.
		if(1 < num){str += "のパーティー";}
		str += "に遭遇";

		TextBoxLog.writeLine(str + "した！");

		// 最終メッセージ
		MessageBox.Show(str + "しました！","戦闘",MessageBoxButtons.OK,MessageBoxIcon.Warning);
		return true;
	}

	/// <summary>
	/// 死亡
	/// </summary>
	/// <returns>転生出来る場合、false;</returns>
	public static bool die(){
		// 転生が出来ない
		if(!Temple.transmigration()){
			// データ解放
			Character.clear(Game.player);
			// ゲーム解放
			Game.close();
			// 終了メッセージ表示
			MessageBox.Show("あなたの人生は終了しました。","Game Over",MessageBoxButtons.OK,MessageBoxIcon.None);
			return true;
		}

		// そのまま続行
		Game.close();
		// When Temple.transmigration() succeeds, close() followed by start() rebuilds every view
		// around the player's current state.
		Game.start();
		return false;
	}

	//=========================================
	//		ゲーム終了時の処理
	//=========================================
	/// <summary>
	/// ゲーム終了時の処理
	/// </summary>
	/// <returns>Yes:保存成功、Cancel:保存失敗</returns>
	public static DialogResult gameEndQuestion(){
		DialogResult r;
		// 戦闘中
		if(FormBase.control3DBattle != null){
			// During battle nothing is saved and the user's answer is returned as is, so a Yes
			// from this branch carries no saved state.
			r = MessageBox.Show("戦闘中は保存出来ません。\n強制終了しますか？"
								,"Freedom Fantasy",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
			return r;
		}
		r = MessageBox.Show("保存しますか？","Freedom Fantasy",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
		switch (r){
		case DialogResult.Yes:
			// A failed save is reported as Cancel, so a Yes result from this branch always means
			// the save succeeded; No and Cancel pass through unchanged.
			if(File.save()){
				// 保存完了
				return r;
			}
			// 保存失敗
			return DialogResult.Cancel;
		default:
			return r;
		}
	}
}
