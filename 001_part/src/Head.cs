/*
 * Models a head item for a tribe with a weight and price; the character-based constructor takes a
 * tenth of the character's weight and their salary as the price, and getName appends 首 to the
 * tribe name.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// 人間の部位クラス
/// </summary>
public class Head : Goods {
	public Character.enumTribe tribe;
	public float weight;
	public int   price;
	public Head(Character.enumTribe _tribe, float _weight, int _price) {
		type   = enumType.head;
		tribe  = _tribe;
		weight = _weight;
		price  = _price;
	}
	public Head(Character _character) {
		type   = enumType.head;
		tribe  = _character.tribe;
		weight = _character.getWeight() / 10;
		price  = _character.getSalary();
	}
	public string getName() {
		return Character.getTribeName(tribe) + "の首";
	}
	public long getPrice() {
		return price;
	}
}
