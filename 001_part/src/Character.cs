/*
 * Keeps every game character in one static fixed-size table indexed by id, and creates, updates
 * and scores them. addRand and addRandAll fill free slots with random characters whose body,
 * looks, skills and starting gear depend on tribe. clear removes one character and detaches the
 * spouse, parent, unborn-child and party links that pointed at it. Each day doCommandAll lets
 * characters trade, heal, rest, drink, train, work or adventure, and advanceDayAll ages everyone,
 * handles births, miscarriage, old age and death, then resets the per-turn flag and removes dead
 * characters left without a living party. Power, speed, height and weight are recomputed from
 * stored traits on every call, and relations are ids into the same table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
public class Character {
	/// <summary>
	/// Static table with Character.len (4096) slots. A live entry's index equals its id field, and
	/// null marks a free slot that getEmptyID can hand out.
	/// </summary>
	public static Collection data = new Collection( len ); //全データ

	/// <summary>
	/// Thin wrapper over a fixed array. Indexing outside 0..len-1 throws the array's
	/// IndexOutOfRangeException, and no slot is ever shifted or compacted.
	/// </summary>
	public class Collection {
		private Character[] data;
		public Collection( int _len ) { this.data = new Character[_len]; }
		public Character this[int _index] { set{ data[_index] = value; }
											get{ return data[_index]; } }
		public int len { get{ return data.Length; } }
		/// <summary>
		/// Counts occupied slots by scanning the whole array, so the cost grows with len rather
		/// than with the number of characters.
		/// </summary>
		public int count {
			get {
				int _num = 0;
				for( int i=0; i<data.Length; i++ ) if( data[i] != null ) _num++;
				return _num; } }
	}

	/// <summary>
	/// Age in fractional years at which growth ends and decline begins. setRand scales muscle by
	/// it, getHeight stops growing at it, and getFullSpeed starts losing speed past it.
	/// </summary>
	public static float peakAge = 18f; //成長の最高点

	/// <summary>
	/// Tribes from human to elf are the non-monster tribes in checkMonster, and the rest are
	/// monsters. len is the count of real tribes, and none (-1) is outside the table.
	/// </summary>
	public enum enumTribe {
		none = -1,
		human = 0, hobbit, dwarf, elf,
		goblin, orc, troll, balrog,
		len,
	}

	/// <summary>
	/// Bounds of heightRate as a percentage. getPoint uses them to map heightRate onto 0..100, and
	/// getRandHeightRate only returns values between them.
	/// </summary>
	public const float heightRateMin = 85f; //身長の下限の倍率
	public const float heightRateMax = 120f; //身長の上限の倍率

	public enum enumType {
		none = -1,
		fighter = 0, //剣と盾
		archer, //弓
		mage, //魔法使い
		len,
	}

	public enum earType {
		normal = 0, elf, horns,
		len,
	}

	/// <summary>
	/// none (-1) is a legal result. setRand rolls Next(len+1)-1 for males, which gives -1..2, so a
	/// male can end up with no hair.
	/// </summary>
	public enum enumHair {
		none = -1,
		shortHair = 0, normal, longHair,
		len,
	}
	public enum enumMustache {
		none = -1,
		shortMustache = 0, normal, longMustache,
		len,
	}

	public static string getTypeName( enumType _type ) {
		switch( _type ) {
		case enumType.none: return "-";
		case enumType.fighter: return "戦士";
		case enumType.archer: return "弓使い";
		case enumType.mage: return "魔法使い";
		default: return "?";
		}
	}

	public enum sexType {
		male = 0, female,
		len,

	}

	/// <summary>
	/// Size of the global table, and one of the caps in getDefaultNum.
	/// </summary>
	public const int len = 4096; //データの長さ
	/// <summary>
	/// Always equal to this character's index in data. Relation fields in other characters store
	/// this value.
	/// </summary>
	public int id; //データ配列の添え字
	public string name; //名前
	/// <summary>
	/// Party leader id. A character who leads itself has leader == id; clear() resets followers to
	/// their own id when the leader is removed.
	/// </summary>
	public int leader; //指揮者
	public float fame; //名声
	public long money; //所持金
	/// <summary>
	/// Birthday as month 1..12 and a day inside Game.dayMax[month]. Together with age it drives
	/// getFAge.
	/// </summary>
	public int month, day; //誕生日
	public enumTribe tribe; //種族
	public sexType sex; //性別
	/// <summary>
	/// Negative while unborn. advanceDay increments it on each birthday, and the step to 0 is the
	/// birth.
	/// </summary>
	public int age; //年齢
	/// <summary>
	/// Percentage applied to the tribe and sex base height, 100 meaning the base.
	/// </summary>
	public float heightRate; //身長の倍率
	/// <summary>
	/// Rolled roughly within 0..100. It feeds getFullPower, getFullSpeed, getWeight, fame and the
	/// salary.
	/// </summary>
	public float muscle; //筋肉量
	public float fat; //脂肪量
	public float life; //生命力
	public float mental; //精神
	/// <summary>
	/// Accumulated damage. The character counts as dead once it reaches getFullPower, and
	/// advanceDay heals 1 per day.
	/// </summary>
	public float wound; //負傷の被害量
	public enumHair hair; //髪
	public enumMustache mustache; //口髭
	/// <summary>
	/// Ids of related characters, with -1 meaning none. clear resets these in others when the
	/// referenced character is removed.
	/// </summary>
	public int spouse, father, mother;
	/// <summary>
	/// Closeness to the player. It drifts toward the player's charm ability and is reset to 80, 25
	/// or 0 when the player is removed.
	/// </summary>
	public float friend; //主人公との親密度
	public Skill.Collection skills; //技能値
	public Color skinColor; //肌の色
	public Color hairColor; //髪の色
	public Color clothColor; //服の色
	public Weapon weapon;
	public Shield shield;
	/// <summary>
	/// One slot per Equip.enumPart, null meaning nothing worn there.
	/// </summary>
	public Equip[] equips = new Equip[(int)Equip.enumPart.len];
	public Goods.Collection goods = new Goods.Collection( 256 );
	public Point point; //位置
	public Point targetPoint; //目的地
	public int depth; //奥行き
	/// <summary>
	/// Set once the character has acted this day. doCommand does nothing while it is set, and
	/// advanceDayAll clears it for everyone.
	/// </summary>
	public bool command; //今回の行動終了

	/// <summary>
	/// Builds an empty character that leads itself and has no relations. It does not place itself
	/// in data; callers such as addRand do that.
	/// </summary>
	public Character( int _id ) {
		id = leader = _id;
		spouse = father = mother = -1;
		friend = 0;

		weapon = null; shield = null;
		for( int i=0; i<6; i++ ) equips[i] = null;
		for( int i=0; i<goods.len; i++ ) goods[i] = null;
	}

	/// <summary>
	/// Uses the lowest free slot and returns null when the table is full. The character is stored
	/// in data before setRand runs, because setRand and the methods it calls scan the table.
	/// </summary>
	public static Character addRand( enumTribe _tribe ) {
		int _id = getEmptyID();
		if( _id < 0 ) return null;
		Character _character = data[_id] = new Character( _id );
		_character.setRand( _tribe );
		return _character;
	}
	/// <summary>
	/// Rolls every trait of the character in a fixed order. Birthday and age come first because
	/// getFAge needs them. Body values come before skills, and skills before the gear choice,
	/// because getType, getFullPower and getFullSpeed read all of them. Fame and life are set last
	/// because they depend on the final body and skills.
	/// </summary>
	public void setRand( enumTribe _tribe ) {
		// Random.Next excludes its upper bound, so month is 1..12 and day runs from 1 to that
		// month's day count.
		month = App.rand.Next( 1, 12+1 );
		day = App.rand.Next( 1, Game.dayMax[month] +1 );
		tribe = _tribe;
		leader = id;
		// Any character still pointing at this id as leader becomes the leader of its own party
		// (leader = i).
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null && _character.leader == id )
				_character.leader = i;
		}

		switch( tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf:
			// Non-monsters start with 100000..999999 money and a random sex. Monsters start with 0
			// and are always male.
			money = App.rand.Next( 100000, 1000000 );
			sex = (sexType)App.rand.Next( 2 );
			break;
		case enumTribe.goblin:
		case enumTribe.orc:
		case enumTribe.troll:
		case enumTribe.balrog:
			money = 0;
			sex = sexType.male;
			break;
		}

		name = NameData.getRandName( sex );
		switch( tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf:
			// Squaring a uniform roll skews results toward 18. Above 18: 18 + floor((8r)^2) gives
			// 18..81. Below 18: 18 - floor((3r)^2) gives 10..18.
			age = 18 + (App.rand.Next( 2 ) == 0
					?(int)Math.Pow( App.rand.NextDouble() * 8.0, 2 )
					:-(int)Math.Pow( App.rand.NextDouble() * 3.0, 2 ));
			break;
		case enumTribe.goblin:
		case enumTribe.orc:
		case enumTribe.troll:
		case enumTribe.balrog:
			// Monsters are 18..33, since (4r)^2 stays below 16.
			age = 18 + (int)Math.Pow( App.rand.NextDouble() * 4.0, 2 );
			break;
		}
		heightRate = getRandHeightRate();
		switch( tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.elf:
		case enumTribe.goblin:
		case enumTribe.orc:
			// Muscle by tribe. (10r)^2 gives 0..100 skewed low. Dwarves get 50..100, trolls a
			// uniform 0..100, and balrogs 90..100.
			muscle = (float)Math.Pow( App.rand.NextDouble() * 10.0, 2 );
			break;
		case enumTribe.dwarf:
			muscle = 50f + (float)Math.Pow( App.rand.NextDouble() * Math.Sqrt( 50.0 ), 2 );
			break;
		case enumTribe.troll:
			muscle = (float)App.rand.NextDouble() * 100f;
			break;
		case enumTribe.balrog:
			muscle = 90 + (float)App.rand.NextDouble() * 10f;
			break;
		}

		// Scales muscle by age. Below peakAge it grows linearly. Above it, it shrinks linearly to
		// 0 at age 100. Example: age 59 gives 1 - (59-18)/(100-18) = 0.5. Past 100 the factor
		// turns negative, which the next line clamps to 0.
		float _faPeak = getFAge();
		if( _faPeak < Character.peakAge ) muscle *= getFAge() / Character.peakAge;
		else muscle *= 1.0f -
						( _faPeak - Character.peakAge ) / ( 100.0f - Character.peakAge );
		if( muscle < 0.0f ) muscle = 0.0f;
		// Fat by tribe. Dwarves get 75 ± (5r)^2, so 50..100. Trolls get 0..100 and balrogs 0..25.
		// Everyone else gets either 25 + (4r)^3, which is 25..89, or 25 - (5r)^2, which is 0..25.
		switch( tribe ) {
		case enumTribe.dwarf: {
				float _r = (float)Math.Pow( App.rand.NextDouble() * 5.0, 2 );
				fat = 75.0f + (App.rand.Next(2) == 0 ? _r : -_r );
			} break;
		case enumTribe.troll:
			fat = (float)App.rand.NextDouble() * 100f;
			break;
		case enumTribe.balrog:
			fat = (float)Math.Pow( App.rand.NextDouble() * 5.0, 2 );
			break;
		default:
			fat = 25.0f + (App.rand.Next(2) == 0
				?(float)Math.Pow( App.rand.NextDouble() * 4.0, 3 )
				:-(float)Math.Pow( App.rand.NextDouble() * 5.0, 2 ) );
			break;
		}
		
		// Dwarves always get one of the three mustaches. Human and elf males may also get none,
		// via the -1 offset. Females and every other tribe get none.
		switch( tribe ) {
		case enumTribe.dwarf: mustache = (enumMustache)App.rand.Next( (int)enumMustache.len ); break;
		case enumTribe.human:
		case enumTribe.elf: {
				mustache = sex == sexType.male
					?(enumMustache)( App.rand.Next( (int)enumMustache.len +1 ) -1 )
					: enumMustache.none;
			} break;
		default: mustache = enumMustache.none; break;
		}
		switch( tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf:
			switch( sex ) {
			case sexType.male: hair = (enumHair)( App.rand.Next( (int)enumHair.len +1 ) -1 ); break;
			case sexType.female: hair = (enumHair)App.rand.Next( (int)enumHair.len ); break;
			}
			break;
		default: hair = enumHair.none; break;
		}
		skinColor = getRandSkinColor( tribe );
		clothColor = getRandClothColor( tribe );
		hairColor = getRandHairColor();
		// Resets relations explicitly, because setRand can be run on a character that already had
		// some.
		spouse = father = mother= -1;
		friend = 0;

		// Skills are rolled before getType is called below, since getType compares skill
		// potentials. Magery is zeroed for every tribe except elves and balrogs, and balrogs get
		// fight 100.
		skills = new Skill.Collection();
		skills.setRand();
		if( tribe != enumTribe.elf && tribe != enumTribe.balrog ) {
			Skill _magery = skills[Skill.enumType.magery];
			_magery.ability = _magery.potential = 0;
		}
		if( tribe == enumTribe.balrog ) {
			Skill _fight = skills[Skill.enumType.fight];
			_fight.ability = _fight.potential = 100;
		}

		// Gear is first chosen as models, then turned into objects further down. The candidate
		// arrays hold at most 7 weapons and 2 shields.
		Weapon.enumModel _weapon = Weapon.enumModel.none;
		Shield.enumModel _shield = Shield.enumModel.none;
		Equip.enumModel[] _equips = new Equip.enumModel[(int)Equip.enumPart.len];
		for( int i=0; i<_equips.Length; i++ ) _equips[i] = Equip.enumModel.none;
		Weapon.enumModel[] _weapons = new Weapon.enumModel[7];
		int _weaponsLen = 0;
		Shield.enumModel[] _shields = new Shield.enumModel[2];
		int _shieldsLen = 0;
		// Candidate weapons by combat type. A type of none gets no weapon. Example for a
		// non-troll, non-balrog fighter with power 60 and speed above 50: knife, sword and axe,
		// plus a small shield.
		switch( getType() ) {
		case enumType.fighter:
			switch( tribe ) {
			case enumTribe.troll:
				_weapons[_weaponsLen++] = Weapon.enumModel.axe;
				_weapons[_weaponsLen++] = Weapon.enumModel.mace;
				break;
			case enumTribe.balrog:
				_weapons[_weaponsLen++] = Weapon.enumModel.balrog;
				break;
			default: {
					float _power = getFullPower();
					if( 5f < _power || checkMonster() ) {
						_weapons[_weaponsLen++] = Weapon.enumModel.knife;
						if( 25f < _power && 50 < getFullSpeed()
						 && tribe != enumTribe.hobbit && tribe != enumTribe.goblin ) { //力が25より大きい
							_weapons[_weaponsLen++] = Weapon.enumModel.sword;
							if( 50f < _power ) { //力が50より大きい
								_weapons[_weaponsLen++] = Weapon.enumModel.axe;
								_shields[_shieldsLen++] = Shield.enumModel.small;
								if( 75f < _power ) { //力が75より大きい
									_weapons[_weaponsLen++] = Weapon.enumModel.mace;
									_shields[_shieldsLen++] = Shield.enumModel.normal;
								}
							}
						}
					}
				}break;
			}
			break;
		case enumType.archer://アーチャー
			_weapons[_weaponsLen] = Weapon.enumModel.bow;
			_weaponsLen++;
			break;
		case enumType.mage: //メイジ
			_weapons[_weaponsLen] = Weapon.enumModel.wand;
			_weaponsLen++;
			break;
		} //タイプ
		// One candidate is picked uniformly. A shield is added only when candidates exist and the
		// weapon is not two-handed (bow or wand).
		if( 0 < _weaponsLen ) _weapon = _weapons[App.rand.Next( _weaponsLen )];
		if( 0 < _shieldsLen && _weapon != Weapon.enumModel.bow && _weapon != Weapon.enumModel.wand )
			_shield = _shields[App.rand.Next( _shieldsLen )];
		// Armor is rolled per body part (six slots). Each roll uses continue to end that slot, so
		// once one branch applies, the later branches are skipped. Goblins, trolls and balrogs
		// match no rolling case, so they start with no armor.
		switch( tribe ) {
		case Character.enumTribe.human:
			for( int i=0; i<6; i++ ) {
				Equip.enumPart _part = (Equip.enumPart)i;
				// Characters with no combat type always wear cloth on body and legs and have a 50%
				// chance of cloth elsewhere.
				if( getType() == Character.enumType.none ) {
					if( _part == Equip.enumPart.body || _part == Equip.enumPart.legs ) {
						_equips[i] = Equip.enumModel.cloth; continue; }
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
				// Weak or slow characters get nothing or cloth at 50% each. Muscle below 50 gives
				// a third each of nothing, cloth or chain. Everyone else gets a quarter each of
				// nothing, cloth, chain or plate.
				if( muscle < 25f || getFullSpeed() < 50f ) {
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
				if( muscle < 50f ) {
					switch( App.rand.Next( 3 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					case 2: _equips[i] = Equip.enumModel.chain; continue;
					}
				}
				switch( App.rand.Next( 4 ) ) {
				case 0: continue;
				case 1: _equips[i] = Equip.enumModel.cloth; continue;
				case 2: _equips[i] = Equip.enumModel.chain; continue;
				case 3: _equips[i] = Equip.enumModel.plate; continue;
				}
			}
			break;
		case Character.enumTribe.hobbit:
			for( int i=0; i<6; i++ ) {
				// For hobbits, part index 5 is never filled, and the other parts can only ever get
				// cloth.
				if( i != 5 ) {
					Equip.enumPart _part = (Equip.enumPart)i;
					if( getType() == Character.enumType.none ) {
						if( _part == Equip.enumPart.body || _part == Equip.enumPart.legs ) {
							_equips[i] = Equip.enumModel.cloth; continue; }
						switch( App.rand.Next( 2 ) ) {
						case 0: continue;
						case 1: _equips[i] = Equip.enumModel.cloth; continue;
						}
					}
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
			}
			break;
		case Character.enumTribe.dwarf:
			for( int i=0; i<6; i++ ) {
				Equip.enumPart _part = (Equip.enumPart)i;
				if( getType() == Character.enumType.none ) {
					if( _part == Equip.enumPart.body || _part == Equip.enumPart.legs ) {
						_equips[i] = Equip.enumModel.cloth; continue; }
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
				if( muscle < 25f || getFullSpeed() < 50f ) {
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
				if( muscle < 50f ) {
					switch( App.rand.Next( 3 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					case 2: _equips[i] = Equip.enumModel.chain; continue;
					}
				}
				switch( App.rand.Next( 4 ) ) {
				case 0: continue;
				case 1: _equips[i] = Equip.enumModel.cloth; continue;
				case 2: _equips[i] = Equip.enumModel.chain; continue;
				case 3: _equips[i] = Equip.enumModel.plate; continue;
				}
			}
			break;
		case Character.enumTribe.elf:
			for( int i=0; i<6; i++ ) {
				Equip.enumPart _part = (Equip.enumPart)i;
				if( getType() == Character.enumType.none ) {
					if( _part == Equip.enumPart.body || _part == Equip.enumPart.legs ) {
						_equips[i] = Equip.enumModel.cloth; continue; }
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.cloth; continue;
					}
				}
				switch( App.rand.Next( 2 ) ) {
				case 0: continue;
				case 1: _equips[i] = Equip.enumModel.cloth; continue;
				}
			}
			break;
		case Character.enumTribe.orc:
			for( int i=0; i<6; i++ ) {
				// Orcs below 25 muscle wear nothing. Below 50 they get a 50% chance of chain.
				// Otherwise they get a third each of nothing, chain or plate.
				if( muscle < 25f ) continue;
				if( muscle < 50f ) {
					switch( App.rand.Next( 2 ) ) {
					case 0: continue;
					case 1: _equips[i] = Equip.enumModel.chain; continue;
					}
				}
				switch( App.rand.Next( 3 ) ) {
				case 0: continue;
				case 1: _equips[i] = Equip.enumModel.chain; continue;
				case 2: _equips[i] = Equip.enumModel.plate; continue;
				}
			}
			break;
		case Character.enumTribe.troll:
			break;
		case Character.enumTribe.balrog:
			break;
		}

		// Weapons are made of iron with a quality rolled by tribe. Bows and wands are then changed
		// to wood, balrog weapons to the balrog material, and dwarves get a 1-in-16 chance of
		// mithril.
		if( _weapon != Weapon.enumModel.none ) {
			weapon = new Weapon( _weapon, Goods.enumMaterial.iron, Goods.getRandArmQuality( this.tribe ) );
			switch( _weapon ) {
			case Weapon.enumModel.bow:
			case Weapon.enumModel.wand: weapon.material = Goods.enumMaterial.wood; break;
			default: if( weapon.material == Goods.enumMaterial.iron ) {
					if( this.tribe == Character.enumTribe.balrog )
						weapon.material = Goods.enumMaterial.balrog;
					else if( this.tribe == Character.enumTribe.dwarf && App.rand.Next( 16 ) == 0 )
						weapon.material = Goods.enumMaterial.mithril;
				}
				break;
			}
		}
		if( _shield != Shield.enumModel.none )
			shield = new Shield( _shield, Goods.enumMaterial.iron, Goods.getRandArmQuality( this.tribe ) );

		// Armor material follows its model: cloth is cloth, and chain or plate is iron.
		for( int i=0; i<6; i++ ) {
			if( _equips[i] != Equip.enumModel.none ) {
				Goods.enumMaterial _material = Goods.enumMaterial.none;
				switch( _equips[i] ) {
				case Equip.enumModel.cloth: _material = Goods.enumMaterial.cloth; break;
				case Equip.enumModel.chain:
				case Equip.enumModel.plate: _material = Goods.enumMaterial.iron; break;
				}
				equips[i] = new Equip( _equips[i], (Equip.enumPart)i,
					_material, Goods.getRandArmQuality( this.tribe ) );
			}
		}
		goods.clear();

		// Balrogs get 90..100 fame. Everyone else gets the mean of heightRate, muscle and the
		// fight, charm and wisdom abilities. Example: (100+40+50+30+30)/5 = 50.
		if( this.tribe == Character.enumTribe.balrog )
			fame = 90 + (float)App.rand.NextDouble() * 10;
		else
			fame = ( heightRate + muscle
									+ skills[Skill.enumType.fight].ability
									+ skills[Skill.enumType.charm].ability
									+ skills[Skill.enumType.wisdom].ability
									) / 5f;
		// Starts at full strength. Mental is 50 ± (5r)^2, so 25..75. targetPoint equal to point
		// means no move is pending.
		life = getFullPower();
		float _mental = (float)Math.Pow( Math.Sqrt( 25.0 ) * App.rand.NextDouble(), 2 );
		mental = App.rand.Next(2)==0 ? 50+_mental : 50-_mental;
		wound = 0;
		command = false;
		targetPoint = point;
	}
	/// <summary>
	/// Picks a random existing city and spawns a character of that city's tribe at its position.
	/// Returns null when there is no city.
	/// </summary>
	public static Character addRand() { //ランダム生成
		int _id = getEmptyID();
		int[] _cityIDs = new int[City.data.len];
		int _cityIDsLen = 0;
		for( int i=0; i<City.data.len; i++ ) {
			if( City.data[i] != null ) {
				_cityIDs[_cityIDsLen] = i;
				_cityIDsLen++;
			}
		}
		if( 0 < _cityIDsLen ) {
			City _city = City.data[_cityIDs[App.rand.Next( _cityIDsLen )]];
			Character _character = addRand( _city.tribe );
			_character.point = _character.targetPoint = _city.point;
			return _character;
		}
		return null;
	}
	/// <summary>
	/// Calls addRand once for each character missing below getDefaultNum, counting from the current
	/// total.
	/// </summary>
	public static void addRandAll() { //都市の数かける１６になるまで生成
		int _num = getDefaultNum();
		for( int i=getCount(); i<_num; i++ ) addRand();
	}
	/// <summary>
	/// Allows 16 characters per city, capped by 256*16-24 and by the table length. Example: 10
	/// cities gives 160.
	/// </summary>
	public static int getDefaultNum() {
		int _num = 256*16 -24;
		int _tmp = City.getCount()*16;
		if( _num < _tmp ) _tmp = _num;
		if( data.len < _tmp ) _tmp = data.len;
		return _tmp;
	}

	public static int getCount() {
		int _num = 0;
		for( int i=0; i<data.len; i++ ) if( data[i] != null ) _num++;
		return _num;
	}
	/// <summary>
	/// Returns the lowest free index, or -1 when all 4096 slots are taken.
	/// </summary>
	public static int getEmptyID() {
		for( int i=0; i<data.len; i++ ) if( data[i] == null ) return i;
		return -1;
	}
	/// <summary>
	/// The null check also skips slots that an earlier clear(i) emptied while removing an unborn
	/// child.
	/// </summary>
	public static void clear() {
		for( int i=0; i<data.len; i++ ) if( data[i] != null ) clear( i );
	}
	/// <summary>
	/// Requires data[_index] to be non-null. The order of steps matters. The spouse is unlinked
	/// first. Any unborn child is removed next. Then parent links pointing here are cleared and
	/// followers become their own leaders. Only at the very end is the slot emptied.
	/// </summary>
	public static void clear( int _index ) {
		Character c = data[_index];
		if( 0 <= c.spouse ) data[c.spouse].spouse = -1;
		{
			int _unborn = c.getUnborn();
			if( 0 <= _unborn ) clear( _unborn );
		}
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null ) {
				if( _character.father == _index ) _character.father = -1;
				if( _character.mother == _index ) _character.mother = -1;
				if( _character.leader == _index ) _character.leader = _character.id;
			}
		}
		// This block runs before the slot is emptied because checkFamily reads data[Game.player].
		// It also runs after the loop above, so links that pointed at the removed player are
		// already reset.
		if( _index == Game.player ) { //主人公が消える場合
			for( int i=0; i<data.len; i++ ) {
				Character _character = data[i];
				if( _character != null ) {
					if( Game.player == _character.id ) {
						_character.friend = 0;
						continue; }
					if( _character.checkFamily() ) {
						_character.friend = 80;
						continue;
					}
					if( _character.leader == Game.player ) {
						_character.friend = 25f;
						continue;
					}
					_character.friend = 0f;
				}
			}
		}
		data[_index] = null;
	} //キャラクタ削除

	/// <summary>
	/// Does nothing if the character has already acted, is dead or is unborn. Phase one is trading:
	/// a non-player character trades with shop 0 of the city where the player currently stands.
	/// Phase two is the character's own action, which depends on its own position.
	/// </summary>
	public void doCommand() {//条件自体は確認
		if( command || !checkLive() || age < 0 ) return;
		if( id != Game.player ) {
			int _cityID = City.getID( data[Game.player].point );
			if( 0 <= _cityID ) {
				City _city = City.data[_cityID];
				// Sells every non-food item to the shop for half its price, for as long as the
				// shop has empty slots.
				for( int i=0; i<goods.len; i++ ) if( goods[i] != null ) {
					Goods _goods = goods[i];
					int _j = _city.shop[0].goods.getEmptyID();
					if( 0 <= _j && _goods.type != Goods.enumType.food ) {
						if( leader == Game.player )
							TextBoxLog.writeLine( name + " は " + goods[i].getName() + " を売却した。" );
						_city.shop[0].goods[_j] = _goods;
						money += _goods.getPrice() / 2;
						goods[i] = null;
					}
				}
				switch( getType() ) {
				// Characters with no combat type also sell their weapon, shield and every armor
				// piece whose material is not none.
				case enumType.none:
					if( weapon != null ) {
						int _i = _city.shop[0].goods.getEmptyID();
						if( 0 <= _i ) {
							if( leader == Game.player )
								TextBoxLog.writeLine( name + " は " + weapon.getName() + " を売却した。" );
							_city.shop[0].goods[_i] = weapon;
							money += weapon.getPrice() / 2;
							weapon = null;
						}
					}
					if( shield != null ) {
						int _i = _city.shop[0].goods.getEmptyID();
						if( 0 <= _i ) {
							if( leader == Game.player )
								TextBoxLog.writeLine( name + " は " + shield.getName() + " を売却した。" );
							_city.shop[0].goods[_i] = shield;
							money += shield.getPrice() / 2;
							shield = null;
						}
					}
					for( int i=0; i<6; i++ ) {
						int _j = _city.shop[0].goods.getEmptyID();
						if( 0 <= _j && equips[i] != null && equips[i].getMaterial() != Goods.enumMaterial.none ) {
							if( leader == Game.player )
								TextBoxLog.writeLine( name + " は " + equips[i].getName() + " を売却した。" );
							_city.shop[0].goods[_j] = equips[i];
							money += equips[i].getPrice() / 2;
							equips[i] = null;
						}
					}
					break;
				default: //機能者
					//武器
					if( weapon == null || ( weapon != null && weapon.getQuality() < 25 ) ) {
						int[] _ids = new int[_city.shop[0].goods.len];
						int _idsLen = 0;
						for( int i=0; i<_city.shop[0].goods.len; i++ ) {
							Goods _goods = _city.shop[0].goods[i];
							if( _goods != null && _goods.getPrice() <= money ) {
								switch( getType() ) {
								case Character.enumType.fighter:
									if( _goods.type != Goods.enumType.weapon ) continue;
									if( ((Weapon)_goods).model == Weapon.enumModel.bow ) continue;
									if( ((Weapon)_goods).model == Weapon.enumModel.wand ) continue;
									if( getFullPower() < 10f && 1f < _goods.getWeight() ) continue;
									if( getFullPower() < 50f && 5f <= _goods.getWeight() ) continue;
									break;
								case Character.enumType.archer:
									if( _goods.type != Goods.enumType.weapon ) continue;
									if( ((Weapon)_goods).model != Weapon.enumModel.bow ) continue;
									break;
								case Character.enumType.mage:
									if( _goods.type != Goods.enumType.weapon ) continue;
									if( ((Weapon)_goods).model != Weapon.enumModel.wand ) continue;
									break;
								}
								_ids[_idsLen++] = i;
							}
						}
						// The old weapon is credited at half price, then a random candidate is
						// bought at full price and its shop slot is emptied.
						if( 1 <= _idsLen ) {
							if( weapon != null) {
								if( leader == Game.player )
									TextBoxLog.writeLine( name + " は " + weapon.getName() + " を売却した。" );
								money += weapon.getPrice() / 2;
							}
							int _i = _ids[App.rand.Next( _idsLen )];
							weapon = (Weapon)_city.shop[0].goods[_i];
							if( leader == Game.player )
								TextBoxLog.writeLine( name + " は " + weapon.getName() + " を購入した。" );
							_city.shop[0].goods[_i] = null;
							money -= weapon.getPrice();
						}
					}

					//防具
					for( int i=0; i < (int)Equip.enumPart.len; i++ ) {
						if( equips[i] == null || (equips[i] != null && equips[i].getQuality() < 25 ) ) {
							int[] _ids = new int[_city.shop[0].goods.len];
							int _idsLen = 0;
							for( int j=0; j < _city.shop[0].goods.len; j++ ) {
								Goods _goods = _city.shop[0].goods[j];
								if( _goods != null
								 && _goods.type == Goods.enumType.equip
								 && (int)((Equip)_goods).part == i
								 && _goods.getPrice() <= money ) {
									 if( getFullPower() < 10f && ((Equip)_goods).material != Goods.enumMaterial.none ) continue;
									 if( getFullPower() < 50f && ((Equip)_goods).model == Equip.enumModel.plate ) continue;
									 _ids[_idsLen] = j; _idsLen++;
								}
							}
							if( 1 <= _idsLen ) {
								if( equips[i] != null ) {
									if( leader == Game.player )
										TextBoxLog.writeLine( name + " は " + equips[i].getName() + " を売却した。" );
									money += equips[i].getPrice() / 2;
								}
								int _j = _ids[App.rand.Next( _idsLen )];
								equips[i] = (Equip)_city.shop[0].goods[_j];
								if( leader == Game.player )
									TextBoxLog.writeLine( name + " は " + equips[i].getName() + " を購入した。" );
								_city.shop[0].goods[_j] = null;
								money -= equips[i].getPrice();
							}
						}
					}

					//盾
					if( 50f <= getFullPower() && getType() == enumType.fighter ) {
						if( shield == null || (shield != null && shield.getQuality() < 25 ) ) {
							int[] _ids = new int[_city.shop[0].goods.len];
							int _idsLen = 0;
							for( int j=0; j<_city.shop[0].goods.len; j++ ) {
								Goods _goods = _city.shop[0].goods[j];
								if( _goods != null
								 && _goods.type == Goods.enumType.shield
								 && _goods.getPrice() <= money ) {
									_ids[_idsLen] = j; _idsLen++;
								}
							}
							if( 1 <= _idsLen ) {
								if( shield != null ) {
									if( leader == Game.player )
										TextBoxLog.writeLine( name + " は " + shield.getName() + " を売却した。" );
									money += shield.getPrice() / 2;
								}
								int _p = _ids[App.rand.Next( _idsLen )];
								shield = (Shield)_city.shop[0].goods[_p];
								_city.shop[0].goods[_p] = null;
								money -= shield.getPrice();
							}
						}
					}
					break;
				}
			}
		}
		// Own actions, in priority order: heal at the temple if wounded and able to pay, then rest
		// below half life, then stay at home if family. Next, if money is at least 100000, drink
		// with chance 1 - mental/100 (mental 25 gives 75%). Last, at 75% life or more, either
		// train (50% chance, only if rich and not retired) or work. Between 50% and 75% life the
		// character just waits.
		int _index = City.getID( point );
		if( 0 <= _index && id != Game.player ) {
			City _city = City.data[_index];
			if( 0 < wound && Temple.price[Temple.enumPrice.heal] <= money ) {
				Temple.heal( id );
				return;
			}
			if( life < getFullPower() * 0.5f ) return;
			if( 0 <= Home.grade[0] && point == City.data[Home.cityID].point && data[id].checkFamily() )
				return; //家族は家にいる場合は動かない
			if( 100000 <= money && mental < App.rand.NextDouble() * 100f ) {
				Tavern.drink( this );
				return; }
			if( getFullPower() * 0.75f <= life ) {
				if( 100000 <= money && !checkRetire() && App.rand.Next( 2 ) == 0 )
					Traning.doTraning( this );
				else
					Work.doWork( this );
				return;
			}
		} else if( City.getID( point ) < 0 ) {
			adventure();
		}
	}
	public static void doCommandAll() {
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null ) _character.doCommand();
		}
	}
	/// <summary>
	/// Monsters and dead characters skip the daily update entirely.
	/// </summary>
	public void advanceDay() {
		if( checkMonster() )
			return;
		if( !checkLive() ) //死亡
			return;
		if( data[Game.player] != null && ( father == data[Game.player].id || mother == data[Game.player].id ) ) {
			float _faPeak = getFAge();
			// The announcement fires on the single day (1/365 year) on which the player's unborn
			// child is between 270 and 271 days away from birth.
			if( _faPeak < 0f && 270f/365f <= -_faPeak && -_faPeak < 271f/365f ) { //妊娠が判明する時期
				TextBoxLog.writeLine( data[mother].name + " が妊娠している事がわかった。" );
				MessageBox.Show( data[mother].name + " が妊娠している事がわかりました。",
					"妊娠",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information );
			}
		}
		// The birthday bumps age. When age reaches 0 the child is born at the mother's position,
		// which requires the mother's slot to still exist. A family child born outside the home
		// city joins the player's party. Births related to the player open a naming dialog.
		if( month == Game.month && day == Game.day ) { //誕生日
			age++;
			if( age == 0 ) { //新生児誕生
				Character _character = data[mother];
				point = _character.point;
				if( data[id].checkFamily() && City.getID( point ) != Home.cityID ) {
					//家族はホームにしか生まれない
					leader = data[Game.player].id;
				}
				if(leader == data[Game.player].id
				 || spouse == data[Game.player].id
				 || father == data[Game.player].id
				 || mother == data[Game.player].id ) {
					TextBoxLog.writeLine( _character.name + " の子供が生まれた。" );
					MessageBox.Show( _character.name + " の子供が生まれました。",
						"出産",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information );
					new FormNameEntry( this ).ShowDialog();
				}
			} else {
				if(leader == data[Game.player].id
				 || spouse == data[Game.player].id
				 || father == data[Game.player].id
				 || mother == data[Game.player].id ) {
					TextBoxLog.writeLine( name + " は誕生日を向かえ、" + age + "歳になった。" );
				}
			}
		}
		// Sleep.sleep can remove this character, hence the null check right after it.
		Sleep.sleep( id );
		if( data[id] == null ) return;
		if( age < 0 ) {
			muscle = 0; fat = 25.0f; life = getFullPower();
		} else {
			int _unborn = getUnborn();
			// Miscarriage risk for a pregnant mother. Example: an unborn getFAge of -0.5 gives
			// _faUnborn ≈ 0.333 against _riskEnd ≈ 0.658, so the threatened damage is about 0.37 ×
			// getFullPower. If life is no more than that, or wound is close enough to full power,
			// the unborn is removed. The risk reaches zero 240 days in.
			if( 0 <= _unborn ) { //お腹の中に新生児がいる
				Character _character = data[_unborn];
				// Time since conception: the unborn is due ten months after it, at age 0.
				float _faUnborn = 10.0f/12.0f + _character.getFAge();
				float _riskEnd = 240.0f/365.0f;
				if( _faUnborn < _riskEnd ) {
					float _damage = getFullPower() * 0.75f * ( 1.0f - _faUnborn / _riskEnd );
					if( life <= _damage || getFullPower() -_damage <= wound ) { //流産
						clear( _unborn );
						if( this == data[Game.player] || id == data[Game.player].spouse )
							MessageBox.Show( name + " が流産しました…",
								"流産",
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning );
					}
				}
			}
		}
		// Daily decay of muscle and skill abilities. Over 365 days the factor is about 0.964.
		float _baseline = 0.9999f;
		muscle *= _baseline;
		for( int i=0; i<skills.len; i++ ) skills[i].ability *= _baseline;
		// A family member at home moves friend 1% of the gap toward the player's charm per day, or
		// 2% if the player has not acted that day.
		if( id != Game.player && 0 <= Home.grade[0]
		 && data[id].checkFamily() && 0 <= City.getID( data[Game.player].point )
		 && Sleep.playerSleep == Sleep.enumType.home ) {//主人公に対して
			float _d = 1;
			if( !data[Game.player].command ) _d = 2;
			friend += (data[Game.player].skills[Skill.enumType.charm].ability - friend ) / 100f * _d;
		}
		float _fa = getFAge();
		// Childhood growth. Charm and wisdom move toward their potentials and muscle toward 25.
		// The rate is 1/6570 of the gap per day at age 0 and falls linearly to 0 at 18.
		if( 0.0 <= _fa && _fa < 18.0 ) {
			float _r = ( 1f - _fa / 18f ) / 6570f;
			Skill _charm = skills[Skill.enumType.charm];
			_charm.ability += ( _charm.potential - _charm.ability ) * _r;
			Skill _wisdom = skills[Skill.enumType.wisdom];
			_wisdom.ability += ( _wisdom.potential - _wisdom.ability ) * _r;
			muscle += ( 25.0f - muscle ) * _r;
		}
		if( getFullPower() < life ) life = getFullPower();
		if( life < 0 ) life = 0;
		// Wounds heal by 1 per day, capped at full power. A recovery message is logged only for
		// members of the player's party.
		if( 0 < wound ) {
			float _prevWound = wound;
			wound--;
			if( getFullPower() < wound ) wound = getFullPower();
			if( leader == Game.player && 0 < _prevWound && wound <= 0 ) {
				wound = 0;
				if( leader == Game.player )
					TextBoxLog.writeLine( name + " の怪我は全快した。" );
			}
		}
		// Full speed below 25 means death from old age. checkLive then fails, because it needs
		// speed above 25.
		if( getFullSpeed() < 25 ) { //老衰
			life = 0;
			if( leader == data[Game.player].leader ) {
				TextBoxLog.writeLine( name + " は老衰で死亡した。" );
				MessageBox.Show( name + " は老衰の為死亡しました…",
					"老衰",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning );
			}
		}
		// On death, wound is capped, life and mental are zeroed, and the game ends if this is the
		// player.
		if( !checkLive() ) {//死亡
			if( getFullPower() <= wound ) wound = getFullPower();
			life = mental = 0;
			if( this == data[Game.player] ) Game.die();
		}
	} //１日加算
	/// <summary>
	/// Advances every occupied slot, then clears everyone's turn flag. Last, it removes dead
	/// characters outside the player's party whose party has fewer than two living members; clear
	/// returns any followers to self-leadership.
	/// </summary>
	public static void advanceDayAll() {
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null ) _character.advanceDay();
			if( data[Game.player] == null ) return; // the player died with no heir: the game is over
		}
		for( int i=0; i<data.len; i++ ) if( data[i] != null )
			data[i].command = false;
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null && _character.leader != Game.player && !_character.checkLive()
			&& 	_character.getLiveMemberLen() < 2 )//パーティー解散による削除
				clear( i );
		}
	} //すべてのキャラクタの１日加算

	public string getTribeName() {
		return getTribeName( tribe );
	}
	public static string getTribeName( enumTribe _tribe ) {
		switch( _tribe ) {
		case enumTribe.human: return "人間";
		case enumTribe.hobbit: return "ホビット";
		case enumTribe.dwarf: return "ドワーフ";
		case enumTribe.elf: return "エルフ";
		case enumTribe.goblin: return "ゴブリン";
		case enumTribe.orc: return "オーク";
		case enumTribe.troll: return "トロル";
		case enumTribe.balrog: return "バルログ";
		default: return "不明";
		}
	}

	public static string getSexName( sexType _sex ) {
		switch( _sex ) {
			case sexType.male: return "男";
			case sexType.female: return "女";
			default: return "?";
		}
	}

	/// <summary>
	/// Returns a kinship label relative to the player, checking self, then spouse, then the
	/// player's child, then the player's parent. Returns an empty string when none applies.
	/// </summary>
	public string getBloodStr() {
		if( this == data[Game.player] ) return "自分";
		if( spouse == data[Game.player].id ) { //主人公の配偶者
			if( sex == Character.sexType.female ) return "妻";
			else if( sex == Character.sexType.male ) return "夫";
		}
		if( father == data[Game.player].id || mother == data[Game.player].id ) { //主人公の子供
			if( sex == Character.sexType.male ) return "息子";
			else if( sex == Character.sexType.female ) return "娘";
		}
		if( data[Game.player].father == id ) return "父"; //主人公の親
		if( data[Game.player].mother == id ) return "母";
		return "";
	}
	/// <summary>
	/// Falls back to a party-member label when this character shares the player's leader.
	/// </summary>
	public string getRelationStr() {
		string _str = getBloodStr();
		if( _str != "" ) return _str;
		if( leader == data[Game.player].leader ) return "メンバ"; //主人公が指揮者
		return "";
	}

	/// <summary>
	/// v = (√10·r)^2 lies in [0,10) and is skewed toward 0. The result is either 100+2v (100..120)
	/// or 100-1.5v (85..100). Example: r = 0.5 gives v = 2.5, so 105 or 96.25.
	/// </summary>
	public static float getRandHeightRate() {
		float _value
			= (float)Math.Pow( Math.Sqrt( 10.0 ) * App.rand.NextDouble(), 2 );
		return App.rand.Next( 2 ) == 0
			? 100.0f + _value * 2.0f
			: 100.0f - _value * 1.5f;
	}

	/// <summary>
	/// Non-monsters get red 255, green 127..190, and blue from half to three quarters of green.
	/// Goblins, orcs and trolls get red 80..95, green 96..111 and blue 112..127. Balrogs get red
	/// 96..127, green 32..39 and blue 16..23. Other tribes get a default Color.
	/// </summary>
	public static Color getRandSkinColor( enumTribe _tribe ) {
		Color _color = new Color();
		switch( _tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf: {
				int _r = 255;
				int _g = App.rand.Next( _r/2, _r *3/4 );
				int _b = App.rand.Next( _g/2, _g *3/4 );
				_color = Color.FromArgb( _r, _g, _b );
			} break;
		case enumTribe.goblin:
		case enumTribe.orc:
		case enumTribe.troll:
			_color = Color.FromArgb( App.rand.Next( 80, 96 ),
									 App.rand.Next( 96, 112 ),
									 App.rand.Next( 112, 128 ) );
			break;
		case enumTribe.balrog: {
				_color = Color.FromArgb( App.rand.Next( 80+16, 128 ),
										 App.rand.Next( 32, 40 ),
										 App.rand.Next( 16, 24 ) ); }
			break;
		}
		return _color;
	}

	/// <summary>
	/// Non-monsters get random red, green and blue, each 32..191. Goblins, orcs and trolls share
	/// one fixed color and balrogs another.
	/// </summary>
	public static Color getRandClothColor( enumTribe _tribe ) {
		Color _color = new Color();
		switch( _tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf: {
				_color = Color.FromArgb( App.rand.Next( 32, 192 ), App.rand.Next( 32, 192 ), App.rand.Next( 32, 192 ) );
			} break;
		case enumTribe.goblin:
		case enumTribe.orc:
		case enumTribe.troll:
			_color = Color.FromArgb( 64, 32, 0 );
			break;
		case enumTribe.balrog: {
				_color = Color.FromArgb( 32, 32, 32 );
			} break;
		}
		return _color;
	}

	/// <summary>
	/// Each channel is rolled from the one before it. Example: red 200 gives green 150..199, and
	/// green 160 then gives blue 80..119. Red is at least 64, so every range stays non-empty.
	/// </summary>
	public static Color getRandHairColor() {
		Color _color = Color.FromArgb( App.rand.Next( 64, 256 ), 0, 0 );
		_color = Color.FromArgb( _color.R, App.rand.Next( _color.R * 3/4, _color.R ), 0 );
		_color = Color.FromArgb( _color.R, _color.G, App.rand.Next( _color.G / 2, _color.G * 3/4 ) );
		return _color;
	}

	/// <summary>
	/// Returns the first character whose mother is this one and whose age is negative, or -1 if
	/// there is none.
	/// </summary>
	public int getUnborn() { //胎児のＩＤを返す
		for( int i=0; i<data.len; i++ ) {
			Character _c = data[i];
			if( _c != null && _c.mother == id && _c.age < 0 ) return _c.id;
		}
		return -1;
	}

	/// <summary>
	/// Monsters are always fighters. Full speed below 50 or full power below 5 gives none. Dwarves
	/// are fighters. Elves are mages when magery potential beats archery, otherwise archers.
	/// Everyone else is an archer when archery potential beats fight, otherwise a fighter. Ties go
	/// to archer for elves and to fighter for the rest.
	/// </summary>
	public enumType getType() {
		if( checkMonster() ) return enumType.fighter;
		if( getFullSpeed() < 50 || getFullPower() < 5 ) return enumType.none;
		switch( tribe ) {
		case enumTribe.dwarf: return enumType.fighter;
		case enumTribe.elf:
			if( skills[Skill.enumType.archery].potential < skills[Skill.enumType.magery].potential )
				return enumType.mage;
			return enumType.archer;
		default:
			if( skills[Skill.enumType.fight].potential < skills[Skill.enumType.archery].potential )
				return enumType.archer;
			return enumType.fighter;
		}
	} //先天的な適性

	public bool checkMonster() {
		switch( tribe ) {
		case enumTribe.human:
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.elf:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Alive means all three hold: life above 0, wound below full power, and full speed above 25.
	/// </summary>
	public bool checkLive() {
		if( 0 < life && wound < getFullPower() && 25 < getFullSpeed() ) return true;
		return false;
	}

	/// <summary>
	/// Adds the days elapsed since the last birthday, divided by 365, to age. The first branch
	/// handles a birthday later in the year than today, so the count starts from last year's
	/// birthday. Example, if dayMax gives 30 for November and 31 for December and January: a
	/// birthday of 10 November viewed on 5 February counts 20+31+31+4 = 86 days, so the result is
	/// age + 86/365.
	/// </summary>
	public float getFAge() {
		int _month = 0;
		if( Game.month < month ) {
			_month += Game.dayMax[month] -day;
			if( month < 12 )
				for( int i=month +1; i<=12; i++ ) _month += Game.dayMax[i];
			if( 1 < Game.month )
				for( int i=1; i<Game.month; i++ ) _month += Game.dayMax[i];
			_month += Game.day -1;
		} else if( month < Game.month ) {
			_month += Game.dayMax[month] -day;
			if( month < Game.month -1 )
				for( int i=month +1; i<Game.month; i++ ) _month += Game.dayMax[i];
			_month += Game.day -1;
		} else if( month == Game.month ) {
			if( day < Game.day ) _month = Game.day - day;
			else if( Game.day <= day ) _month = ( 365 - ( day - Game.day ) );
		}
		return age + ( _month / 365.0f );
	}

	/// <summary>
	/// True for the player, for either side of a spouse link, for the player's children and for the
	/// player's parents.
	/// </summary>
	public bool checkFamily() {
		Character player = data[Game.player];
		if( data[Game.player] == null ) return false;
		if( id == player.id || spouse == player.id || player.spouse == id
		 || father == player.id || mother == player.id
		 || player.father == id || player.mother == id ) 
			return true;
		return false;
	}

	/// <summary>
	/// Retiring shares the speed-50 threshold at which getType returns none.
	/// </summary>
	public bool checkRetire() {//指揮官が引退するか
		if( getFullSpeed() < 50f ) return true;
		return false;
	}


	/// <summary>
	/// Dead first. Then, if wounded, one of four bands by wound/fullPower (e.g. 0.3 is the second
	/// band). Otherwise one of five bands by life/fullPower.
	/// </summary>
	public string getStatus() {
		if( !checkLive() ) return "死亡";
		float _wound = wound /getFullPower();
		if( 0f < _wound ) {
			if( _wound < 0.25f ) return "軽傷";
			if( _wound < 0.50f ) return "怪我";
			if( _wound < 0.75f ) return "重傷";
			return "重態";
		}
		float _life = life /getFullPower();
		if( 0.900f <= _life ) return "健康";
		if( 0.750f <= _life ) return "普通";
		if( 0.500f <= _life ) return "疲労";
		if( 0.250f <= _life ) return "過労";
		return "瀕死";
	}

	/// <summary>
	/// The base height by tribe and sex is scaled by heightRate. Before birth, height grows
	/// linearly from 0 to 40·heightRate/100 over 270 days. Then it rises along sin(age/peakAge·π/2)
	/// to full height. Example: a human male at rate 100 and age 9 gives 40 + 130·0.707 ≈ 132.
	/// </summary>
	public float getHeight() {
		float _height;
		switch( tribe ) {
		case enumTribe.hobbit:
		case enumTribe.dwarf:
		case enumTribe.goblin:
			_height = ( sex == sexType.male ) ? 120f : 110f;
			break;
		case enumTribe.troll:
		case enumTribe.balrog:
			_height = ( sex == sexType.male ) ? 250f : 225f;
			break;
		default:
			_height = ( sex == sexType.male ) ? 170f : 160f;
			break;
		}
		_height *= heightRate / 100;
		float _faAge = getFAge();
		if( _faAge < 0f ) {
			float _faPeak = 270.0f/365.0f; //おなかの中にいる期間
			return 40f * ( _faPeak + _faAge ) / _faPeak * heightRate / 100;
		} else if( _faAge < Character.peakAge ) {
			float _h = 40f * heightRate / 100;
			_height = _h + ( _height - _h ) *
				(float)Math.Cos( ( -Math.PI / 2.0 ) + ( _faAge ) / Character.peakAge * Math.PI / 2.0 );
		}
		return _height;
	}

	/// <summary>
	/// Cubes a linear mix of height, muscle and fat. Example: 170, 50 and 25 give 4.195^3 ≈ 73.8. A
	/// pregnant character also adds the unborn child's weight, computed recursively.
	/// </summary>
	public float getWeight() {
		float _value = (float)Math.Pow(
			getHeight() * 0.021f + muscle * 0.005f + fat * 0.015f, 3 );
		int _unborn = getUnborn();
		if( 0 <= _unborn ) _value += data[_unborn].getWeight();
		return _value;
	}

	/// <summary>
	/// Product of three factors: 0.25..1 from the life fraction, 1 minus the wound fraction, and
	/// 0.75..1 from mental. Example: half life, no wound and mental 50 give 0.625 × 1 × 0.875 ≈
	/// 0.55.
	/// </summary>
	public float getConditionRate() {
		float _value = getFullPower();
		float _r = 1.0f;
		_r *= 0.25f + 0.75f * ( life / _value );
		_r *= 1.0f - ( wound / _value );
		_r *= 0.75f + 0.25f * ( mental / 100f );
		return _r;
	}

	/// <summary>
	/// Effective muscle is ×1.5 for dwarves, ×0.75 for females, and loses (age-20)% after 20. Power
	/// is weight × (0.25 + 0.75·muscle/100). Example: weight 73.8 with muscle 50 gives 73.8 × 0.625
	/// ≈ 46.1. The result depends on height, age and any unborn child, so it changes from day to
	/// day.
	/// </summary>
	public float getFullPower() {
		float _muscle = muscle; //筋肉量
		if( tribe == enumTribe.dwarf ) _muscle *= 1.5f;
		if( sex == sexType.female ) _muscle *= 0.75f; //女性
		if( 20f < getFAge() ) _muscle -= _muscle * ( getFAge() - 20 ) / 100; //年齢
		if( _muscle < 0 ) _muscle = 0;

		float _value = getWeight() * 0.25f + getWeight() *0.75f * _muscle /100;
		return _value;
	} //最大力

	public float getPower() {
		return getFullPower() * getConditionRate();
	} //力

	/// <summary>
	/// 100 plus half the fight ability, minus fat/4, muscle/10 and height/10, then reduced by
	/// (age-18)% past peakAge. Example: fight 40, fat 25, muscle 50 and height 170 give 91.75; at
	/// age 68 that is halved to about 45.9, which is below 50, so getType becomes none.
	/// </summary>
	public float getFullSpeed() {
		float _count = 100f;
		_count += skills[Skill.enumType.fight].ability / 2f;
		_count -= ( fat * 0.25f );
		_count -= muscle * 0.1f;
		_count -= getHeight() / 10f;
		if( peakAge < getFAge() ) _count -= _count * ( getFAge() - peakAge ) / 100;
		if( _count < 0 ) return 0;
		return _count;
	}
	/// <summary>
	/// Starts from full speed times condition. Armor weight is subtracted, softened by up to half
	/// for muscle 100. Weapon and shield weight are subtracted divided by power/100, so weaker
	/// characters pay more for the same item.
	/// </summary>
	public float getSpeed() {
		float _count = getFullSpeed() * getConditionRate();
		float _value = 0f;
		for( int i=0; i<6; i++ ) if( equips[i] != null ) _value += equips[i].getWeight();
		_count -= _value * ( 1.0f - muscle/100f * 0.5f );
		float _power = getFullPower();
		if( weapon != null ) _count -= weapon.getWeight() / ( _power / 100f );
		if( shield != null ) _count -= shield.getWeight() / ( _power / 100f );
		if( _count < 0 ) return 0;
		return _count;
	} //移動力
	/// <summary>
	/// Base hit is power/10. Bows scale it to 0.5..1 by archery. Wands ignore power and use magery
	/// × condition. Melee adds up to 100% for fight skill, then multiplies by (1 + weapon weight).
	/// </summary>
	public float getBeat() {
		float _value = getPower() /10f;
		if( weapon != null ) {
			switch( weapon.model ) {
			case Weapon.enumModel.bow:
				return _value * ( 0.5f + ( skills[Skill.enumType.archery].ability / 100f ) * 0.5f );
			case Weapon.enumModel.wand:
				return skills[Skill.enumType.magery].ability * getConditionRate();
			default:
				_value += _value * ( skills[Skill.enumType.fight].ability / 100 );
				return _value + ( _value * weapon.getWeight() );
			}
		}
		return _value;
	} //殴り
	/// <summary>
	/// For bows, the weapon edge, condition-scaled archery and power are each taken as fractions,
	/// and their average is returned in percent. Wands give 0. Melee multiplies the weapon edge by
	/// 1 plus power/100 × condition plus fight/100 × condition.
	/// </summary>
	public float getEdge() {
		if( weapon == null ) return 0f;
		float _r = getConditionRate();
		switch( weapon.model ) {
		case Weapon.enumModel.bow:
			return ( weapon.getEdge()/100f + ( ( skills[Skill.enumType.archery].ability/100f ) * _r ) + ( getPower()/100f ) ) * ( 100f/3f );
		case Weapon.enumModel.wand:
			return 0;
		default:
			return weapon.getEdge() * ( 1.0f + getPower()/100 * _r + ( skills[Skill.enumType.fight].ability/100 * _r ) );
		}
	} //切れ味
	public float getParry() {
		if( shield == null ) return 0;
		return shield.getParry() * ( skills[Skill.enumType.fight].ability/100 ) * getConditionRate();
	} //防御

	public float getGoodsWeight() {
		float _count = 0f;
		if( weapon != null ) _count += weapon.getWeight();
		if( shield != null ) _count += shield.getWeight();
		for( int i=0; i<6; i++ ) if( equips[i] != null ) _count += equips[i].getWeight();
		for( int i=0; i<goods.len; i++ ) {
			Goods _goods = goods[i];
			if( _goods != null ) _count += _goods.getWeight();
		}
		return _count;
	}

	public int getFoodNum() {
		int _num = 0;
		for( int i=0; i < goods.len; i++ ) {
			Goods _goods = goods[i];
			if( _goods != null && _goods.type == Goods.enumType.food )
				_num += ((Food)_goods).num;
		}
		return _num;
	}

	/// <summary>
	/// Free for the player and family. Base: 500000 × (muscle + fame + fight + wisdom)/500, plus
	/// 500000 × fame/100, times (height/170)^3. For non-monsters it is multiplied by 1.5 minus the
	/// mean of the player's fame/100, charm/100 and friend/100. Example: 430000 × 1.1667 ≈ 501666,
	/// which rounds up to 510000.
	/// </summary>
	public int getSalary() {
		if( id == data[Game.player].id || checkFamily() ) return 0;
		float _salary
			= ( ( 500000f 
					* ( muscle
					  + fame
					  + skills[Skill.enumType.fight].ability
					  + skills[Skill.enumType.wisdom].ability )
					/ 500f )
			  + ( 500000f * ( fame / 100f ) ) )
			* (float)Math.Pow( getHeight() / 170, 3 );
		if( !checkMonster() )
			_salary *= 1.5f - ( ( data[Game.player].fame / 100f ) + ( data[Game.player]
			.skills[Skill.enumType.charm].ability / 100f ) + (friend / 100) ) / 3f;
		int _price = (int)_salary;
		// Rounds up to the next step of 10000, 1000 or 100 depending on size. Example: 123456
		// becomes 130000, and 5000 becomes 5100.
		if( 100000 < _price ) _price = ( ( _price / 10000 ) +1 ) * 10000;
		else if( 10000 < _price ) _price = ( ( _price / 1000 ) +1 ) * 1000;
		else _price = ( ( _price / 100 ) +1 ) * 100;
		return _price;
	}

	/// <summary>
	/// Only sea squares block movement.
	/// </summary>
	private bool checkCanMove( int _x, int _y ) {
		if( Map.map[_x,_y] == Map.enumSquare.sea ) return false;
		return true;
	}

	/// <summary>
	/// Moves one square toward targetPoint. The move is straight when point and target share an
	/// axis and diagonal otherwise, with two neighbouring fallbacks if the preferred square is sea.
	/// The character stays put when all three are blocked or it is already at the target.
	/// </summary>
	public Point getNextPoint() {
		Point _point = point;
		if( targetPoint.X < point.X && point.Y == targetPoint.Y ) {
			if( checkCanMove( point.X -1, point.Y ) )
				_point = new Point( point.X -1, point.Y );
			else if( checkCanMove( point.X -1, point.Y -1 ) )
				_point = new Point( point.X -1, point.Y -1 );
			else if( checkCanMove( point.X -1, point.Y +1 ) )
				_point = new Point( point.X -1, point.Y +1 );
		}
		else if( point.X < targetPoint.X && point.Y == targetPoint.Y ) {
			if( checkCanMove( point.X +1, point.Y ) )
				_point = new Point( point.X +1, point.Y );
			else if( checkCanMove( point.X +1, point.Y -1 ) )
				_point = new Point( point.X +1, point.Y -1 );
			else if( checkCanMove( point.X +1, point.Y +1 ) )
				_point = new Point( point.X +1, point.Y +1 );
		}
		else if( targetPoint.Y < point.Y && point.X == targetPoint.X ) {
			if( checkCanMove( point.X, point.Y -1 ) )
				_point = new Point( point.X, point.Y -1 );
			else if( checkCanMove( point.X -1, point.Y -1 ) )
				_point = new Point( point.X -1, point.Y -1 );
			else if( checkCanMove( point.X +1, point.Y -1 ) )
				_point = new Point( point.X +1, point.Y -1 );
		}
		else if(  point.Y < targetPoint.Y && point.X == targetPoint.X ) {
			if( checkCanMove( point.X, point.Y +1 ) )
				_point = new Point( point.X, point.Y +1 );
			else if( checkCanMove( point.X -1, point.Y +1 ) )
				_point = new Point( point.X -1, point.Y +1 );
			else if( checkCanMove( point.X +1, point.Y +1 ) )
				_point = new Point( point.X +1, point.Y +1 );
		}
		else if( targetPoint.X < point.X && targetPoint.Y < point.Y ) {
			if( checkCanMove( point.X -1, point.Y -1 ) )
				_point = new Point( point.X -1, point.Y -1 );
			else if( checkCanMove( point.X -1, point.Y ) )
				_point = new Point( point.X -1, point.Y );
			else if( checkCanMove( point.X, point.Y -1 ) )
				_point = new Point( point.X, point.Y -1 );
		}
		else if( point.X < targetPoint.X && targetPoint.Y < point.Y ) {
			if( checkCanMove( point.X +1, point.Y -1 ) )
				_point = new Point( point.X +1, point.Y -1 );
			else if( checkCanMove( point.X, point.Y -1 ) )
				_point = new Point( point.X, point.Y -1 );
			else if( checkCanMove( point.X +1, point.Y ) )
				_point = new Point( point.X +1, point.Y );
		}
		else if( targetPoint.X < point.X && point.Y < targetPoint.Y ) {
			if( checkCanMove( point.X -1, point.Y +1 ) )
				_point = new Point( point.X -1, point.Y +1 );
			else if( checkCanMove( point.X, point.Y +1 ) )
				_point = new Point( point.X, point.Y +1 );
			else if( checkCanMove( point.X -1, point.Y ) )
				_point = new Point( point.X -1, point.Y );
		}
		else if( point.X < targetPoint.X && point.Y < targetPoint.Y ) {
			if( checkCanMove( point.X +1, point.Y +1 ) )
				_point = new Point( point.X +1, point.Y +1 );
			else if( checkCanMove( point.X +1, point.Y ) )
				_point = new Point( point.X +1, point.Y );
			else if( checkCanMove( point.X, point.Y +1 ) )
				_point = new Point( point.X, point.Y +1 );
		}
		return _point;
	} //次の位置を返す

	/// <summary>
	/// Counts everyone sharing this character's leader, including itself and dead members.
	/// </summary>
	public int getMemberCount() {
		int _num = 0;
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null && _character.leader == leader ) _num++;
		}
		return _num;
	} // パーティーメンバ数
	public int getLiveMemberLen() {
		int _num = 0;
		for( int i=0; i<data.len; i++ ) {
			Character _character = data[i];
			if( _character != null && _character.leader == leader && _character.checkLive() )
				_num++;
		}
		return _num;
	} // 生存パーティーメンバ数


	/// <summary>
	/// Sums the cubes of fame, remaining years to 100, normalized height, muscle and every skill's
	/// potential and ability, plus money and gear prices. Hobbits and goblins get ×0.75, trolls and
	/// balrogs ×2, and females a further ×0.75. The result is truncated to a whole number.
	/// </summary>
	public float getPoint() {//得点
		float _point = 0;
		_point += (float)Math.Pow( (double)fame, 3.0 );
		_point += money;
		_point += (float)Math.Pow( (double)( 100.0 - getFAge() ), 3.0 );
		_point += (float)Math.Pow( (double)( ( heightRate - heightRateMin ) / ( heightRateMax - heightRateMin ) * 100 ), 3.0 );
		_point += (float)Math.Pow( (double)muscle, 3.0 );
		Skill.Collection _skills = skills;
		for( int i=0; i<_skills.len; i++ ) {
			_point += (float)Math.Pow( (double)_skills[i].potential, 3.0 );
			_point += (float)Math.Pow( (double)_skills[i].ability, 3.0 );
		}
		if( weapon != null ) _point += weapon.getPrice();
		if( shield != null ) _point += shield.getPrice();
		for( int i=0; i < equips.Length; i++ )
			if( equips[i] != null ) _point += equips[i].getPrice();
		switch( tribe ) {
		case enumTribe.hobbit:
		case enumTribe.goblin:
			_point *= 0.75f;
			break;
		case enumTribe.troll:
		case enumTribe.balrog:
			_point *= 2.0f;
			break;
		}
		if( sex == sexType.female ) _point *= 0.75f;
		return (int)_point;
	}

	/// <summary>
	/// Asks for confirmation only when a salary is due, and returns false on No or Cancel. It moves
	/// the salary from the player to the character, makes the character follow the player, and
	/// returns the text through _message.
	/// </summary>
	public static bool join( int _id, ref string _message ) {
		Character c = data[_id];
		int _salary = c.getSalary();
		if( 0 < _salary )
			if( MessageBox.Show(  "契約金、月給は " + Util.lToString( _salary ) + "G です。\n"
								+ c.name + " を雇用しますか？",
				c.name + " - 雇用",
				MessageBoxButtons.YesNoCancel,
				MessageBoxIcon.Question )
			!= DialogResult.Yes ) return false;
		data[Game.player].money -= _salary;
		c.money += _salary;
		c.leader = data[Game.player].id;
		FormBase.update();
		_message = c.name + " を雇用しました。";
		TextBoxLog.writeLine( c.name + " を雇用した。" );
		if( 0 < _salary ) {
			TextBoxLog.writeLine( "契約金 " + Util.lToString( _salary ) + "G を支払った。" );
			_message = _message + "契約金 " + Util.lToString( _salary ) + "G を支払いました。";
			MessageBox.Show( _message,
				c.name + " - 契約",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information );
		}
		return true;
	} //雇用

	/// <summary>
	/// Confirmation is skipped when the salary is 0. No money changes hands; the character simply
	/// leads itself again.
	/// </summary>
	public static bool part( int _id, ref string _message ) {
		Character c = data[_id];
		int _salary = c.getSalary();
		if( 0 < _salary )
			if( MessageBox.Show( c.name + " を解雇しますか？",
				"解雇",
				MessageBoxButtons.YesNoCancel,
				MessageBoxIcon.Question )
			!= DialogResult.Yes ) return false;
		c.leader = c.id;
		FormBase.update();
		TextBoxLog.writeLine( c.name + " を解雇した。" );
		_message = c.name + " を解雇しました。";
		if( 0 < _salary )
			MessageBox.Show( _message,
				c.name + " - 解雇",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information );
		return true;
	} //解雇

	/// <summary>
	/// Moves wisdom 1% of the gap toward its potential, and charm too when in a party of more than
	/// one. A follower of the player moves friend 1% of the gap toward the player's charm. Finally
	/// it marks the character as having acted this turn.
	/// </summary>
	public void adventure() {
		Skill skill = skills[Skill.enumType.wisdom];
		float _upper = ( skill.potential - skill.ability ) / 100f;
		skill.ability += _upper;
		if( leader == Game.player )
			TextBoxLog.writeLine( name + " の" + Skill.names[0] + "が"
				+ Util.rateToAdjective( _upper ) + "上がった。" );
		if( 1 < getMemberCount() ) {
			Skill _charm = skills[Skill.enumType.charm];
			float _charmUpper = ( _charm.potential - _charm.ability ) / 100f;
			_charm.ability += _charmUpper;
			if( leader == data[Game.player].leader )
				TextBoxLog.writeLine( name + " の" + Skill.names[1] + "が"
					+ Util.rateToAdjective( _charmUpper ) + "上がった。" );
		}
		if( id != Game.player && leader == Game.player ) { //主人公の連れ歩きで歩かせた場合
			float _charm = data[Game.player].skills[Skill.enumType.charm].ability;
			float _value = ( _charm - friend ) / 100;
			string _tmp;
			if( leader == Game.player && _value != 0f ) {
				_tmp = name + " との仲が" + Util.rateToAdjective( _value );
				if( 0f < _value ) _tmp += "良くなった。"; else _tmp += "悪くなった。";
				TextBoxLog.writeLine( _tmp );
			}
			friend += _value;
		}
		command = true;

	}

}
