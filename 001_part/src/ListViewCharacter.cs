/*
 * Shows characters in a details list view, filtered by their relation to the player, with columns
 * that sort when clicked. update rebuilds list, an array of indexes into Character.data, from the
 * filter, sorts it, then fills one row per index while a progress bar runs and the control is
 * disabled. Row order equals list order, so ListViewParty can map a selected row straight back to
 * a character index. ListViewParty places the same view at the bottom of the game form and points
 * the 3D character view at the selected member.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// キャラクタのリストビュー
/// </summary>
public class ListViewCharacter : ListView {
	/// <summary>
	/// Order must match the columns added in init, since columnClick casts the clicked column index
	/// straight to this enum.
	/// </summary>
	private enum enumColumn {
		none = -1
		, name
		, status
		, relation
		, type
		, fame
		, money
		, salary
		, friend
		, tribe
		, sex
		, age
		, height
		, weight
		, muscle
		, fat
		, fight
		, charm
		, wisdom
		, smith
		, len
	}
	public enum enumFilter {
		none = -1
		, party
		, tavern
		, home
		, dead
		, transmigration
		, len
	}
	/// <summary>
	/// Character indexes of the shown rows in display order; only the first listCount entries are
	/// filled.
	/// </summary>
	public int[]    list;
	public int      listCount;
	private enumColumn column = enumColumn.none;
	public enumFilter filter;
	/// <summary>
	/// Reverse flag for each column, flipped by each click on that column.
	/// </summary>
	private bool[]   rivers = new bool[(int)enumColumn.len];
	public ListViewCharacter() {}
	/// <summary>
	/// init must run before update, because update writes the first column's header.
	/// </summary>
	public ListViewCharacter(enumFilter _filter) {
		filter = _filter;
		init();
		update();
	}
	public void init() {
		View = View.Details;
		GridLines    = true;
		MultiSelect  = false;
		FullRowSelect = true;
		ColumnClick +=new ColumnClickEventHandler(columnClick);
		// update overwrites this first header with a title chosen by the filter; the home filter
		// keeps "名前".
		Columns.Add("",    128, HorizontalAlignment.Center);
		Columns.Add("状態",  36, HorizontalAlignment.Center);
		Columns.Add("関係",  40, HorizontalAlignment.Center);
		Columns.Add("職業",  64, HorizontalAlignment.Center);
		Columns.Add("名声",  36, HorizontalAlignment.Center);
		Columns.Add("資金",  40, HorizontalAlignment.Right);
		Columns.Add("月給",  40, HorizontalAlignment.Right);
		Columns.Add("友好",  36, HorizontalAlignment.Center);
		Columns.Add("種族",  48, HorizontalAlignment.Center);
		Columns.Add("性別",  36, HorizontalAlignment.Center);
		Columns.Add("年齢",  36, HorizontalAlignment.Center);
		Columns.Add("身長",  36, HorizontalAlignment.Center);
		Columns.Add("体重",  36, HorizontalAlignment.Center);
		Columns.Add("筋肉",  36, HorizontalAlignment.Center);
		Columns.Add("脂肪",  36, HorizontalAlignment.Center);
		Columns.Add("戦術",  36, HorizontalAlignment.Center);
		Columns.Add("魅力",  36, HorizontalAlignment.Center);
		Columns.Add("知識",  36, HorizontalAlignment.Center);
		Columns.Add("鍛冶",  36, HorizontalAlignment.Center);
	}
	public void update() {
		string title = "名前";
		switch (filter) {
			case enumFilter.party:
				title = "メンバー (" + Character.data[Game.player].getMemberCount() + "/" + App.memberMax + ")";
				break;
			case enumFilter.tavern:
				title = "名前";
				break;
			case enumFilter.dead:
				title = "死亡者";
				break;
			case enumFilter.transmigration:
				title = "転生候補者";
				break;
		}
		Columns[0].Text = title;
		list = new int[Character.len];
		listCount = 0;
		for (int i = 0; i < Character.len; i++) {
			Character member = Character.data[i];
			if (member == null) continue;
			// Characters with a negative age are left out under every filter.
			if (member.age < 0) continue;
			// party keeps the player's followers; tavern keeps living people at the player's
			// location, minus family when home is in this city; home keeps only living family
			// there; dead keeps the player's fallen followers there; transmigration keeps living
			// children of the player.
			switch (filter) {
				case enumFilter.party:
					if (member.leader != Character.data[Game.player].id) continue;
					break;
				case enumFilter.tavern:
					if (member.point != Character.data[Game.player].point || !member.checkLive()) continue;
					if (member.checkFamily() && Home.cityID == City.getID(member.point)) continue;
					break;
				case enumFilter.home:
					if (member.point != Character.data[Game.player].point || !member.checkLive()) continue;
					if (!member.checkFamily()) continue;
					break;
				case enumFilter.dead:
					if (member.point != Character.data[Game.player].point || member.checkLive()) continue;
					if (member.leader != Game.player) continue;
					break;
				case enumFilter.transmigration:
					if (!member.checkLive() || (member.father != Game.player && member.mother != Game.player)) continue;
					break;
			}
			list[listCount] = i;
			listCount++;
		}
		sort();
		// The control stays disabled while rows are added, and DoEvents after each row lets the
		// window and progress bar repaint.
		Enabled = false;
		Application.DoEvents();
		ProgressBar progressBar = new ProgressBar();
		Controls.Add(progressBar);
		progressBar.Dock    = DockStyle.Bottom;
		progressBar.Step    = 1;
		progressBar.Maximum = listCount;
		Items.Clear();
		for (int i = 0; i < listCount; i++) {
			if (list[i] < 0) break;
			string pregnant = "";
			int unbornID = Character.data[list[i]].getUnborn();
			if (0 <= unbornID) {
				Character unborn = Character.data[unbornID];
				// Days until birth come from the unborn child's negative fractional age: 100 days
				// shows 3 months, 20 shows 2 weeks, fewer than 7 shows a few days, and nothing is
				// shown outside 1 to 269.
				int remain = -(int)(unborn.getFAge() * 365f);
				if (0 < remain && remain < 270) {
					pregnant = "(出産まで";
					if (30 <= remain) {
						pregnant += remain / 30 + "ヶ月";
					} else if (7 <= remain) {
						pregnant += remain / 7 + "週間";
					} else {
						pregnant += "数日";
					}
					pregnant += ")";
				}
			}
			Character member = Character.data[list[i]];
			Items.Add(new ListViewItem(new string[]{
				member.name + pregnant
				, member.getStatus()
				, member.getRelationStr()
				, Character.getTypeName(member.getType())
				, Util.percentToRank(member.fame)
				, (member.money / 10000).ToString()
				, (member.getSalary() / 10000).ToString()
				, Util.percentToRank(member.friend)
				, Character.getTribeName(member.tribe) 
				, Character.getSexName(member.sex)
				, member.age.ToString()
				, ((int)member.getHeight()).ToString()
				, ((int)member.getWeight()).ToString()
				, Util.percentToRank(member.muscle)
				, Util.percentToRank(member.fat)
				, Util.percentToRank(member.skills[(int)Skill.enumType.fight].ability)
				, Util.percentToRank(member.skills[(int)Skill.enumType.charm].ability)
				, Util.percentToRank(member.skills[(int)Skill.enumType.wisdom].ability)
				, Util.percentToRank(member.skills[(int)Skill.enumType.smith].ability)
			}));
			progressBar.PerformStep();
			Application.DoEvents();
		}
		progressBar.Dispose();
		Enabled = true;
	}
	private void sort() {
		// Bubble sort of list by the current column; the name column has no case below, so
		// clicking it leaves the order unchanged.
		if (listCount < 2) return;
		if (column == enumColumn.none) return;
		while(true) {
			bool isRetry = false;
			for (int i = 0; i < listCount - 1; i++) {
				bool isSwap = false;
				Character[] member = new Character[2];
				// The reverse flag swaps which neighbour is compared as first, so the same tests
				// below give the opposite order.
				member[0] = Character.data[list[i + (rivers[(int)column] ? 1 : 0)]];
				member[1] = Character.data[list[i + (rivers[(int)column] ? 0 : 1)]];
				switch (column) {
					case enumColumn.status:
						float[] stamina = new float[2];
						for (int j = 0; j < 2; j++) {
							// Higher values of this stamina mix sort first.
							stamina[j] = member[j].wound / member[j].getFullPower() * 100 - member[j].wound + member[j].mental;
						}
						if (stamina[0] < stamina[1]) isSwap = true;
						break;
					case enumColumn.relation:
						// The player always comes first, then the spouse, then family by age, and
						// among the others party members first.
						if (member[0] == Character.data[Game.player]) break;
						if (member[1] == Character.data[Game.player]) {
							isSwap = true;
							break;
						}
						// Family sorts before non-family.
						if (!member[0].checkFamily() && member[1].checkFamily()) isSwap = true;
						if (member[0].id != Game.player && member[1].id == Character.data[Game.player].spouse) isSwap = true;
						if (
							member[0] != Character.data[Game.player]
							&& member[1] != Character.data[Game.player]
							&& member[0].id != Character.data[Game.player].spouse
							&& member[1].id != Character.data[Game.player].spouse
							&& member[0].checkFamily()
							&& member[1].checkFamily()
							&& member[0].getFAge() < member[1].getFAge()
							)
							isSwap = true;
						if (
							column == enumColumn.relation
							&& !member[0].checkFamily()
							&& !member[1].checkFamily()
							&& member[0].leader != Character.data[Game.player].leader
							&& member[1].leader == Character.data[Game.player].leader) 
							isSwap = true;
						break;
					case enumColumn.type:
						// Characters with a type sort by descending type value, and characters
						// with type none go last.
						if (member[0].getType() != Character.enumType.none && member[1].getType() != Character.enumType.none && member[0].getType() < member[1].getType()) isSwap = true;
						if (member[0].getType() != Character.enumType.none && member[1].getType() == Character.enumType.none) isSwap = true;
						break;
					case enumColumn.fame:
						if (member[0].fame < member[1].fame) isSwap = true;
						break;
					case enumColumn.money:
						if (member[0].money < member[1].money) isSwap = true;
						break;
					case enumColumn.salary:
						if (member[0].getSalary() < member[1].getSalary()) isSwap = true;
						break;
					case enumColumn.friend:
						if (member[0].friend < member[1].friend) isSwap = true;
						break;
					// Tribe, sex and age sort ascending; the other numeric columns sort
					// descending.
					case enumColumn.tribe:
						if (member[0].tribe > member[1].tribe) isSwap = true;
						break;
					case enumColumn.sex:
						if (member[0].sex > member[1].sex) isSwap = true;
						break;
					case enumColumn.age:
						if (member[0].getFAge() > member[1].getFAge()) isSwap = true;
						break;
					case enumColumn.height:
						if (member[0].getHeight() < member[1].getHeight()) isSwap = true;
						break;
					case enumColumn.weight:
						if (member[0].getWeight() < member[1].getWeight()) isSwap = true;
						break;
					case enumColumn.muscle:
						if (member[0].muscle < member[1].muscle) isSwap = true;
						break;
					case enumColumn.fat:
						if (member[0].fat < member[1].fat) isSwap = true;
						break;
					case enumColumn.fight:
						if (member[0].skills[(int)Skill.enumType.fight].ability < member[1].skills[(int)Skill.enumType.fight].ability) isSwap = true;
						break;
					case enumColumn.charm:
						if (member[0].skills[(int)Skill.enumType.charm].ability < member[1].skills[(int)Skill.enumType.charm].ability) isSwap = true;
						break;
					case enumColumn.wisdom:
						if (member[0].skills[(int)Skill.enumType.wisdom].ability < member[1].skills[(int)Skill.enumType.wisdom].ability) isSwap = true;
						break;
					case enumColumn.smith:
						if (member[0].skills[(int)Skill.enumType.smith].ability < member[1].skills[(int)Skill.enumType.smith].ability) isSwap = true;
						break;
				}
				if (isSwap) {
					int tmp = list[i];
					list[i] = list[i + 1];
					list[i + 1] = tmp;
					isRetry = true;
				}
			}
			if (!isRetry) break;
		}
	}
	/// <summary>
	/// Sorts, flips the column's reverse flag, then update rebuilds the list and sorts again with
	/// the flipped flag, so repeated clicks on one column alternate direction.
	/// </summary>
	private void columnClick(object sender, ColumnClickEventArgs e) {
		column = (enumColumn)e.Column;
		sort();
		rivers[e.Column] = !rivers[e.Column];
		update();
	}
}

/// <summary>
/// 所属メンバのリストビュー
/// </summary>
public class ListViewParty : ListViewCharacter {
	/// <summary>
	/// A fixed 512 by 144 strip at the bottom of the game form's client area; Game.form must exist
	/// before this is constructed.
	/// </summary>
	public ListViewParty(enumFilter _filter) {
		filter = _filter;
		init();
		Size     = new Size(512, 144);
		Location = new Point(0, Game.form.ClientSize.Height - Height);
		SelectedIndexChanged += new EventHandler(ListViewParty_SelectedIndexChanged);
		update();
	}
	/// <summary>
	/// With nothing selected, the 3D view falls back to the player; otherwise the row index maps
	/// through list to the character index.
	/// </summary>
	private void ListViewParty_SelectedIndexChanged(object sender, EventArgs e) {
		if (SelectedIndices.Count <= 0) {
			Control3DCharacter.id = Game.player;
			return;
		}
		Control3DCharacter.id = list[SelectedIndices[0]];
	}
}
