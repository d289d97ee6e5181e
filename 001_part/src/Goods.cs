/*
 * Models the inventory: a Goods base whose type field picks the subclass that every accessor casts
 * to, a fixed-size Collection of slots that keeps items packed toward the front, and static
 * factories that roll random weapons, shields and body armour for a tribe. Accessors such as
 * getWeight and getName switch on type and forward to the matching subclass, so type must agree
 * with the real class or the cast throws. Collection.split and mix create and merge stackable
 * items, and the factories pass getRandArmQuality into each new arm's quality.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// 所持品クラス
/// </summary>
public class Goods {

	/// <summary>
	/// Item kinds that the accessor switches below cast to subclasses; len equals the number of
	/// real kinds.
	/// </summary>
	public enum enumType {
		 none = -1
		,weapon
		,shield
		,equip
		,mine
		,ingot
		,food
		,head
		,len
	}
	/// <summary>
	/// Material ids double as indexes into the materials table, so cloth is 0 and balrog is 4; none
	/// and len are not valid indexes.
	/// </summary>
	public enum enumMaterial {
		 none = -1
		,cloth
		,wood
		,iron
		,mithril
		,balrog
		,len
	}
	public class Material {
		public string name;
		public float  weight;
		public int    price;
		public Material(string _name, float _weight, int _price) {
			name   = _name;
			weight = _weight;
			price  = _price;
		}
	}

	public enum enumColumn {
		 none   = 0
		,mix
		,type
		,weight
		,price
		,quality
		,len
	}

	// 所持品の枠数
	public const int len = 256;

	public enumType   type;
	/// <summary>
	/// Indexed by enumMaterial, so the entry order here must follow that enum: cloth, wood, iron,
	/// mithril, balrog.
	/// </summary>
	public static Material[] materials = new Material[] {
		 new Material("布", 0.25f, 10000)
		,new Material("木", 0.50f,  1000)
		,new Material("鉄", 1.00f,  1000)
		,new Material("ミスリル", 0.50f, 100000)
		,new Material("バルログ", 1.00f, 100000)
	};

	/// <summary>
	/// Fixed array of item slots where empty slots are null; after a removal through the indexer or
	/// a mix, every null sits after all items.
	/// </summary>
	public class Collection {
		public Goods[] data;
		public Collection(int _len) {
			data = new Goods[_len];
		}
		public int len {
			get {return data.Length;}
		}
		/// <summary>
		/// Counts occupied slots by scanning the whole array, so each call costs one pass over len
		/// entries.
		/// </summary>
		public int count {
			get {
				int count = 0;
				foreach (Goods goods in data) {
					if (goods != null) {
						count++;
					}
				}
				return count;
			}
		}
		public void clear() {
			for (int i = 0; i < data.Length; i++) {
				data[i] = null;
			}
		}
		/// <summary>
		/// Returns the first null slot, or -1 when every slot is full; split checks count first, so
		/// it never receives -1.
		/// </summary>
		public int getEmptyID() {
			for (int i = 0; i < data.Length; i++) {
				if (data[i] == null) {
					return i;
				}
			}
			return -1;
		}

		public Goods this[int _index] {
			get {
				return data[_index];
			}
			set {
				data[_index] = value;
				if (value == null) {
					//null以外を代入したとき以外は、nullを詰めます
					bool isMove;
					// Moves each null one step toward the end per pass and repeats until nothing
					// moves, so the remaining items keep their order: [A, null, B, C] becomes [A,
					// B, C, null].
					do {
						isMove = false;
						for (int i = 0; i < data.Length - 1; i++) {
							if (data[i] == null && data[i + 1] != null) {
								data[i]     = data[i + 1];
								data[i + 1] = null;
								isMove      = true;
							}
						}
					} while (isMove);
				}
			}
		}
		/// <summary>
		/// Splits the stack at _index into two, putting the new stack in the first empty slot, and
		/// returns a message for the player; nothing changes when every slot is full or the stack
		/// is too small to split.
		/// </summary>
		public string split(int _index) {
			Goods goods = data[_index];
			string name = goods.getName();
			if (len <= count) {
				return "所持品が一杯で分割出来ません！";
			}
			switch (goods.type) {
				case enumType.food:
					Food food = (Food)goods;
					if (food.num <= 1) {
						return goods.getName() + " はこれ以上分割出来ません！";
					}
					// Integer halving gives the new stack the smaller half: num 5 makes a new Food
					// of 2 and leaves 3.
					data[getEmptyID()] = new Food(food.num / 2);
					food.num -= food.num / 2;
					break;
				case enumType.mine:
					Mine mine = (Mine)goods;
					if (mine.weight < 2) {
						return mine.getName() + " はこれ以上分割出来ません！";
					}
					// Halves only the whole-number part, so weight 5.7 moves 2 to the new ore and
					// leaves 3.7; the check above keeps both parts at 1 or more.
					float weight = ((int)mine.weight) / 2;
					mine.weight  -= weight;
					data[getEmptyID()] = new Mine(mine.material, weight, mine.quality);
					break;
				case enumType.ingot:
					Ingot ingot = (Ingot)goods;
					if (ingot.weight < 2) {
						return goods.getName() + " はこれ以上分割出来ません！";
					}
					// Same halving as for ore, but the new ingot takes only the material and no
					// quality.
					weight = ((int)ingot.weight) / 2;
					ingot.weight -= weight;
					data[getEmptyID()] = new Ingot(ingot.material, weight);
					break;
			}
			return name + "を分割しました。";
		}
		/// <summary>
		/// Merges all food into one stack and all ingots of the same material into one stack, then
		/// shifts gaps left; the outer loop repeats until a full pass neither merges nor moves
		/// anything.
		/// </summary>
		public void mix() {
			bool isMove;
			do {
				isMove = false;
				for (int i = 0; i < data.Length; i++) {
					for (int j = 0; j < data.Length; j++) {
						if (i == j) continue;
						if (data[i] == null || data[j] == null) continue;
						if (data[i].type == enumType.food && data[j].type == enumType.food) {
							((Food)data[i]).num += ((Food)data[j]).num;
							data[j] = null;
							isMove      = true;
						} else if (data[i].type == enumType.ingot && data[j].type == enumType.ingot && ((Ingot)data[i]).material == ((Ingot)data[j]).material) {
							((Ingot)data[i]).weight += ((Ingot)data[j]).weight;
							data[j] = null;
							isMove      = true;
						}
					}
				}
				// Moves each gap one step toward the end; the loop runs again until the items are
				// packed at the front.
				for (int i = 0; i < data.Length - 1; i++) {
					if (data[i] == null && data[i + 1] != null) {
						data[i]     = data[i + 1];
						data[i + 1] = null;
						isMove      = true;
					}
				}
			} while (isMove);
		}
	}
	
	/// <summary>
	/// Dispatches on type; any type value without a case weighs 0.
	/// </summary>
	public float getWeight() {
		switch (type) {
			case enumType.weapon:
				return ((Weapon)this).getWeight();
			case enumType.shield:
				return ((Shield)this).getWeight();
			case enumType.equip:
				return ((Equip)this).getWeight();
			case enumType.mine:
				return ((Mine)this).weight;
			case enumType.ingot:
				return ((Ingot)this).weight;
			case enumType.food:
				return ((Food)this).getWeight();
			case enumType.head:
				return ((Head)this).weight;
		}
		return 0;
	}
	/// <summary>
	/// Only weapons, shields, equipment and ore carry a quality; every other kind reports 0.
	/// </summary>
	public float getQuality() {
		switch (type) {
			case enumType.weapon:
				return ((Weapon)this).quality;
			case enumType.shield:
				return ((Shield)this).quality;
			case enumType.equip:
				return ((Equip)this).quality;
			case enumType.mine:
				return ((Mine)this).quality;
		}
		return 0;
	}
	/// <summary>
	/// Writes quality for weapons, shields and equipment only; for any other kind, ore included,
	/// the call does nothing.
	/// </summary>
	public void setQuality(float _quality) {
		switch (type) {
			case enumType.weapon:
				((Weapon)this).quality = _quality;
				break;
			case enumType.shield:
				((Shield)this).quality = _quality;
				break;
			case enumType.equip:
				((Equip)this).quality = _quality;
				break;
		}
	}
	/// <summary>
	/// Price comes from the subclass as a long; an unmatched type gives 0.
	/// </summary>
	public long getPrice() {
		switch (type) {
			case enumType.weapon:
				return ((Weapon)this).getPrice();
			case enumType.shield:
				return ((Shield)this).getPrice();
			case enumType.equip:
				return ((Equip)this).getPrice();
			case enumType.mine:
				return ((Mine)this).getPrice();
			case enumType.ingot:
				return ((Ingot)this).getPrice();
			case enumType.food:
				return ((Food)this).getPrice();
			case enumType.head:
				return ((Head)this).getPrice();
		}
		return 0;
	}
	/// <summary>
	/// Display name comes from the subclass; an unmatched type gives "?".
	/// </summary>
	public string getName() {
		switch (type) {
			case enumType.weapon:
				return ((Weapon)this).getName();
			case enumType.shield:
				return ((Shield)this).getName();
			case enumType.equip:
				return ((Equip)this).getName();
			case enumType.mine:
				return ((Mine)this).getName();
			case enumType.ingot:
				return ((Ingot)this).getName();
			case enumType.food:
				return ((Food)this).getName();
			case enumType.head:
				return ((Head)this).getName();
		}
		return "?";
	}
	/// <summary>
	/// Food and heads have no material and get enumMaterial.none, as does any unmatched type.
	/// </summary>
	public enumMaterial getMaterial() {
		switch (type) {
			case enumType.weapon:
				return ((Weapon)this).material;
			case enumType.shield:
				return ((Shield)this).material;
			case enumType.equip:
				return ((Equip)this).material;
			case enumType.mine:
				return ((Mine)this).material;
			case enumType.ingot:
				return ((Ingot)this).material;
		}
		return enumMaterial.none;
	}

	/// <summary>
	/// Squaring the square root gives back its argument, so the result is _skill minus a uniform
	/// share of half of it: skill 50 yields a quality above 25 and at most 50, never above the
	/// skill.
	/// </summary>
	public static float getRandArmQuality(float _skill) {
		return _skill - (float)Math.Pow(Math.Sqrt(_skill / 2.0 * App.rand.NextDouble()), 2.0);
	}
	/// <summary>
	/// Scales smith ability by current life over full power, by the unwounded share of full power
	/// and by mental out of 100; e.g. ability 80 at full life with no wound and mental 50 rolls
	/// with skill 40.
	/// </summary>
	public static float getRandArmQuality(Character _character) {
		return getRandArmQuality(
			_character.skills[(int)Skill.enumType.smith].ability 
				* _character.life / _character.getFullPower() 
				* (1 - _character.wound / _character.getFullPower()) 
				* _character.mental / 100);
	}
	/// <summary>
	/// Dwarves and balrogs roll with skill 75, every other tribe with 50.
	/// </summary>
	public static float getRandArmQuality(Character.enumTribe _tribe) {
		switch (_tribe) {
			case Character.enumTribe.dwarf:
			case Character.enumTribe.balrog:
				return getRandArmQuality(75f);
		}
		return getRandArmQuality(50f);
	}
	/// <summary>
	/// Builds one random arm of the given kind for a tribe, or returns null for any kind other than
	/// weapon, shield or equip.
	/// </summary>
	public static Goods createArmRand(Character.enumTribe _tribe, Goods.enumType _type) {
		switch (_type) {
			case enumType.weapon:
				// Collects the weapon models this tribe may use, then picks one uniformly; e.g.
				// elves get bow and wand, hobbits knife and bow, dwarves knife, sword, axe and
				// mace.
				Weapon.enumModel[] model = new Weapon.enumModel[7];
				int models = 0;
				if (_tribe != Character.enumTribe.troll && _tribe != Character.enumTribe.balrog) {
					if (_tribe != Character.enumTribe.elf) {
						model[models++] = Weapon.enumModel.knife;
					}
					if (_tribe != Character.enumTribe.dwarf) {
						model[models++] = Weapon.enumModel.bow;
					}
				}
				switch (_tribe) {
					case Character.enumTribe.hobbit:
					case Character.enumTribe.goblin:
						break;
					default:
						if (_tribe != Character.enumTribe.elf) {
							model[models++] = Weapon.enumModel.sword;
						}
						break;
				}
				switch (_tribe) {
					case Character.enumTribe.human:
					case Character.enumTribe.dwarf:
					case Character.enumTribe.orc:
					case Character.enumTribe.troll:
					case Character.enumTribe.balrog:
						model[models++] = Weapon.enumModel.axe;
						model[models++] = Weapon.enumModel.mace;
						break;
				}
				if (_tribe == Character.enumTribe.elf) {
					model[models++] = Weapon.enumModel.wand;
				}
				Weapon.enumModel weaponModel = model[App.rand.Next(models)];
				// Bows and wands are wood; everything else is iron, except a dwarf's sword, which
				// is mithril one time in 16.
				enumMaterial material = enumMaterial.iron;
				switch (weaponModel) {
					case Weapon.enumModel.bow:
					case Weapon.enumModel.wand:
						material = enumMaterial.wood;
						break;
					default:
						if (weaponModel == Weapon.enumModel.sword && _tribe == Character.enumTribe.dwarf && App.rand.Next(16) == 0) {
							material = enumMaterial.mithril;
						}
						break;
				}
				return new Weapon(weaponModel, material, getRandArmQuality(_tribe));
			case enumType.shield:
				Shield.enumModel shieldModel = Shield.enumModel.small;
				enumMaterial shieldMaterial = enumMaterial.iron;
				// Half of all shields are normal and half small, always in iron.
				if (App.rand.Next(2) == 0) {
					shieldModel = Shield.enumModel.normal;
				}
				return new Shield(shieldModel, shieldMaterial, getRandArmQuality(_tribe));
			case enumType.equip:
				Equip.enumPart equipPart = Equip.enumPart.none;
				// Walks the cumulative rates in Equip.parts and takes the first part whose running
				// total exceeds the roll; if the rates add up to no more than the roll, the part
				// stays none.
				float equipRand = (float)App.rand.NextDouble();
				float equipRate = 0.0f;
				for (int j = 0; j < Equip.parts.Length; j++) {
					equipRate += Equip.parts[j].rate;
					if (equipRand < equipRate) {
						equipPart = (Equip.enumPart)j;
						break;
					}
				}
				Equip.enumModel equipModel    = Equip.enumModel.none;
				enumMaterial    equipMaterial = enumMaterial.none;
				// Hobbits and elves get cloth; humans and dwarves get cloth, chain or plate with
				// equal odds; all other tribes get iron plate.
				switch (_tribe) {
					case Character.enumTribe.hobbit:
					case Character.enumTribe.elf:
						equipModel    = Equip.enumModel.cloth;
						equipMaterial = enumMaterial.cloth;
						break;
					case Character.enumTribe.human:
					case Character.enumTribe.dwarf:
						switch (App.rand.Next(3)) {
							case 0:
								equipModel    = Equip.enumModel.cloth;
								equipMaterial = enumMaterial.cloth;
								break;
							case 1:
								equipModel    = Equip.enumModel.chain;
								equipMaterial = enumMaterial.iron;
								break;
							case 2:
								equipModel    = Equip.enumModel.plate;
								equipMaterial = enumMaterial.iron;
								break;
						}
						break;
					default:
						equipModel    = Equip.enumModel.plate;
						equipMaterial = enumMaterial.iron;
						break;
				}
				return new Equip(equipModel, equipPart, equipMaterial, getRandArmQuality(_tribe));
		}
		return null;
	}
	/// <summary>
	/// Tribes other than elf, hobbit and goblin get a shield one time in 8, and the rest splits
	/// evenly between weapon and equip, giving odds of 1/8, 7/16 and 7/16; the three excluded
	/// tribes get weapon or equip half the time each.
	/// </summary>
	public static Goods createArmRand(Character.enumTribe _tribe) {
		enumType type = enumType.none;
		if (App.rand.Next(8) == 0 && _tribe != Character.enumTribe.elf && _tribe != Character.enumTribe.hobbit && _tribe != Character.enumTribe.goblin) {
			type = Goods.enumType.shield;
		} else if (App.rand.Next(2) == 0) {
			type = Goods.enumType.weapon;
		} else {
			type = Goods.enumType.equip;
		}
		return createArmRand(_tribe, type);
	}
	/// <summary>
	/// Picks a tribe uniformly from all values below enumTribe.len.
	/// </summary>
	public static Goods createArmRand() {
		return createArmRand((Character.enumTribe)App.rand.Next((int)Character.enumTribe.len));
	}
}
