/*
 * Shows the characters at the player's home, with a toolbar button that upgrades the main house
 * and a status line. update hides everything while the main house grade is negative. Otherwise it
 * sets the page title from the house name and enables the upgrade button according to the grade
 * and the remaining work days. A context menu rebuilt on each popup offers sleeping, hiring and
 * dismissing for the first selected character. sleep also runs on double-click, advances the game
 * by one day and may create a child with the spouse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;

public class TabPageHomeMain : TabPage
{
	private ListViewCharacter listView;
	private ToolBar toolBar;
	private StatusBar statusBar;

	private enum enumButton {
		upgrade,
		len,
	}

	public TabPageHomeMain()
	{
		Controls.Add(listView = new ListViewCharacter(ListViewCharacter.enumFilter.home));
		listView.Dock = DockStyle.Fill;
		listView.SelectedIndexChanged += new EventHandler(listView_SelectedIndexChanged);
		listView.DoubleClick += new EventHandler(sleep);

		listView.ContextMenu = new ContextMenu();
		listView.ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

		Controls.Add(toolBar = new ToolBar());
		toolBar.Buttons.AddRange(new ToolBarButton[] {
			new ToolBarButton("改築"),
		});
		toolBar.ButtonClick += new ToolBarButtonClickEventHandler(toolBar_ButtonClick);

		Controls.Add(statusBar = new StatusBar());
		statusBar.SizingGrip = false;

		// Controls start hidden so that update decides visibility from the house grade.
		foreach (Control c in Controls) {
			c.Visible = false;
		}

		update();

		statusBar.Text = "キャラクターを選んで右クリックしてコマンドを選んで下さい。";
	}
	public void update()
	{
		// With no main house the controls are hidden, and a negative grade returns before the title
		// and button are set.
		if (0 <= Home.grade[(int)Home.enumHouse.main]) {
			foreach (Control c in Controls) {
				c.Visible = true;
			}
		} else {
			foreach (Control c in Controls) {
				c.Visible = false;
			}
			return;
		}

		int gradeNow = Home.grade[(int)Home.enumHouse.main];
		if (gradeNow < 0) {
			return;
		}
			Text = Home.houses[(int)Home.enumHouse.main][gradeNow].name;
			listView.update();
			{						// 宿のボタンの設定
				ToolBarButton b = toolBar.Buttons[(int)Home.enumHouse.main];
				// Disabled at the last grade: with three grades, grade 2 is final.
				if (Home.houses[(int)Home.enumHouse.main].Length - 1 <= gradeNow) {	//これ以上抻し広げれない時
					b.ToolTipText = "これ以上の改築は出来ません。";
					b.Enabled = false;
				} else if (0 < Home.days[(int)Home.enumHouse.main]) {	//改築中
					b.ToolTipText = "改築完了まであと " + Home.days[(int)Home.enumHouse.main] + "日";
					b.Enabled = false;
				} else {
					b.ToolTipText = "改築して、より快適にします。";
					b.Enabled = true;
				}
			}
	}
	/// <summary>
	/// Sleeping with a selected non-player character requires that character to be the spouse and
	/// may lead to conception; with no selection, or with the player selected, it is a plain night
	/// at home. In both cases the day advances afterwards.
	/// </summary>
	private void sleep(object sender, EventArgs e)
	{
		Character me = Character.data[Game.player];
		Character spouse = null;

		if (0 < listView.SelectedIndices.Count && listView.list[listView.SelectedIndices[0]] != Game.player) {
			spouse = Character.data[listView.list[listView.SelectedIndices[0]]];
			// Refusal returns before the day advances.
			if (spouse.id != me.spouse) {
				MessageBox.Show(spouse.name + " は配偶者では無いので子作りは出来ません！", "子作り", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Set before conception is rolled, so the night counts as shared even when no child
			// results.
			Sleep.playerSex = true;
			Character father;
			Character mother;
			if (me.sex == Character.sexType.male) {
				father = me;
				mother = Character.data[me.spouse];
			} else {
				father = Character.data[me.spouse];
				mother = me;
			}
			// Conception is only tried when getUnborn on the mother is negative.
			if (mother.getUnborn() < 0) {
				float[] per = new float[2];
				// Each parent's factor is 0 under age 10 and rises linearly to 1 at peakAge; past
				// peakAge it falls, reaching 0 at 80 for a father and at 60 for a mother, and is
				// then clamped to 0..1.
				if (father.getFAge() < 10) {
					per[0] = 0;
				} else if (father.getFAge() < Character.peakAge) {
					per[0] = (father.getFAge() - 10) / (Character.peakAge - 10);
				} else {
					per[0] = 1 - (father.getFAge() - 20) / 60;
				}
				if (mother.getFAge() < 10) {
					per[1] = 0;
				} else if (mother.getFAge() < Character.peakAge) {
					per[1] = (mother.getFAge() - 10) / (Character.peakAge - 10);
				} else {
					per[1] = 1 - (mother.getFAge() - 20) / 40;
				}
				for (int i = 0; i < per.Length; i++) {
					if (per[i] < 0) {
						per[i] = 0;
					}
					if (1 < per[i]) {
						per[i] = 1;
					}
				}
				// The chance is the product of both factors times 0.1, so it is never above 10%.
				if ((float)App.rand.NextDouble() <= per[0] * per[1] * 0.1f) {
					// A negative id means there is no free slot, and no child is made.
					int newID = Character.getEmptyID();
					if (0 <= newID) {
						Character baby = Character.data[newID] = new Character(newID);
						baby.tribe = (App.rand.Next(2) == 0 ? father.tribe : mother.tribe);
						baby.sex = (Character.sexType)(App.rand.Next(2) == 0 ? (int)Character.sexType.male : (int)Character.sexType.female);
						baby.name = NameData.getRandName(baby.sex);
						baby.leader = baby.id;
						baby.fame = baby.money = 0;
						// The birth date is ten months ahead, wrapped past December: month 5 gives
						// 15, then 3. The day is clamped to that month's length, so day 31 in a
						// 30-day month becomes 30.
						baby.month = Game.month + 10;
						if (12 < baby.month) {
							baby.month -= 12;
						}
						baby.day = Game.day;
						if (Game.dayMax[(int)baby.month] < baby.day) {
							baby.day = Game.dayMax[(int)baby.month];
						}
						baby.age = -1;
						// Height, skin color and hair color each average the father, the mother
						// and one random draw, so a third of each comes from chance.
						baby.heightRate = (father.heightRate + mother.heightRate + Character.getRandHeightRate()) / 3.0f;
						baby.muscle = 0;
						baby.fat = 25;
						baby.life = baby.getFullPower();
						baby.mental = 50;
						baby.wound = 0;
						baby.hair = (Character.enumHair)App.rand.Next(0, 3);
						baby.mustache = Character.enumMustache.none;
						baby.spouse = -1;
						baby.father = father.id;
						baby.mother = mother.id;
						baby.friend = 0;	//メインキャラには関係ない
						baby.skills = new Skill.Collection();
						baby.skills.setRand();
						// Potential ends as half the child's random roll plus half the parents'
						// mean: a roll of 40 with parents at 60 and 80 gives (40+70)/2 = 55.
						for (int i = 0; i < baby.skills.len; i++) {
							baby.skills[i].ability = 0;
							baby.skills[i].potential = (baby.skills[i].potential + (father.skills[i].potential + mother.skills[i].potential)/2.0f) / 2.0f;	//才能が継承される。
						}
						baby.weapon = null;
						baby.shield = null;
						// Head, body, arms and legs each get cloth with even odds; hands and feet
						// stay empty.
						for (int i = 0; i < (int)Equip.enumPart.len; i++) {
							switch (i) {
								case (int)Equip.enumPart.head:
								case (int)Equip.enumPart.body:
								case (int)Equip.enumPart.arms:
								case (int)Equip.enumPart.legs:
									if (App.rand.Next(2) == 0) {		//生んだ時に服着てたか
										baby.equips[i] = new Equip(Equip.enumModel.cloth, (Equip.enumPart)i, Goods.enumMaterial.cloth, Goods.getRandArmQuality(baby.tribe));
									} else {
										baby.equips[i] = null;
									}
									break;
								case (int)Equip.enumPart.hands:
								case (int)Equip.enumPart.feet:
									baby.equips[i] = null;
									break;
							}
						}
						Color color = Character.getRandSkinColor(baby.tribe);
						baby.skinColor = Color.FromArgb((father.skinColor.R + mother.skinColor.R + color.R) / 3, (father.skinColor.G + mother.skinColor.G + color.G) / 3, (father.skinColor.B + mother.skinColor.B + color.B) / 3);
						color = Character.getRandHairColor();
						baby.hairColor = Color.FromArgb((father.hairColor.R + mother.hairColor.R + color.R) / 3, (father.hairColor.G + mother.hairColor.G + color.G) / 3, (father.hairColor.B + mother.hairColor.B + color.B) / 3);
						baby.clothColor = Character.getRandClothColor(baby.tribe);
						baby.point = baby.targetPoint = City.data[Home.cityID].point;
						baby.depth = 0;
					}
				}
			}
		} else {
			statusBar.Text = "自宅の " + Home.houses[(int)Home.enumHouse.main][Home.grade[(int)Home.enumHouse.main]].name + " に泊まりました。";
		}
		Sleep.playerSleep = Sleep.enumType.home;
		Game.advanceDay();
		FormBase.update();
		if (Sleep.playerSex) {
			TextBoxLog.writeLine(me.name + " は " + spouse.name + " と一夜を共にした。");
			statusBar.Text = Character.data[me.spouse].name + " と一夜を共にしました。";
			// friend moves a hundredth of the gap toward the player's charm ability: charm 60 and
			// friend 40 give f = 0.2, and rateToAdjective(0.2) gives "少し" for the log line.
			float f = (me.skills[Skill.enumType.charm].ability - spouse.friend) / 100;
			spouse.friend += f;
			if (f != 0) {
				string s = me.name + " と " + spouse.name + " の仲が" + Util.rateToAdjective(f);
				if(0 < f){
					s += "良くなった。";
				} else {
					s += "悪くなった。";
				}
				TextBoxLog.writeLine(s);
			}
		}
		// Reset so that a later night alone is not treated as shared.
		Sleep.playerSex = false;
	}
	/// <summary>
	/// Runs from the context menu, which only gets items while a selection exists, so index 0 is
	/// present.
	/// </summary>
	private void join(object sender, EventArgs e)
	{
		string s = "";
		Character.join(listView.list[listView.SelectedIndices[0]], ref s);
		statusBar.Text = s;
	}
	private void part(object sender, EventArgs e)
	{
		string s = "";
		Character.part(listView.list[listView.SelectedIndices[0]], ref s);
		statusBar.Text = s;
	}
	private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
	{
		// The clicked button's position is its enumButton value.
		enumButton n = (enumButton)toolBar.Buttons.IndexOf(e.Button);

		switch (n) {
			case enumButton.upgrade: {
					Home.upgrade(Home.enumHouse.main);
					FormBase.update();
			} break;
		}
	}

	private void listView_SelectedIndexChanged(object sender, EventArgs e)
	{
		ListView listView = (ListView)sender;
		if(0<listView.SelectedIndices.Count){
			// Points the 3D preview at the selected character, or back at the player when nothing
			// is selected.
			Control3DCharacter.id = this.listView.list[listView.SelectedIndices[0]];
		}else{
			Control3DCharacter.id = Game.player;
		}
	}
	enum enumColumn
	{
		name,
		bolld,
		friend,
		sex,
		age,
		height,
		weight,
		comment,
		len,
	}
	/// <summary>
	/// Items are rebuilt on each popup. The player gets sleeping alone and the spouse gets sleeping
	/// together. Every non-player also gets hire or dismiss, depending on whether the player is
	/// their leader.
	/// </summary>
	private void ContextMenu_Popup(object sender, EventArgs e)
	{
		Menu.MenuItemCollection items = ((ContextMenu)sender).MenuItems;

		items.Clear();

		if (listView.SelectedIndices.Count <= 0) {
			return;
		}

		int id = listView.list[listView.SelectedIndices[0]];

		string s = "";
		if (id == Game.player) {
			s = "一人で寝る";
		} else if (id == Character.data[Game.player].spouse) {
			s = "子作りをして寝る";
		}
		if (s != "") {
			items.Add(s, new EventHandler(sleep));
		}
		if (id != Game.player) {
			if (Character.data[id].leader != Game.player) {
				items.Add("雇用する", new EventHandler(join));
			} else {
				items.Add("解雇する", new EventHandler(part));
			}
		}
	}
}
