using System.Windows.Forms;
using Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;

public class Tavern {
	public static int price = 5000;
	
	/// <summary>
	/// A null second character means drinking alone: a fixed 50% recovery of the gap to 100 in
	/// spirits at the single price.
	/// </summary>
	public static void drink(Character _character0, Character _character1) {
		int price = Tavern.price;

		if (_character1 == null) {
			_character0.mental += (100 - _character0.mental) * 0.5f;
			_character0.fat += (100 - _character0.fat) * 0.01f;

			if (_character0.leader == Game.player) {
				TextBoxLog.writeLine(_character0.name + " は酒場で酒を飲んだ。");
			}

			_character0.command = true;
		} else {
			// Drinking together costs double and recovers spirits by the pair's combined charm
			// ability / 200 of the gap, so the rate exceeds 1 and overshoots 100 if the sum passes
			// 200.
			price *= 2;
			// If charm ability is an integer type this division truncates and the rate is 0 below
			// 200.
			float rate = (_character0.skills[Skill.enumType.charm].ability + _character1.skills[Skill.enumType.charm].ability) / 200;
			_character0.mental += (100 - _character0.mental) * rate;
			_character1.mental += (100 - _character1.mental) * rate;

			_character0.fat += (100 - _character0.fat) * 0.01f;
			_character1.fat += (100 - _character1.fat) * 0.01f;

			if (_character0.leader == Game.player || _character1.leader == Game.player) {
				TextBoxLog.writeLine(_character0.name + " は " + _character1.name + " と酒場で酒を飲んだ。");
			}

			_character0.command = _character1.command = true;
		}

		// Charm grows by 1% of the remaining gap to potential, e.g. potential 80, ability 30 gives
		// +0.5.
		float charm = (_character0.skills[Skill.enumType.charm].potential - _character0.skills[Skill.enumType.charm].ability) / 100;
		_character0.skills[Skill.enumType.charm].ability += charm;
		if (_character0.leader == Game.player) {
			TextBoxLog.writeLine(_character0.name + " の魅力が" + Util.rateToAdjective(charm) + "上がった。");
		}

		//飲める対象なら親交を深める
		if (_character1 != null) {
			float r = (_character1.skills[Skill.enumType.charm].potential - _character1.skills[Skill.enumType.charm].ability) / 100;

			_character1.skills[Skill.enumType.charm].ability += r;

			if (_character0.leader == Game.player) {
				TextBoxLog.writeLine(_character1.name + " の魅力が" + Util.rateToAdjective(r) + "上がった。");
			}

			// Friendship moves toward the average of the player's and the partner's charm by 10%
			// of the gap, e.g. average 60, friend 20 gives +4.
			float r0 = (Character.data[Game.player].skills[Skill.enumType.charm].ability + _character1.skills[Skill.enumType.charm].ability) / 2;
			float r1 = (r0 - _character1.friend) / 100;

			_character1.friend += r1 * 10;

			if (_character0.leader == Game.player) {
				TextBoxLog.writeLine(Character.data[Game.player].name + " と " + _character1.name + " の親交が" + Util.rateToAdjective(r1) + "深まった。");
			}
		}

		// Money is deducted without any balance check, so it can go negative.
		_character0.money -= price;
		if (_character0.leader == Game.player){
			TextBoxLog.writeLine(_character0.name + " は飲み代 " + Util.lToString(price) + "G を支払った。");
		}
	}

	public static void drink(Character data) {
		drink(data, null);
	}
}
