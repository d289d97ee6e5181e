/*
 * Saves and loads the whole game state as one binary file, and checks the product key at startup.
 * save(string) writes a header string, the version, then the game date and player, the map,
 * cities, dungeons, characters, home and log text in that order. open(string) reads the same
 * fields back in the same order into the static game objects, so the two methods must be changed
 * together. Item slots go through paired write and read helpers for weapons, shields, equips and
 * goods collections. The parameterless save and open overloads only pick a path with a file dialog
 * and then call the string overloads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

public class File
{
	/// <summary>
	/// File name without its directory; starts empty, is set after a successful save or open, and
	/// save() offers it as the suggested name.
	/// </summary>
	public static string name = "";
	/// <summary>
	/// Full path of the last file saved or opened, assigned only after the operation succeeds.
	/// </summary>
	public static string fullName = "";
	/// <summary>
	/// Written right after the header string; open rejects any file whose stored value differs, so
	/// changing this makes earlier saves unreadable.
	/// </summary>
	public const int version = 20051214;
	public const string ext = "ff";
	/// <summary>
	/// Expands to "save files (*.ff)|*.ff|All files (*.*)|*.*" and is shared by the save and open
	/// dialogs.
	/// </summary>
	private static string filter = String.Format("save files (*.{0})|*.{0}|All files (*.*)|*.*", ext);
	public const string defaultName = "無題.ff";

	/// <summary>
	/// Shows the exception text in a modal error box; every save and load method in this class
	/// catches its own exception, reports it here and returns false.
	/// </summary>
	private static void message(Exception e)
	{
		MessageBox.Show(e.Message, "セーブデータ読み込みエラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
	}

	/// <summary>
	/// Sets App.registered when the file at App.productKeyPath holds exactly the expected key text;
	/// if it is still false afterwards, the registration form is shown modally.
	/// </summary>
	public static void checkPrductKey()
	{
		try
		{
			using (StreamReader reader = new StreamReader(App.productKeyPath))
			{
				// ReadToEnd compares the whole file content, so a trailing newline or extra spaces
				// make the comparison fail.
				if (reader.ReadToEnd() == "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX")
				{
					App.registered = true;
				}
			}
		}
		catch
		{
		}

		// A missing or unreadable key file is swallowed by the empty catch and leaves
		// App.registered unchanged, so the form appears whenever the flag is still false, whatever
		// the cause.
		if (!App.registered)
		{
			FormRegister fr = new FormRegister();
			fr.ShowDialog();
		}
	}

	/* 保存 */

	private static bool writeWeapon(BinaryWriter _bw, Weapon _w)
	{
		// A null weapon is written as the single int -1 with no further fields; otherwise model,
		// material and quality follow, and readWeapon reads material and quality only when the
		// model it reads is not none.
		try
		{
			if (_w == null)
			{
				_bw.Write(-1);
			}
			else
			{
				_bw.Write((int)_w.model);
				_bw.Write((int)_w.material);
				_bw.Write(_w.quality);
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Same layout as writeWeapon: -1 for null, otherwise model, material and quality.
	/// </summary>
	private static bool writeShield(BinaryWriter _bw, Shield _s)
	{
		try
		{
			if (_s == null)
			{
				_bw.Write(-1);
			}
			else
			{
				_bw.Write((int)_s.model);
				_bw.Write((int)_s.material);
				_bw.Write(_s.quality);
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Like writeWeapon but with the part between model and material, four fields in all, the order
	/// readEquip reads them.
	/// </summary>
	private static bool writeEquip(BinaryWriter _bw, Equip _e)
	{
		try
		{
			if (_e == null)
			{
				_bw.Write(-1);
			}
			else
			{
				_bw.Write((int)_e.model);
				_bw.Write((int)_e.part);
				_bw.Write((int)_e.material);
				_bw.Write(_e.quality);
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Writes the collection's count, then for each non-null slot its index, its type and that
	/// type's fields. The reader loops exactly count times and puts each entry back at its saved
	/// index, so count must equal the number of non-null slots. Example: slots 0 and 3 filled in a
	/// collection of length 5 give count 2, then an entry for index 0 and one for index 3.
	/// </summary>
	private static bool writeGoodsCollection(BinaryWriter _bw, Goods.Collection _goods)
	{
		try
		{
			int num;
			_bw.Write(num = _goods.count);

			// An empty collection is stored as the count alone; no slots are scanned.
			if (num < 1)
			{
				return true;
			}

			for (int i = 0; i < _goods.len; i++)
			{
				Goods goods = _goods[i];

				if (goods != null)
				{
					_bw.Write(i);

					_bw.Write((int)goods.type);

					// A type without a case here writes only its index and type;
					// readGoodsCollection likewise reads nothing more for it, which keeps the
					// stream aligned.
					switch(goods.type)
					{
						case Goods.enumType.weapon :
							writeWeapon(_bw, (Weapon)goods);
							break;
		
						case Goods.enumType.shield :
							writeShield(_bw, (Shield)goods);
							break;

						case Goods.enumType.equip :
							writeEquip(_bw, (Equip)goods);
							break;

						// Material, weight and quality, the order in which the reader passes them
						// to the Mine constructor.
						case Goods.enumType.mine :
							_bw.Write((int)((Mine)goods).material);
							_bw.Write(((Mine)goods).weight);
							_bw.Write(((Mine)goods).quality);
							break;

						case Goods.enumType.ingot :
							_bw.Write((int)((Ingot)goods).material);
							_bw.Write(((Ingot)goods).weight);
							break;

						case Goods.enumType.food :
							_bw.Write(((Food)goods).num);
							break;

						// Tribe as int, weight, then price; the reader reads them as int, single
						// and int, so those types must stay in step.
						case Goods.enumType.head :
							_bw.Write((int)((Head)goods).tribe);
							_bw.Write(((Head)goods).weight);
							_bw.Write(((Head)goods).price);
							break;
					}
				}
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Writes the full game state to _fileName; FileMode.Create replaces any existing file. name
	/// and fullName are updated only after the using block has closed the stream, so a thrown
	/// exception or a helper returning false leaves them unchanged.
	/// </summary>
	public static bool save(string _fileName)
	{
		try
		{
			// BinaryWriter writes each value in the size of its type and strings with a length
			// prefix, so every field here must match the Read call for it in open.
			using( BinaryWriter bw = new BinaryWriter(new FileStream(_fileName, FileMode.Create)) )
			{
				// ファイル判別用文字列
				bw.Write("Freedom Fantasy");

				// バージョン
				bw.Write(version);

				// ゲーム情報
				bw.Write(Game.year);
				bw.Write(Game.month);
				bw.Write(Game.day);
				bw.Write(Game.player);

				// マップ情報
				bw.Write(Map.size.Width);				
				bw.Write(Map.size.Height);
				// Cells go row by row, y outer and x inner, the same order open fills Map.map;
				// each cell stores the id of the square its map value indexes in Map.squares.
				for (int y = 0; y < Map.size.Height; y++)
				{
					for (int x = 0; x < Map.size.Width; x++)
					{
						bw.Write(Map.squares[Map.map[x, y]].id);
					}
				}
				
				// 都市情報
				bw.Write(City.data.count);				
				// Each non-null city is written as its slot index followed by its data, so open
				// restores it at the same index.
				if (0 < City.data.count)
				{
					for (int i = 0; i < City.data.len; i++)
					{
						City city = City.data[i];
						if (city != null)
						{
							bw.Write(i);
							bw.Write(city.name);
							bw.Write(city.point.X);
							bw.Write(city.point.Y);
							bw.Write((int)city.tribe);
							bw.Write(city.command);
							
							// Exactly two shop goods collections per city; open reads two back in
							// the same order.
							for (int j = 0; j < 2; j++)
							{
								if (!writeGoodsCollection(bw, city.shop[j].goods)) return false;
							}
						}
					}
				}

				// ダンジョン情報
				bw.Write(Dungeon.data.count);				
				if (0 < Dungeon.data.count)
				{
					for (int i = 0; i < Dungeon.data.len; i++)
					{
						Dungeon dungeon = Dungeon.data[i];
						if (dungeon != null)
						{
							bw.Write(i);
							bw.Write(dungeon.name);
							bw.Write(dungeon.point.X);
							bw.Write(dungeon.point.Y);
							bw.Write(dungeon.clear);
							// The floor count comes first so open can size its array; only each
							// floor's colour is stored, as an ARGB int.
							bw.Write(dungeon.floor.Length);

							if (0 < dungeon.floor.Length)
							{
								for (int j = 0; j < dungeon.floor.Length; j++)
								{
									Dungeon.Floor floor = Dungeon.data[i].floor[j];

									bw.Write(floor.color.ToArgb());
								}
							}
						}
					}
				}

				// 人物情報
				bw.Write(Character.data.count);
				if (0 < Character.data.count)
				{
					for (int i = 0; i < Character.data.len; i++)
					{
						Character character = Character.data[i];

						if (character != null)
						{
							// The character's own id, not the loop index, is written as the key;
							// open uses it both as the slot index and as the constructor argument.
							bw.Write(character.id);
							bw.Write(character.name);
							bw.Write(character.leader);
							bw.Write(character.fame);
							bw.Write(character.money);
							bw.Write(character.month);
							bw.Write(character.day);
							bw.Write((int)character.tribe);
							bw.Write((int)character.sex);
							bw.Write(character.age);
							bw.Write(character.heightRate);
							bw.Write(character.muscle);
							bw.Write(character.fat);
							bw.Write(character.life);
							bw.Write(character.mental);
							bw.Write(character.wound);
							bw.Write((int)character.hair);
							bw.Write((int)character.mustache);
							bw.Write(character.spouse);
							bw.Write(character.father);
							bw.Write(character.mother);
							bw.Write(character.friend);

							// No skill count is stored: open builds a new Skill.Collection and
							// reads its len pairs, so that length must be the same when saving and
							// when loading.
							for (int j = 0; j < character.skills.len; j++)
							{
								bw.Write(character.skills[j].ability);
								bw.Write(character.skills[j].potential);
							}
			
							if (!writeWeapon(bw, character.weapon)) return false;
							if (!writeShield(bw, character.shield)) return false;
			
							// No equip count is stored either; open reads as many equips as a
							// newly constructed Character has slots.
							for (int j = 0; j < character.equips.Length; j++)
							{
								if (!writeEquip(bw, character.equips[j])) return false;
							}

							bw.Write(character.skinColor.ToArgb());
							bw.Write(character.hairColor.ToArgb());
							bw.Write(character.clothColor.ToArgb());

							if (!writeGoodsCollection(bw, character.goods)) return false;
							
							bw.Write(character.point.X);
							bw.Write(character.point.Y);
							bw.Write(character.targetPoint.X);
							bw.Write(character.targetPoint.Y);
							bw.Write(character.depth);
							bw.Write(character.command);
						}
					}
				}

				// Home section: city, shop goods, warehouse goods, money, prices, grade and day
				// pairs, then the command flag, read back by open in this order.
				bw.Write(Home.cityID);
				if (!writeGoodsCollection(bw, Home.goodsShop)) return false;
				if (!writeGoodsCollection(bw, Home.goodsWarehouse)) return false;
				bw.Write(Home.money);
				bw.Write(Home.sellPrice);
				bw.Write(Home.buyPrice);

				for (int i = 0; i < 4; i++)
				{
					bw.Write(Home.grade[i]);
					bw.Write(Home.days[i]);
				}

				bw.Write(Home.command);

				// The accumulated log text is the final field.
				bw.Write(TextBoxLog.log);
			}

			fullName = _fileName;
			// Keeps only the part after the last backslash, so "C:\games\save1.ff" gives
			// "save1.ff"; with no backslash LastIndexOf returns -1, the count becomes 0 and
			// nothing is removed.
			name = _fileName.Remove(0, _fileName.LastIndexOf("\\") + 1);
			MessageBox.Show("セーブしました。", name, MessageBoxButtons.OK, MessageBoxIcon.Information);
			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Opens a save dialog in the program's folder and forwards the chosen path to save(string); a
	/// cancelled dialog returns false without writing anything.
	/// </summary>
	public static bool save()
	{
		try
		{
			// Resets the working directory so the InitialDirectory below resolves to the startup
			// folder.
			Directory.SetCurrentDirectory(Application.StartupPath);
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.InitialDirectory = Directory.GetCurrentDirectory();
			sfd.Filter = filter;
			// Suggests the last saved or opened name, or defaultName if there is none yet.
			if (name == "")
			{
				sfd.FileName = defaultName;
			}
			else
			{
				sfd.FileName = name;
			}

			if (sfd.ShowDialog() != DialogResult.OK) return false;

			return save(sfd.FileName); 
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/* 読み込み */
	
	private static bool readWeapon(BinaryReader _br, ref Weapon _weapon)
	{
		// Reads one int as the model; only a model other than none is followed by material and
		// quality, and only then is _weapon replaced, so otherwise the caller's value is left as
		// it was.
		try
		{
			Weapon.enumModel weaponModel = (Weapon.enumModel)_br.ReadInt32();

			if (weaponModel != Weapon.enumModel.none)
			{
				_weapon = new Weapon(weaponModel, (Goods.enumMaterial)_br.ReadInt32(), _br.ReadSingle());
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Mirror of writeShield; _shield is assigned only when the model is not none.
	/// </summary>
	private static bool readShield(BinaryReader _br, ref Shield _shield)
	{
		try
		{
			Shield.enumModel shieldModel = (Shield.enumModel)_br.ReadInt32();

			if (shieldModel != Shield.enumModel.none)
			{
				_shield = new Shield(shieldModel, (Goods.enumMaterial)_br.ReadInt32(), _br.ReadSingle());
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Reads the model, then part, material and quality when the model is not none, matching
	/// writeEquip's order.
	/// </summary>
	private static bool readEquip(BinaryReader _br, ref Equip _equip)
	{
		try
		{
			Equip.enumModel equipModel = (Equip.enumModel)_br.ReadInt32();

			if (equipModel != Equip.enumModel.none)
			{
				_equip = new Equip(equipModel, (Equip.enumPart)_br.ReadInt32(), (Goods.enumMaterial)_br.ReadInt32(), _br.ReadSingle());
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Fills _goods from the layout writeGoodsCollection produces. It calls clear() first, then
	/// assigns each entry at its saved index j, so slot positions survive a save and load. A
	/// failing nested read returns false at once.
	/// </summary>
	private static bool readGoodsCollection(BinaryReader _br, ref Goods.Collection _goods)
	{
		try
		{
			_goods.clear();

			int num = _br.ReadInt32();

			// A count of zero or less reads no entries.
			if (0 < num)
			{
				for (int i = 0; i < num; i++)
				{
					int j = _br.ReadInt32();
					Goods.enumType goodsType = (Goods.enumType)_br.ReadInt32();

					// An unknown type has no case and reads nothing further, just as nothing
					// further was written for it.
					switch(goodsType)
					{
						case Goods.enumType.weapon :
							Weapon weapon = null;

							if (!readWeapon(_br, ref weapon)) return false;

							_goods[j] = weapon;
							break;

						case Goods.enumType.shield :
							Shield shield = null;
							
							if (!readShield(_br, ref shield)) return false;

							_goods[j] = shield;
							break;

						case Goods.enumType.equip :
							Equip equip = null;
							
							if (!readEquip(_br, ref equip)) return false;

							_goods[j] = equip;
							break;

						case Goods.enumType.mine :
							_goods[j] = new Mine((Goods.enumMaterial)_br.ReadInt32(), _br.ReadSingle(), _br.ReadSingle());
							break;

						case Goods.enumType.ingot :
							_goods[j] = new Ingot((Goods.enumMaterial)_br.ReadInt32(), _br.ReadSingle());
							break;

						case Goods.enumType.food :
							_goods[j] = new Food(_br.ReadInt32());
							break;

						case Goods.enumType.head :
							_goods[j] = new Head(
								(Character.enumTribe)_br.ReadInt32(),
								_br.ReadSingle(),
								_br.ReadInt32()
							);
							break;
					}
				}
			}

			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Loads a file written by save(string) into the static game objects, reading each field in the
	/// order it was written. The header string and version are checked first, and a mismatch
	/// throws, which the catch turns into an error box and false. Static state is assigned section
	/// by section, so a failure partway leaves the earlier sections already replaced.
	/// </summary>
	public static bool open(string _fileName)
	{
		try
		{
			using(BinaryReader br = new BinaryReader(new FileStream(_fileName, FileMode.Open)))
			{
				// ファイル判別用文字列
				if (br.ReadString() != "Freedom Fantasy")
				{
					throw new Exception("Freedom Fantasy のセーブデータではありません！");
				}
			
				// バージョン
				if (br.ReadInt32() != version)
				{
					throw new Exception("申し訳ありませんが、バージョンが違うので読み込めません！");
				}
				
				// ゲーム情報
				Game.year = br.ReadInt32();
				Game.month = br.ReadInt32();
				Game.day = br.ReadInt32();
				Game.player = br.ReadInt32();

				// マップ情報
				new Map();
				// C# evaluates the arguments left to right, so the first int read is the width and
				// the second the height, as save wrote them.
				Map.size = new Size(br.ReadInt32(), br.ReadInt32());
				Map.map = new Map.enumSquare[Map.size.Width, Map.size.Height];
				for (int y = 0; y < Map.size.Height; y++)
				{
					for (int x = 0; x < Map.size.Width; x++)
					{
						// Each cell is read as a char and turned into a square type by
						// Map.getType, in the same y-outer, x-inner order as save.
						Map.map[x, y] = Map.getType(br.ReadChar());
					}
				}

				// 都市情報
				City.data = new City.Collection(City.len);
				int cityCount = br.ReadInt32();
				if (0 < cityCount)
				{
					for (int i = 0; i < cityCount; i++)
					{
						int cityID = br.ReadInt32();
						City city = City.data[cityID] = new City();
						city.name = br.ReadString();
						city.point = new Point(br.ReadInt32(), br.ReadInt32());
						city.tribe = (Character.enumTribe)br.ReadInt32();
						city.command = br.ReadBoolean();
						
						for (int j = 0; j < 2; j++)
						{
							if (!readGoodsCollection(br, ref City.data[cityID].shop[j].goods)) return false;
						}
					}
				}

				// ダンジョン情報
				Dungeon.data = new Dungeon.Collection(Dungeon.len);
				int dungeonCount = br.ReadInt32();
				if (0 < dungeonCount)
				{
					for (int i = 0; i < dungeonCount; i++)
					{
						int dungeonID = br.ReadInt32();
						Dungeon dungeon = Dungeon.data[dungeonID] = new Dungeon();
						dungeon.name = br.ReadString();
						dungeon.point = new Point(br.ReadInt32(), br.ReadInt32());
						dungeon.clear = br.ReadInt32();

						// The stored floor count sizes the array, and each floor is created with
						// only its colour restored.
						dungeon.floor = new Dungeon.Floor[br.ReadInt32()];

						if (0 < dungeon.floor.Length)
						{
							for (int j = 0; j < dungeon.floor.Length; j++)
							{
								dungeon.floor[j] = new Dungeon.Floor();
								dungeon.floor[j].color = Color.FromArgb(br.ReadInt32());
							}
						}
					}
				}

				// 人物情報
				Character.data = new Character.Collection(Character.len);
				int characterCount = br.ReadInt32();
				if (0 < characterCount)
				{
					for (int i = 0; i < characterCount; i++)
					{
						int characterID = br.ReadInt32();
						// The saved id serves as both the slot index and the constructor argument.
						Character ch = Character.data[characterID] = new Character(characterID);

						ch.name = br.ReadString();
						ch.leader = br.ReadInt32();
						ch.fame = br.ReadSingle();
						ch.money = br.ReadInt64();
						ch.month = br.ReadInt32();
						ch.day = br.ReadInt32();
						ch.tribe = (Character.enumTribe)br.ReadInt32();
						ch.sex = (Character.sexType)br.ReadInt32();
						ch.age = br.ReadInt32();
						ch.heightRate = br.ReadSingle();
						ch.muscle = br.ReadSingle();
						ch.fat = br.ReadSingle();
						ch.life = br.ReadSingle();
						ch.mental = br.ReadSingle();
						ch.wound = br.ReadSingle();
						ch.hair = (Character.enumHair)br.ReadInt32();
						ch.mustache = (Character.enumMustache)br.ReadInt32();
						ch.spouse = br.ReadInt32();
						ch.father = br.ReadInt32();
						ch.mother = br.ReadInt32();
						ch.friend = br.ReadSingle();

						// A fresh Skill.Collection supplies the number of pairs to read; that
						// number is not in the file and must match the one used when saving.
						ch.skills = new Skill.Collection();
						for (int j = 0; j < ch.skills.len; j++)
						{
							ch.skills[j].ability = br.ReadSingle();
							ch.skills[j].potential = br.ReadSingle();
						}

						// readWeapon and readShield assign only for a model other than none;
						// otherwise the field keeps whatever the Character constructor set.
						if (!readWeapon(br, ref ch.weapon)) return false;
						if (!readShield(br, ref ch.shield)) return false;

						for (int j = 0; j < ch.equips.Length; j++)
						{
							if (!readEquip(br, ref ch.equips[j])) return false;
						}

						ch.skinColor = Color.FromArgb(br.ReadInt32());
						ch.hairColor = Color.FromArgb(br.ReadInt32());
						ch.clothColor = Color.FromArgb(br.ReadInt32());

						if (!readGoodsCollection(br, ref ch.goods)) return false;

						ch.point = new Point(br.ReadInt32(), br.ReadInt32());
						ch.targetPoint = new Point(br.ReadInt32(), br.ReadInt32());
						ch.depth = br.ReadInt32();

						ch.command = br.ReadBoolean();
					}
				}

				// Read in the order save writes them, with one grade and day pair per Home.days
				// entry.
				new Home();
				Home.cityID = br.ReadInt32();
				if (!readGoodsCollection(br, ref Home.goodsShop)) return false;
				if (!readGoodsCollection(br, ref Home.goodsWarehouse)) return false;
				Home.money = br.ReadInt32();
				Home.sellPrice = br.ReadInt32();
				Home.buyPrice = br.ReadInt32();

				for (int i = 0; i < Home.days.Length; i++)
				{
					Home.grade[i] = br.ReadInt32();
					Home.days[i] = br.ReadInt32();
				}

				Home.command = br.ReadBoolean();

				// The log text is the final field of the file.
				TextBoxLog.log = br.ReadString();
			}

			fullName = _fileName;
			// Same trimming as in save: only the part after the last backslash is kept.
			name = _fileName.Remove(0, _fileName.LastIndexOf("\\") + 1);
			MessageBox.Show(name + " を読み込みました。", "セーブデータ読み込み成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return true;
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}

	/// <summary>
	/// Same flow as save(): the dialog opens in the startup folder with the shared filter,
	/// cancelling returns false, and otherwise the chosen path goes to open(string).
	/// </summary>
	public static bool open()
	{
		try
		{
			Directory.SetCurrentDirectory(Application.StartupPath);
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = Directory.GetCurrentDirectory();
			ofd.Filter = filter;

			if (ofd.ShowDialog() != DialogResult.OK) return false;

			return open(ofd.FileName); 
		}
		catch (Exception e)
		{
			message(e);
			return false;
		}
	}
}
