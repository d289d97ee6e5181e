/*
 * Tavern.drink carries out one drinking session. It raises the drinker's mental and fat values,
 * and the partner's too when there is one. It also grows charm, deepens the partner's friendship
 * and charges the drinker. Log lines are written only when the player leads the drinker or the
 * partner. The cost doubles when the drinker has a partner.
 */
using System.Windows.Forms;
using Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;

public class Tavern {
	public static int price = 5000;
	
	public static void drink(Character _drinker, Character _partner) {
		int price = Tavern.price;

		if (_partner == null) {
			// Alone, mental moves halfway to 100 (40 becomes 70), and fat moves 1% of its gap to
			// 100.
			_drinker.mental += (100 - _drinker.mental) * 0.5f;
			_drinker.fat += (100 - _drinker.fat) * 0.01f;

			if (_drinker.leader == Game.player) {
				TextBoxLog.writeLine(_drinker.name + " は酒場で酒を飲んだ。");
			}

			_drinker.command = true;
		} else {
			price *= 2;
			// The rate is the average of the two charm abilities divided by 100, e.g. 60 and 40
			// give 0.5.
			float rate = (_drinker.skills[Skill.enumType.charm].ability + _partner.skills[Skill.enumType.charm].ability) / 200;
			_drinker.mental += (100 - _drinker.mental) * rate;
			_partner.mental += (100 - _partner.mental) * rate;

			_drinker.fat += (100 - _drinker.fat) * 0.01f;
			_partner.fat += (100 - _partner.fat) * 0.01f;

			if (_drinker.leader == Game.player || _partner.leader == Game.player) {
				TextBoxLog.writeLine(_drinker.name + " は " + _partner.name + " と酒場で酒を飲んだ。");
			}

			_drinker.command = _partner.command = true;
		}

		// Charm grows by 1% of the gap between potential and ability, e.g. potential 80 and
		// ability 30 add 0.5.
		float charm = (_drinker.skills[Skill.enumType.charm].potential - _drinker.skills[Skill.enumType.charm].ability) / 100;
		_drinker.skills[Skill.enumType.charm].ability += charm;
		if (_drinker.leader == Game.player) {
			TextBoxLog.writeLine(_drinker.name + " の魅力が" + Util.rateToAdjective(charm) + "上がった。");
		}

		//飲める対象なら親交を深める
		if (_partner != null) {
			float partnerCharm = (_partner.skills[Skill.enumType.charm].potential - _partner.skills[Skill.enumType.charm].ability) / 100;

			_partner.skills[Skill.enumType.charm].ability += partnerCharm;

			if (_drinker.leader == Game.player) {
				TextBoxLog.writeLine(_partner.name + " の魅力が" + Util.rateToAdjective(partnerCharm) + "上がった。");
			}

			// Friendship uses the player's charm rather than the drinker's: with an average charm
			// of 50 and friend at 20, the rate is 0.3 and friend grows by 3.
			float averageCharm = (Character.data[Game.player].skills[Skill.enumType.charm].ability + _partner.skills[Skill.enumType.charm].ability) / 2;
			float friendRate = (averageCharm - _partner.friend) / 100;

			_partner.friend += friendRate * 10;

			if (_drinker.leader == Game.player) {
				TextBoxLog.writeLine(Character.data[Game.player].name + " と " + _partner.name + " の親交が" + Util.rateToAdjective(friendRate) + "深まった。");
			}
		}

		// The drinker pays 5000 alone or 10000 with a partner under the default price.
		_drinker.money -= price;
		if (_drinker.leader == Game.player){
			TextBoxLog.writeLine(_drinker.name + " は飲み代 " + Util.lToString(price) + "G を支払った。");
		}
	}

	public static void drink(Character data) {
		drink(data, null);
	}
}
