/*
 * Runs a real-time 3D battle, built on Managed DirectX, among every living character that shares
 * the player's map point and depth. The constructor picks a lighting mood, fills the ground and
 * star buffers, creates the effect objects and places each fighter on a 64 by 64 cell field. Each
 * update call advances every Fighter's AI and motion, resolves magic and arrow hits, checks for
 * defeat and then victory, and eases the camera; render then draws stars, ground, shadows,
 * fighters, arrows, splashes and sorted primitives. Fighters reach each other through the static
 * fighters, arrows, prims and splash members, and a Fighter also writes blood into the ground
 * buffer through FormBase.control3DBattle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class Control3DBattle : Control3D
{
	/// <summary>
	/// Set back to 60 at the start of every update and used as a divisor for motion speed and
	/// effect steps, so all timing assumes a fixed 60 frames per second.
	/// </summary>
	private static float fps = 60f;
	/// <summary>
	/// Field size in cells. Cell (x, y) sits at world X = (x + 0.5) * fieldScale and Z = -(y + 0.5)
	/// * fieldScale, so higher rows lie further along negative Z.
	/// </summary>
	private static Size fieldSize = new Size(64, 64);
	/// <summary>
	/// Number of star points, which is also the size of vertexBufferStar.
	/// </summary>
	private const int starLen = 1024;
	/// <summary>
	/// Upper clamp for cameraFar under the mouse wheel; cameraFarMin below is the lower clamp.
	/// </summary>
	private const float cameraFarMax = 8f;
	private const float cameraFarMin = 4f;
	/// <summary>
	/// World units per cell. With 64 cells the field is 80 units wide, which also sets the far clip
	/// plane.
	/// </summary>
	private const float fieldScale = 1.25f;
	/// <summary>
	/// Distance of the camera from the player's fighter. The mouse wheel changes it within 4 to 8.
	/// </summary>
	private float cameraFar = 6f;
	/// <summary>
	/// Four vertices per cell, each cell drawn as a two-triangle strip. Fighter.fieldBlood locks
	/// and rewrites this buffer during a battle.
	/// </summary>
	private VertexBuffer vertexBufferField;
	/// <summary>
	/// Ten-vertex triangle fan that is reused for every fighter's ground shadow.
	/// </summary>
	private VertexBuffer vertexBufferShadow;
	private VertexBuffer vertexBufferStar;
	/// <summary>
	/// Star positions are fixed at construction. Only their alpha changes from frame to frame.
	/// </summary>
	private Vector3[] starPos;
	private Color[] starColor;
	/// <summary>
	/// The last* vectors hold the eased camera from the previous frame, camera* are this frame's
	/// raw goals, and out* are the eased results that render's view matrix uses.
	/// </summary>
	private Vector3 lastCameraTarget = new Vector3();
	private Vector3 lastCameraPos = new Vector3();
	private Vector3 cameraTarget;
	private Vector3 cameraPos;
	private Vector3 outCameraTarget = new Vector3();
	private Vector3 outCameraPos = new Vector3();
	/// <summary>
	/// Chosen once in the constructor. It sets lights, fog, shadow stretch and whether stars exist.
	/// </summary>
	private enumLight light;
	/// <summary>
	/// Static so Fighter code can read its siblings. fighters[k] pairs with arrows[k], and each
	/// Fighter.index equals its own slot.
	/// </summary>
	public static Fighter[] fighters;
	/// <summary>
	/// Sized at 17 primitives per fighter. It is cleared at the start of render and sorted and
	/// drawn at its end.
	/// </summary>
	public static Primitive.Collection prims;
	public static Splash splash;
	public static Arrow[] arrows;

	public Control3DBattle()
	{
		// Collects every living character on the same map point and depth as the player, including
		// the player. The first fighterCount entries of members become the fighters, in
		// Character.data order, so fighter index k matches arrows[k].
		Character[] members = new Character[Character.data.len];
		// Number of members found. It sizes prims, arrows and fighters.
		int fighterCount = 0;
		for (int i = 0; i < Character.data.len; i++)
		{
			Character character = Character.data[i];
			// Entries of Character.data may be null. The player's own entry is used as the
			// reference for point and depth.
			if (character != null && character.point == Character.data[Game.player].point && character.depth == Character.data[Game.player].depth && character.checkLive())
			{
				members[fighterCount] = character;
				fighterCount++;
			}
		}

		Text = "戦闘";
		// A fixed 640x480 size. render copies ClientRectangle into the viewport every frame.
		Size = new Size(640, 480);
		MouseWheel += new MouseEventHandler(Control3DBattle_MouseWheel);
		// Any depth above zero gets dungeon lighting. On the surface the time of day is rolled.
		if (0 < Character.data[Game.player].depth)
		{
			light = enumLight.dungeon;
		}
		else
		{
			// Next(24) returns 0 to 23: 0-4 and 20-23 give night (9 of 24), 5-7 morning (3), 17-19
			// evening (3), and the default catches 8-16 as day (9). Where the default label sits
			// has no effect on matching.
			switch (App.rand.Next(24))
			{
			case 0:
			case 1:
			case 2:
			case 3:
			case 4:
				light = enumLight.night;
				break;
			case 5:
			case 6:
			case 7:
				light = enumLight.morning;
				break;
			default:
				light = enumLight.day;
				break;
			case 17:
			case 18:
			case 19:
				light = enumLight.evening;
				break;
			case 20:
			case 21:
			case 22:
			case 23:
				light = enumLight.night;
				break;
			}
		}
		// Depth range 1 to 80 world units (64 * 1.25). render derives its fog distances from MaxZ.
		viewport.MinZ = 1f;
		viewport.MaxZ = fieldSize.Width * fieldScale;
		// 64 * 64 * 4 = 16384 vertices, four per cell.
		vertexBufferField = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), fieldSize.Width * fieldSize.Height * 4, device, Usage.None, CustomVertex.PositionNormalColored.Format, Pool.Default);
		// The Created handler rebuilds the ground when the buffer is recreated. It is also called
		// directly here so the buffer is filled now.
		vertexBufferField.Created += new EventHandler(vertexBufferField_Created);
		vertexBufferField_Created(vertexBufferField, null);
		vertexBufferShadow = new VertexBuffer(typeof(CustomVertex.PositionColored), 10, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		if (light == enumLight.night)
		{
			starPos = new Vector3[starLen];
			starColor = new Color[starLen];
			// Stars lie on a circle of radius 40 (32 * 1.25) at heights from 0 to 20. render moves
			// the ring with the camera's X and Z.
			float starRadius = fieldSize.Width / 2f * fieldScale;
			for (int j = 0; j < starPos.Length; j++)
			{
				double angle = Math.PI * 2 * App.rand.NextDouble();
				starPos[j] = new Vector3((float)Math.Sin(angle) * starRadius, (float)App.rand.NextDouble() * starRadius / 2f, -(float)Math.Cos(angle) * starRadius);
				// Pale yellow stars with a base alpha of 16 to 127, which render makes flicker.
				starColor[j] = Color.FromArgb(App.rand.Next(16, 128), 255, 255, 128);
			}
			vertexBufferStar = new VertexBuffer(typeof(CustomVertex.PositionColored), starLen, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		}
		else
		{
			vertexBufferStar = null;
		}
		// For example, five fighters give room for 85 primitives.
		prims = new Primitive.Collection(device, 17 * fighterCount);
		splash = new Splash(device);
		arrows = new Arrow[fighterCount];
		for (int k = 0; k < arrows.Length; k++)
		{
			arrows[k] = new Arrow(device);
		}
		// Changes the process-wide current directory before the mesh sets are created. It stays
		// changed after the constructor returns.
		Directory.SetCurrentDirectory(App.xFileDirectory);
		Fighter.myMeshSet = new MyMeshSet(device);
		Fighter.myXFileCharacterSet = new XFileCharacterSet(device);
		fighters = new Fighter[fighterCount];
		// partyCenter is cell (32, 40), enemyCenter is (32, 24), and the player stands at (32,
		// 42), on the bottom row of the party's 5x5 block, 16 rows from the enemy center.
		Point partyCenter = new Point(fieldSize.Width / 2, fieldSize.Height * 5 / 8);
		Point enemyCenter = new Point(fieldSize.Width / 2, fieldSize.Height * 3 / 8);
		Point playerPoint = new Point(partyCenter.X, partyCenter.Y + 2);
		for (int l = 0; l < fighters.Length; l++)
		{
			Point place;
			// The player is matched by id, so it gets playerPoint wherever it falls in members.
			if (members[l].id == Character.data[Game.player].id)
			{
				place = playerPoint;
			}
			else if (members[l].leader == Character.data[Game.player].id)
			{
				// Characters led by the player pick a random free cell in the 5x5 block around
				// partyCenter. The player's cell is skipped even before the player is placed,
				// because the player may come later in members.
				Point[] freeCells = new Point[25];
				int freeCount = 0;
				for (int m = -2; m <= 2; m++)
				{
					for (int n = -2; n <= 2; n++)
					{
						if (partyCenter.X + m != playerPoint.X || partyCenter.Y + n != playerPoint.Y)
						{
							Point cell = new Point(partyCenter.X + m, partyCenter.Y + n);
							bool taken = false;
							if (0 < l)
							{
								// Only fighters with a lower index exist yet, so each placement
								// checks just those.
								for (int f = 0; f < l; f++)
								{
									if (cell == fighters[f].point)
									{
										taken = true;
										break;
									}
								}
							}
							if (!taken)
							{
								freeCells[freeCount] = cell;
								freeCount++;
							}
						}
					}
				}
				place = freeCells[App.rand.Next(freeCount)];
			}
			else
			{
				// Everyone else picks a random cell in the 5x5 block around enemyCenter that no
				// earlier fighter holds. No cell is reserved here.
				Point[] freeCells = new Point[25];
				int freeCount = 0;
				for (int m = -2; m <= 2; m++)
				{
					for (int n = -2; n <= 2; n++)
					{
						Point cell = new Point(enemyCenter.X + m, enemyCenter.Y + n);
						bool taken = false;
						if (0 < l)
						{
							for (int f = 0; f < l; f++)
							{
								if (cell == fighters[f].point)
								{
									taken = true;
									break;
								}
							}
						}
						if (!taken)
						{
							freeCells[freeCount] = cell;
							freeCount++;
						}
					}
				}
				place = freeCells[App.rand.Next(freeCount)];
			}
			// l becomes Fighter.index, which collision checks use and which pairs the fighter with
			// arrows[l].
			fighters[l] = new Fighter(device, l, members[l].id, place);
		}
		// The eased camera starts at (40, 40, -80), high over the field's far edge. It looks at
		// the field center (40, 0, -40), or at the player's fighter once found, so update's easing
		// gives an opening sweep toward the player.
		lastCameraPos = new Vector3(fieldSize.Width / 2f * fieldScale, fieldSize.Width / 2f * fieldScale, -fieldSize.Height * fieldScale);
		Vector3 target = new Vector3(fieldSize.Width / 2f * fieldScale, 0f, -fieldSize.Height / 2f * fieldScale);
		for (int i = 0; i < fighters.Length; i++)
		{
			if (fighters[i].id == Game.player)
			{
				target = fighters[i].outPos;
			}
		}
		lastCameraTarget = target;
	}

	public void update()
	{
		// The outcome checks below run after every fighter has moved, so they see this frame's
		// motions.
		fps = 60f;
		for (int i = 0; i < fighters.Length; i++)
		{
			fighters[i].update();
		}
		int partyLeft = 0;
		for (int j = 0; j < fighters.Length; j++)
		{
			Fighter fighter = fighters[j];
			// Counts the player's own followers (leader == Game.player) who are not in the die
			// motion. Zero means defeat, even while enemies are still standing.
			if (Character.data[fighter.id].leader == Game.player && fighter.anim != XFileCharacter.animType.die)
			{
				partyLeft++;
			}
		}
		if (partyLeft <= 0)
		{
			// On defeat, Game.die is called and update returns at once. The ranged effects, splash
			// and camera are not advanced in that frame.
			TextBoxLog.writeLine("戦闘に敗北した…");
			MessageBox.Show("戦闘に敗北しました…", "敗北", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Game.die();
			return;
		}
		int enemiesLeft = 0;
		for (int k = 0; k < fighters.Length; k++)
		{
			Fighter fighter = fighters[k];
			// Enemies are any fighters whose leader differs from the player's leader. This is
			// checked only after defeat, so a frame where both sides fall counts as a defeat.
			if (Character.data[fighter.id].leader != Character.data[Game.player].leader && fighter.anim != XFileCharacter.animType.die)
			{
				enemiesLeft++;
			}
		}
		if (enemiesLeft <= 0)
		{
			TextBoxLog.writeLine("戦闘に勝利した。");
			// The fame bonus goes to the player's leader, and only if the leader is alive. For
			// each fighter on another leader's side it adds (100 - player's fame) * enemyFame /
			// 100 * 0.1; for example, player fame 20 and enemy fame 50 add 80 * 0.5 * 0.1 = 4.
			Character leader = Character.data[Character.data[Game.player].leader];
			if (leader.checkLive())
			{
				for (int l = 0; l < fighters.Length; l++)
				{
					if (Character.data[fighters[l].id].leader != Character.data[Game.player].leader)
					{
						float enemyFame = Character.data[fighters[l].id].fame;
						leader.fame += (100f - Character.data[Game.player].fame) * enemyFame / 100f * 0.1f;
					}
				}
				TextBoxLog.writeLine("リーダーの " + leader.name + " の名声が上がった。");
			}
			MessageBox.Show("戦闘に勝利しました！", "勝利", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			// Loot moves from every fighter of another leader, whether fighting or not. Each item
			// is taken off the enemy even when spoils has no free slot, in which case the item is
			// dropped.
			long spoilsMoney = 0L;
			Goods.Collection spoils = new Goods.Collection(Goods.len);
			for (int m = 0; m < fighters.Length; m++)
			{
				Character enemy = Character.data[fighters[m].id];
				if (enemy.leader != Character.data[Game.player].leader)
				{
					spoilsMoney += enemy.money;
					if (enemy.weapon != null)
					{
						int emptyID = spoils.getEmptyID();
						if (0 <= emptyID)
						{
							spoils[emptyID] = enemy.weapon;
						}
						enemy.weapon = null;
					}
					if (enemy.shield != null)
					{
						int emptyID = spoils.getEmptyID();
						if (0 <= emptyID)
						{
							spoils[emptyID] = enemy.shield;
						}
						enemy.shield = null;
					}
					for (int n = 0; n < (int)Equip.enumPart.len; n++)
					{
						if (enemy.equips[n] != null)
						{
							int emptyID = spoils.getEmptyID();
							if (0 <= emptyID)
							{
								spoils[emptyID] = enemy.equips[n];
							}
							enemy.equips[n] = null;
						}
					}
					for (int g = 0; g < enemy.goods.len; g++)
					{
						if (enemy.goods[g] != null)
						{
							int emptyID = spoils.getEmptyID();
							if (0 <= emptyID)
							{
								spoils[emptyID] = enemy.goods[g];
							}
							enemy.goods[g] = null;
						}
					}
					// After the items comes a Head built from the enemy. Then Character.clear is
					// called on the enemy's id.
					int headID = spoils.getEmptyID();
					if (0 <= headID)
					{
						spoils[headID] = new Head(enemy);
					}
					Character.clear(enemy.id);
				}
			}
			if (0L < spoilsMoney)
			{
				Character.data[Game.player].money += spoilsMoney;
				MessageBox.Show("戦利金 " + Util.lToString(spoilsMoney) + " を獲得しました。", "Freedom Fantasy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			if (0 < spoils.count)
			{
				// The player trades between the spoils and their own goods in a modal dialog
				// before the scene is torn down.
				using (FormTrade formTrade = new FormTrade(spoils, Character.data[Game.player].goods, "戦利品", "所持品", "戦利品"))
				{
					formTrade.ShowDialog();
				}
			}
			// The control disposes itself and clears FormBase's reference before the next scene is
			// added. The next scene is the dungeon if the player stands on a dungeon point at
			// depth 1 or more, and the map otherwise.
			Dispose();
			FormBase.control3DBattle = null;
			if (!Character.data[Game.player].checkLive())
			{
				Game.die();
				return;
			}
			if (0 <= Dungeon.getID(Character.data[Game.player].point) && 1 <= Character.data[Game.player].depth)
			{
				Game.form.Controls.Add(FormBase.control3DDungeon = new Control3DDungeon());
				return;
			}
			Game.form.Controls.Add(FormBase.control3DMap = new Control3DMap());
			return;
		}
		else
		{
			// Each fighter's ranged or weapon effect advances here: wand magic, bow arrow, or fire
			// on a balrog-material weapon. Melee blows resolve inside Fighter.update instead.
			for (int i = 0; i < fighters.Length; i++)
			{
				Character character = Character.data[fighters[i].id];
				XFileCharacter myXFileCharacter = fighters[i].myXFileCharacter;
				Weapon weapon = character.weapon;
				if (weapon != null)
				{
					switch (weapon.model)
					{
					case Weapon.enumModel.wand:
						myXFileCharacter.magic.update(fps);
						break;
					case Weapon.enumModel.bow:
						arrows[i].update(fps);
						break;
					default:
						if (weapon.material == Goods.enumMaterial.balrog)
						{
							myXFileCharacter.fire.update(fps);
						}
						break;
					}
					if (fighters[i].targetFighter >= 0)
					{
						Fighter target = fighters[fighters[i].targetFighter];
						if (weapon.model == Weapon.enumModel.wand)
						{
							Magic magic = myXFileCharacter.magic;
							// End status means the spell has arrived. The status is then set to
							// hit or none, so each spell's damage is applied only once.
							if (magic.status == Magic.statusType.end)
							{
								TextBoxLog.writeLine(fighters[i].getLogName() + " は " + target.getLogName() + " に魔法を唱えた！");
								if (magic.success)
								{
									target.nextPoint = target.point;
									XFileCharacter.animType animType = XFileCharacter.animType.damage;
									switch (target.anim)
									{
									case XFileCharacter.animType.down:
									case XFileCharacter.animType.downDamage:
									case XFileCharacter.animType.downToDie:
										animType = XFileCharacter.animType.downDamage;
										break;
									}
									target.setMotion(animType);
									TextBoxLog.writeLine(target.getLogName() + " にヒット！");
									// Magic deals the caster's full beat and edge. Unlike melee,
									// no armour on a hit part reduces it.
									Character.data[target.id].life -= character.getBeat();
									Character.data[target.id].wound += character.getEdge();
									if (!Character.data[target.id].checkLive())
									{
										// A target killed by magic has life and mental set to 0
										// and its wound capped at getFullPower.
										Character.data[target.id].life = Character.data[target.id].mental = 0f;
										float fullPower = Character.data[target.id].getFullPower();
										if (fullPower < Character.data[target.id].wound)
										{
											Character.data[target.id].wound = fullPower;
										}
										string text = target.getLogName();
										// Targets on the player's side are reported as having
										// died. All others are reported as defeated.
										if (Character.data[target.id].leader == Character.data[Game.player].leader)
										{
											text += " は死んでしまった！";
										}
										else
										{
											text += " を倒した！";
										}
										TextBoxLog.writeLine(text);
										// FormBase.update runs only when a character led by the
										// player was hurt.
										if (Character.data[target.id].leader == Game.player)
										{
											FormBase.update();
										}
									}
									magic.status = Magic.statusType.hit;
								}
								else
								{
									TextBoxLog.writeLine("失敗した！");
									magic.status = Magic.statusType.none;
								}
							}
						}
						else if (weapon.model == Weapon.enumModel.bow)
						{
							Arrow arrow = arrows[i];
							if (arrow.status == Arrow.statusType.end)
							{
								TextBoxLog.writeLine(fighters[i].getLogName() + " は " + fighters[fighters[i].targetFighter].getLogName() + " に弓を射た！");
								// An arrow that arrives at an already dead target skips damage.
								// Its status is still reset below, so it is resolved only once.
								if (Character.data[target.id].checkLive() && arrow.status == Arrow.statusType.end)
								{
									if (arrow.hit)
									{
										target.nextPoint = target.point;
										Equip.enumPart randHitPart = getRandHitPart();
										Shield shield = Character.data[target.id].shield;
										Equip equip = Character.data[target.id].equips[(int)randHitPart];
										bool parried = false;
										// A roll under getParry, read as a percentage, counts as a
										// shield block. Otherwise armour on the randomly hit part
										// that reports getAntiEdge deflects the arrow. Either case
										// sprays fire sparks and deals no damage.
										if ((float)App.rand.NextDouble() * 100f < Character.data[target.id].getParry())
										{
											TextBoxLog.writeLine(shield.getName() + " に弾かれた！");
											parried = true;
										}
										else if (equip != null && equip.getAntiEdge())
										{
											TextBoxLog.writeLine(equip.getName() + " に弾かれた！");
											parried = true;
										}
										if (parried)
										{
											splash.fire(arrow.endPosition, Splash.enumType.fire);
										}
										else
										{
											XFileCharacter.animType animType = XFileCharacter.animType.damage;
											switch (target.anim)
											{
											case XFileCharacter.animType.down:
											case XFileCharacter.animType.downDamage:
											case XFileCharacter.animType.downToDie:
												animType = XFileCharacter.animType.downDamage;
												break;
											}
											target.setMotion(animType);
											splash.fire(arrow.endPosition, Splash.enumType.blood);
											// Arrow damage is the shooter's full beat and edge. On
											// a kill, life is raised to 0 only if negative, and
											// mental is left unchanged.
											Character.data[target.id].life -= character.getBeat();
											Character.data[target.id].wound += character.getEdge();
											TextBoxLog.writeLine(Equip.parts[(int)randHitPart].name + " にヒット！");
											if (!Character.data[target.id].checkLive())
											{
												float fullPower = Character.data[target.id].getFullPower();
												if (Character.data[target.id].life < 0f)
												{
													Character.data[target.id].life = 0f;
												}
												if (fullPower < Character.data[target.id].wound)
												{
													Character.data[target.id].wound = fullPower;
												}
												string text = target.getLogName();
												if (Character.data[target.id].leader == Character.data[Game.player].leader)
												{
													text += " は死んでしまった！";
												}
												else
												{
													text += " を倒した！";
												}
												TextBoxLog.writeLine(text);
												if (Character.data[target.id].leader == Game.player)
												{
													FormBase.update();
												}
											}
										}
									}
									else
									{
										TextBoxLog.writeLine("当たらなかった！");
									}
								}
								arrow.status = Arrow.statusType.none;
							}
						}
					}
				}
			}
			// The shared splash effect advances once a frame.
			splash.update(fps);
			// The player's fighter is found by reference equality of Character entries, with
			// fighters[0] as the fallback.
			Fighter player = fighters[0];
			for (int i = 0; i < fighters.Length; i++)
			{
				if (Character.data[fighters[i].id] == Character.data[Game.player])
				{
					player = fighters[i];
					break;
				}
			}
			// With a target, the camera looks at the opponent's feet from cameraFar beyond the
			// player on the side away from the opponent. It is turned by pi/8 (22.5 degrees) so
			// both fighters stay in view, at a height of getHeight / 100 + 1, for example 2.7 for
			// height 170.
			if (0 <= player.targetFighter)
			{
				Fighter opponent = fighters[player.targetFighter];
				cameraTarget = new Vector3(opponent.outPos.X, 0f, opponent.outPos.Z);
				float angle = (float)Math.Atan2(player.outPos.X - opponent.outPos.X, player.outPos.Z - opponent.outPos.Z) - (float)Math.PI / 8;
				cameraPos = new Vector3(player.outPos.X + (float)Math.Sin(angle) * cameraFar, Character.data[player.id].getHeight() / 100f + 1f, player.outPos.Z + (float)Math.Cos(angle) * cameraFar);
			}
			else
			{
				// Without a target, the camera looks at the player's mid-height from cameraFar
				// further along negative Z.
				cameraTarget = new Vector3(player.outPos.X, Character.data[player.id].getHeight() / 100f / 2f, player.outPos.Z);
				cameraPos = new Vector3(player.outPos.X, Character.data[player.id].getHeight() / 100f + 1f, player.outPos.Z - cameraFar);
			}
			// Lerp(goal, last, 0.975) keeps 97.5% of the last camera and moves 2.5% toward the
			// goal each frame. About 91 frames close 90% of a jump, since 0.975^91 is about 0.1.
			outCameraPos = Vector3.Lerp(cameraPos, lastCameraPos, 0.975f);
			outCameraTarget = Vector3.Lerp(cameraTarget, lastCameraTarget, 0.975f);
			lastCameraPos = outCameraPos;
			lastCameraTarget = outCameraTarget;
			return;
		}
	}

	public void render()
	{
		// Each mood sets light color and direction and linear vertex fog. FogEnd is 40 (80 / 2),
		// and FogStart is 0 or 20.
		device.Lights[0].Type = LightType.Directional;
		device.RenderState.FogVertexMode = FogMode.Linear;
		switch (light)
		{
		case enumLight.morning:
			device.Lights[0].Diffuse = Color.FromArgb(255, 255, 255);
			device.Lights[0].Ambient = Color.FromArgb(128, 128, 128);
			device.RenderState.FogColor = Color.FromArgb(255, 255, 255);
			device.RenderState.FogEnd = viewport.MaxZ / 2f;
			device.RenderState.FogStart = 0f;
			// Morning light travels toward negative X, and the morning shadow below stretches that
			// way. The evening light and shadow mirror it toward positive X.
			device.Lights[0].Direction = new Vector3(-1f, -0.25f, 0f);
			break;
		case enumLight.day:
			device.Lights[0].Diffuse = Color.FromArgb(255, 255, 255);
			device.Lights[0].Ambient = Color.FromArgb(128, 128, 128);
			device.RenderState.FogColor = Color.FromArgb(128, 128, 255);
			device.RenderState.FogEnd = viewport.MaxZ / 2f;
			device.RenderState.FogStart = viewport.MaxZ / 4f;
			device.Lights[0].Direction = new Vector3(0f, -1f, 1f);
			break;
		case enumLight.evening:
			device.Lights[0].Diffuse = Color.FromArgb(255, 128, 0);
			device.Lights[0].Ambient = Color.FromArgb(128, 64, 0);
			device.RenderState.FogColor = Color.FromArgb(255, 64, 0);
			device.RenderState.FogEnd = viewport.MaxZ / 2f;
			device.RenderState.FogStart = 0f;
			device.Lights[0].Direction = new Vector3(1f, -0.25f, 0f);
			break;
		case enumLight.night:
			device.Lights[0].Ambient = Color.FromArgb(64, 64, 128);
			device.Lights[0].Diffuse = Color.FromArgb(64, 64, 128);
			device.RenderState.FogColor = Color.FromArgb(16, 16, 32);
			device.RenderState.FogEnd = viewport.MaxZ / 2f;
			device.RenderState.FogStart = viewport.MaxZ / 4f;
			device.Lights[0].Direction = new Vector3(0f, -1f, 0f);
			break;
		case enumLight.dungeon:
			device.Lights[0].Diffuse = Color.FromArgb(64, 64, 64);
			device.Lights[0].Ambient = Color.FromArgb(64, 64, 64);
			device.RenderState.FogColor = Color.FromArgb(0, 0, 0);
			device.RenderState.FogEnd = viewport.MaxZ / 2f;
			device.RenderState.FogStart = 0f;
			device.Lights[0].Direction = new Vector3(0f, -1f, 0f);
			break;
		}
		viewport.X = ClientRectangle.X;
		viewport.Y = ClientRectangle.Y;
		viewport.Width = ClientRectangle.Width;
		viewport.Height = ClientRectangle.Height;
		device.Transform.World = Matrix.Identity;
		device.Transform.View = Matrix.LookAtLH(outCameraPos, outCameraTarget, new Vector3(0f, 1f, 0f));
		device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)viewport.Width / viewport.Height, viewport.MinZ, viewport.MaxZ);
		device.RenderState.AlphaBlendEnable = true;
		device.RenderState.SourceBlend = Blend.SourceAlpha;
		device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
		device.RenderState.Lighting = true;
		device.Lights[0].Enabled = true;
		device.BeginScene();
		// Clearing to the fog color makes the background match the distant fog.
		device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, device.RenderState.FogColor, 1f, 0);
		// Emptied before any drawing. The XFileCharacter objects were given prims at construction,
		// and the list is drawn last, after the fighters.
		prims.clear();
		if (vertexBufferStar != null)
		{
			VertexBuffer vertexBuffer = vertexBufferStar;
			// Each star's alpha becomes A + sin(random angle) * A / 2, which ranges from A/2 to
			// 1.5A. With A at most 127 it stays below 255.
			CustomVertex.PositionColored[] vertices = (CustomVertex.PositionColored[])vertexBuffer.Lock(0, LockFlags.None);
			for (int i = 0; i < starLen; i++)
			{
				vertices[i].Position = starPos[i];
				vertices[i].Color = Color.FromArgb(starColor[i].A + (int)((float)Math.Sin(App.rand.NextDouble() * Math.PI * 2) * (float)starColor[i].A / 2f), (int)starColor[i].R, (int)starColor[i].G, (int)starColor[i].B).ToArgb();
			}
			vertexBuffer.Unlock();
			// The ring is centered on the camera's X and Z so it seems infinitely far. It is drawn
			// with depth testing, lighting and fog off.
			device.Transform.World = Matrix.Translation(new Vector3(outCameraPos.X, 0f, outCameraPos.Z));
			device.RenderState.ZBufferEnable = false;
			device.RenderState.Lighting = false;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.DestinationAlpha;
			device.RenderState.FogEnable = false;
			device.VertexFormat = CustomVertex.PositionColored.Format;
			device.SetStreamSource(0, vertexBuffer, 0);
			device.DrawPrimitives(PrimitiveType.PointList, 0, starLen);
		}
		Material material = new Material();
		material.Ambient = Color.Gray;
		material.Diffuse = Color.White;
		device.Material = material;
		device.Transform.World = Matrix.Identity;
		// The ground is drawn with depth testing off, so it cannot hide fighters drawn after it.
		device.RenderState.ZBufferEnable = false;
		device.RenderState.Lighting = true;
		device.RenderState.SourceBlend = Blend.SourceAlpha;
		device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
		device.RenderState.FogEnable = true;
		device.VertexFormat = CustomVertex.PositionNormalColored.Format;
		device.SetStreamSource(0, vertexBufferField, 0);
		// One draw call per cell, 4096 in all. Each draws two triangles starting at that cell's
		// first vertex.
		for (int j = 0; j < fieldSize.Height; j++)
		{
			for (int k = 0; k < fieldSize.Width; k++)
			{
				int v = (fieldSize.Width * j + k) * 4;
				device.DrawPrimitives(PrimitiveType.TriangleStrip, v, 2);
			}
		}
		VertexBuffer shadowBuffer = vertexBufferShadow;
		CustomVertex.PositionColored[] shadow = (CustomVertex.PositionColored[])shadowBuffer.Lock(0, LockFlags.None);
		// A fan with a black center at alpha 128 and nine rim points at 45-degree steps from 45 to
		// 405 degrees. The last point closes the circle, giving 8 triangles, and the rim fades to
		// alpha 0.
		shadow[0].Position = new Vector3(0f, 0f, 0f);
		shadow[0].Color = Color.FromArgb(128, 0, 0, 0).ToArgb();
		for (int l = 1; l < 10; l++)
		{
			float radius = 1f;
			float angle = (float)Math.PI / 4 * l;
			shadow[l].Position = new Vector3((float)Math.Sin(angle) * radius, 0f, (float)Math.Cos(angle) * radius);
			shadow[l].Color = Color.FromArgb(0, 0, 0, 0).ToArgb();
		}
		shadowBuffer.Unlock();
		device.RenderState.Lighting = false;
		device.VertexFormat = CustomVertex.PositionColored.Format;
		device.SetStreamSource(0, shadowBuffer, 0);
		for (int m = 0; m < fighters.Length; m++)
		{
			// The shadow's shape follows the mood. Morning scales X by 4 and shifts by -3, so a
			// span of -1..1 becomes -7..1; evening shifts the other way; day doubles Z and shifts
			// +1 to span -1..3. Night and dungeon keep a round shadow.
			switch (light)
			{
			case enumLight.morning:
				device.Transform.World = Matrix.Scaling(4f, 1f, 1f) * Matrix.Translation(-3f, 0f, 0f) * Matrix.Translation(fighters[m].outPos);
				break;
			case enumLight.day:
				device.Transform.World = Matrix.Scaling(1f, 1f, 2f) * Matrix.Translation(0f, 0f, 1f) * Matrix.Translation(fighters[m].outPos);
				break;
			case enumLight.evening:
				device.Transform.World = Matrix.Scaling(4f, 1f, 1f) * Matrix.Translation(3f, 0f, 0f) * Matrix.Translation(fighters[m].outPos);
				break;
			default:
				device.Transform.World = Matrix.Translation(fighters[m].outPos);
				break;
			}
			device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 8);
		}
		device.RenderState.Lighting = true;
		// Depth testing comes back on for the fighter meshes.
		device.RenderState.ZBufferEnable = true;
		device.RenderState.AlphaBlendEnable = true;
		for (int n = 0; n < fighters.Length; n++)
		{
			fighters[n].draw();
		}
		// Each arrow is drawn with its owner's weapon matrix as the world transform, which is then
		// restored. This relies on arrows and fighters having the same length.
		for (int i = 0; i < arrows.Length; i++)
		{
			Matrix world = device.Transform.World;
			device.Transform.World = fighters[i].myXFileCharacter.matrixWeapon;
			arrows[i].render();
			device.Transform.World = world;
		}
		splash.render();
		device.RenderState.Lighting = false;
		device.RenderState.FogEnable = false;
		device.RenderState.AlphaBlendEnable = true;
		device.RenderState.SourceBlend = Blend.SourceAlpha;
		device.RenderState.DestinationBlend = Blend.DestinationAlpha;
		// The shared primitives are sorted and drawn last, with lighting and fog off.
		prims.sort();
		prims.render();
		device.EndScene();
		device.Present();
	}

	private void vertexBufferField_Created(object sender, EventArgs e)
	{
		VertexBuffer vertexBuffer = (VertexBuffer)sender;
		CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])vertexBuffer.Lock(0, LockFlags.None);
		for (int i = 0; i < fieldSize.Height; i++)
		{
			for (int j = 0; j < fieldSize.Width; j++)
			{
				// Cell (j, i) gets a quad whose corners sit at the centers of that cell and its
				// right, lower and lower-right neighbours. The strip order is top-left, top-right,
				// bottom-left, bottom-right.
				int v = (fieldSize.Width * i + j) * 4;
				vertices[v].Position = new Vector3((j + 0.5f) * fieldScale, 0f, -(i + 0.5f) * fieldScale);
				vertices[v + 1].Position = new Vector3((j + 1.5f) * fieldScale, 0f, -(i + 0.5f) * fieldScale);
				vertices[v + 2].Position = new Vector3((j + 0.5f) * fieldScale, 0f, -(i + 1.5f) * fieldScale);
				vertices[v + 3].Position = new Vector3((j + 1.5f) * fieldScale, 0f, -(i + 1.5f) * fieldScale);
				for (int k = 0; k < 4; k++)
				{
					vertices[v + k].Normal = new Vector3(0f, 1f, 0f);
					// Every corner starts as the current fog color with alpha 0, so any corner the
					// loop below skips stays transparent.
					vertices[v + k].Color = Color.FromArgb(0, device.RenderState.FogColor).ToArgb();
				}
			}
		}
		// Each interior grid point (m, l) with 1..62 on both axes is shared by four quads. It is
		// corner 3 of cell (m-1, l-1), corner 2 of (m, l-1), corner 1 of (m-1, l) and corner 0 of
		// (m, l), all at world ((m + 0.5) * 1.25, -(l + 0.5) * 1.25). All four are written so the
		// quads join without seams.
		for (int l = 1; l < fieldSize.Height - 1; l++)
		{
			for (int m = 1; m < fieldSize.Width - 1; m++)
			{
				int r;
				int g;
				int b;
				if (0 < Character.data[Game.player].depth)
				{
					// In a dungeon the floor color of the player's dungeon and depth is brightened
					// by a random factor from 1.25 to 2.25 and clamped to 255. For example, R 100
					// at 1.8 gives 180.
					Color color = Dungeon.data[Dungeon.getID(Character.data[Game.player].point)].floor[Character.data[Game.player].depth].color;
					float brightness = 1.25f + (float)App.rand.NextDouble();
					r = (int)(color.R * brightness);
					if (255 < r)
					{
						r = 255;
					}
					g = (int)(color.G * brightness);
					if (255 < g)
					{
						g = 255;
					}
					b = (int)(color.B * brightness);
					if (255 < b)
					{
						b = 255;
					}
				}
				else
				{
					// On the surface a random greenish color is made: g is 96..159, r is in [g/2,
					// g), and b is in [r/8, r/4). For example, g 128 can give r 100 and b 12..24.
					g = App.rand.Next(96, 160);
					r = App.rand.Next((int)(g * 0.5f), (int)(g * 1f));
					b = App.rand.Next((int)(r * 0.125f), (int)(r * 0.25f));
				}
				vertices[(fieldSize.Width * (l - 1) + (m - 1)) * 4 + 3].Color = vertices[(fieldSize.Width * (l - 1) + m) * 4 + 2].Color = vertices[(fieldSize.Width * l + (m - 1)) * 4 + 1].Color = vertices[(fieldSize.Width * l + m) * 4].Color = Color.FromArgb(r, g, b).ToArgb();
			}
		}
		vertexBuffer.Unlock();
	}

	private void vertexBufferGrid_Created(object sender, EventArgs e)
	{
		VertexBuffer vertexBuffer = (VertexBuffer)sender;
		CustomVertex.PositionColored[] vertices = (CustomVertex.PositionColored[])vertexBuffer.Lock(0, LockFlags.None);
		for (int i = 0; i <= fieldSize.Height; i++)
		{
			// Lays out gray line vertices: 65 horizontal lines across the full width come first.
			// The 65 vertical lines start after those (64 + 1) * 2 = 130 vertices, for 260 in all.
			int v = i * 2;
			vertices[v].Position = new Vector3(0f, 0f, -i * fieldScale);
			vertices[v + 1].Position = new Vector3(fieldSize.Width * fieldScale, 0f, -i * fieldScale);
			vertices[v].Color = vertices[v + 1].Color = Color.FromArgb(128, 128, 128).ToArgb();
		}
		for (int j = 0; j <= fieldSize.Width; j++)
		{
			int v = (fieldSize.Height + 1 + j) * 2;
			vertices[v].Position = new Vector3(j * fieldScale, 0f, 0f);
			vertices[v + 1].Position = new Vector3(j * fieldScale, 0f, -fieldSize.Height * fieldScale);
			vertices[v].Color = vertices[v + 1].Color = Color.FromArgb(128, 128, 128).ToArgb();
		}
		vertexBuffer.Unlock();
	}

	private void Control3DBattle_MouseWheel(object sender, MouseEventArgs e)
	{
		// One wheel notch (Delta 120) moves the camera one unit. Rolling forward brings it closer,
		// within the 4 to 8 limits.
		cameraFar -= e.Delta / 120f;
		if (cameraFar < cameraFarMin)
		{
			cameraFar = cameraFarMin;
		}
		if (cameraFarMax < cameraFar)
		{
			cameraFar = cameraFarMax;
		}
	}

	private static Equip.enumPart getRandHitPart()
	{
		// Chooses a body part by roulette. A draw in [0, 1) has each part's rate subtracted until
		// it falls below one; for example, rates 0.2, 0.5, 0.3 and draw 0.6 give 0.4 after part 0,
		// which picks part 1. If the rates sum to less than the draw, the result is head.
		float draw = (float)App.rand.NextDouble();
		for (int i = 0; i < (int)Equip.enumPart.len; i++)
		{
			if (draw < Equip.parts[i].rate)
			{
				return (Equip.enumPart)i;
			}
			draw -= Equip.parts[i].rate;
		}
		return Equip.enumPart.head;
	}

	/// <summary>
	/// A single combatant on the grid. wait counts down from 60 through each motion; at 30 a step
	/// commits its cell and melee blows may land, and at 0 the next action is chosen.
	/// </summary>
	public class Fighter
	{
		/// <summary>
		/// Length of every motion in wait units. Each update subtracts speed from wait.
		/// </summary>
		public const float waitMax = 60f;
		private Device device;
		public int index;
		/// <summary>
		/// point is the cell currently held, lastPoint is where the current step began, and
		/// nextPoint is its destination. moveCollisionCheck treats both point and nextPoint of
		/// other fighters as taken.
		/// </summary>
		public Point point = new Point();
		public Point lastPoint = new Point();
		public Point nextPoint = new Point();
		/// <summary>
		/// Unit step, each axis -1, 0 or 1, used for walking, for facing and for finding the
		/// adjacent opponent.
		/// </summary>
		public Point dir = new Point();
		/// <summary>
		/// 0 when the character shares the player's leader, 1 otherwise. Targeting only picks
		/// fighters on the other team.
		/// </summary>
		public int team;
		public int id;
		/// <summary>
		/// pos is the raw world position and outPos its smoothed form for drawing. The last* fields
		/// keep the previous frame's outputs.
		/// </summary>
		public Vector3 pos = new Vector3();
		public Vector3 rot = new Vector3();
		public Vector3 lastPos = new Vector3();
		public Vector3 lastRot = new Vector3();
		public Vector3 outPos = new Vector3();
		public Vector3 outRot = new Vector3();
		public float wait;
		public XFileCharacter.animType anim = XFileCharacter.animType.fight;
		public float speed = 1.0f;
		public bool fighting = true;
		/// <summary>
		/// Index into fighters, or -1 when there is no target.
		/// </summary>
		public int targetFighter = -1;
		/// <summary>
		/// Makes a melee swing resolve only once. It is cleared when a new attack starts and set
		/// after a blow is resolved.
		/// </summary>
		public bool hitCheck;
		public static MyMeshSet myMeshSet;
		public static XFileCharacterSet myXFileCharacterSet;
		public XFileCharacter myXFileCharacter;

		public Fighter(Device _device, int _index, int _id, Point _point)
		{
			device = _device;
			index = _index;
			id = _id;
			myXFileCharacter = new XFileCharacter(device, Fighter.myMeshSet, Fighter.myXFileCharacterSet, id, prims);
			point = lastPoint = nextPoint = _point;
			pos = lastPos = outPos = new Vector3(point.X * fieldScale, 0f, -point.Y * fieldScale);
			dir = new Point();
			if (Character.data[id].leader == Character.data[Game.player].leader)
			{
				team = 0;
				return;
			}
			team = 1;
		}

		public string getLogName()
		{
			Character character = Character.data[id];
			return character.name + "(" + Character.getTribeName(character.tribe) + ")";
		}

		/// <summary>
		/// Returns true when the step is blocked: off the field, or onto a cell another fighter
		/// holds or is walking into. Fighters that have fallen keep their point, so they still
		/// block.
		/// </summary>
		private bool moveCollisionCheck(Point _dir)
		{
			Point cell = new Point(point.X + _dir.X, point.Y + _dir.Y);
			if (cell.X < 0 || fieldSize.Width <= cell.X || cell.Y < 0 || fieldSize.Height <= cell.Y)
			{
				return true;
			}
			for (int i = 0; i < fighters.Length; i++)
			{
				if (i != index && (cell.Equals(fighters[i].point) || cell.Equals(fighters[i].nextPoint)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the fighter standing on the neighbouring cell in _dir, or the last one found if
		/// several do. With _dir at (0, 0) it looks at this fighter's own cell, excluding itself.
		/// </summary>
		private Fighter getOppositeFighter(Point _dir)
		{
			Point cell = new Point(point.X + _dir.X, point.Y + _dir.Y);
			int found = -1;
			for (int i = 0; i < fighters.Length; i++)
			{
				if (i != index && cell.Equals(fighters[i].point))
				{
					found = i;
				}
			}
			if (found < 0)
			{
				return null;
			}
			return fighters[found];
		}

		private bool moveCollisionCheck(int _directionX, int _directionY)
		{
			return moveCollisionCheck(new Point(_directionX, _directionY));
		}

		private int changeTargetFighter()
		{
			int nearest = -1;
			float nearestDistance = 0f;
			XFileCharacter xFileCharacter = myXFileCharacter;
			// While a spell or arrow is in start status the current target is kept, so a flight in
			// progress stays tied to it.
			if (xFileCharacter.magic.status == Magic.statusType.start || arrows[index].status == Arrow.statusType.start)
			{
				return targetFighter;
			}
			// Picks the nearest living fighter of the other team by XZ distance between raw
			// positions. Ties keep the lower index, and -1 results when none qualify.
			for (int i = 0; i < fighters.Length; i++)
			{
				if (i != index && team != fighters[i].team && Character.data[fighters[i].id].checkLive())
				{
					float distance = (float)Math.Sqrt(Math.Pow(fighters[index].pos.X - fighters[i].pos.X, 2.0) + Math.Pow(fighters[index].pos.Z - fighters[i].pos.Z, 2.0));
					if (nearest == -1)
					{
						nearest = i;
						nearestDistance = distance;
					}
					else if (distance < nearestDistance)
					{
						nearest = i;
						nearestDistance = distance;
					}
				}
			}
			return targetFighter = nearest;
		}

		private void fieldBlood()
		{
			// Each call moves the ground one step toward red at this fighter's grid point: corner
			// 0's color gains 1 red and loses 1 green and blue, clamped to 0..255. For example,
			// (100, 128, 20) becomes (101, 127, 19), which is written to all four corners sharing
			// that point.
			CustomVertex.PositionNormalColored[] vertices = (CustomVertex.PositionNormalColored[])FormBase.control3DBattle.vertexBufferField.Lock(0, LockFlags.None);
			Color color = Color.FromArgb(vertices[(fieldSize.Width * point.Y + point.X) * 4].Color);
			int r = color.R;
			int g = color.G;
			int b = color.B;
			if (r < 255)
			{
				r++;
			}
			if (0 < g)
			{
				g--;
			}
			if (0 < b)
			{
				b--;
			}
			vertices[(fieldSize.Width * (point.Y - 1) + (point.X - 1)) * 4 + 3].Color = vertices[(fieldSize.Width * (point.Y - 1) + point.X) * 4 + 2].Color = vertices[(fieldSize.Width * point.Y + (point.X - 1)) * 4 + 1].Color = vertices[(fieldSize.Width * point.Y + point.X) * 4].Color = Color.FromArgb(r, g, b).ToArgb();
			FormBase.control3DBattle.vertexBufferField.Unlock();
		}

		public void setMotion(XFileCharacter.animType _anim)
		{
			// Every motion restarts wait at waitMax and plays that motion's frame range from
			// XFileCharacter.anims.
			anim = _anim;
			wait = waitMax;
			myXFileCharacter.setMotion(XFileCharacter.anims[(int)anim].startTime, XFileCharacter.anims[(int)anim].endTime);
		}

		public void update()
		{
			Character character = Character.data[id];
			float beat = character.getBeat();
			float edge = character.getEdge();
			// Normal motions advance 60 / fps * getSpeed / 100 per frame; at speed 80 that is 0.8,
			// so a motion lasts 75 frames. Hit reactions, falls and deaths run at 1, lasting 60
			// frames whatever the character's speed.
			speed = 0f;
			XFileCharacter.animType animType = anim;
			if (animType != XFileCharacter.animType.damage && animType != XFileCharacter.animType.standToDie && animType != XFileCharacter.animType.standToDown && animType != XFileCharacter.animType.down && animType != XFileCharacter.animType.downDamage && animType != XFileCharacter.animType.downToDie && animType != XFileCharacter.animType.die)
			{
				speed = 60f / fps * character.getSpeed() / 100f;
			}
			else
			{
				speed = 1f;
			}
			wait -= speed;
			// The same speed scales the mesh's animation playback.
			myXFileCharacter.speed = speed;
			Fighter oppositeFighter = getOppositeFighter(dir);
			if (anim == XFileCharacter.animType.attackX || anim == XFileCharacter.animType.attackY || anim == XFileCharacter.animType.attackZ)
			{
				// A melee blow lands during an attack motion once wait is 30 or lower, only once
				// per swing, and only if the defender is alive and not already falling or dying.
				if (oppositeFighter != null && Character.data[oppositeFighter.id].checkLive() && !hitCheck && wait <= 30f && oppositeFighter.anim != XFileCharacter.animType.standToDie && oppositeFighter.anim != XFileCharacter.animType.standToDown && oppositeFighter.anim != XFileCharacter.animType.downToDie && oppositeFighter.anim != XFileCharacter.animType.die)
				{
					// Cancels the defender's planned step so it stays in its cell.
					oppositeFighter.nextPoint = oppositeFighter.point;
					Character defender = Character.data[oppositeFighter.id];
					bool hit = false;
					Point facing = new Point(oppositeFighter.point.X + oppositeFighter.dir.X, oppositeFighter.point.Y + oppositeFighter.dir.Y);
					string text = getLogName() + " が " + oppositeFighter.getLogName() + " を";
					if (character.weapon != null)
					{
						text += character.weapon.getName();
					}
					else
					{
						text += "素手";
					}
					text += " で攻撃！";
					TextBoxLog.writeLine(text);
					// If the defender does not face the attacker's cell, or is falling or lying
					// down, the blow lands without any defense.
					if (!point.Equals(facing) || oppositeFighter.anim == XFileCharacter.animType.standToDown || oppositeFighter.anim == XFileCharacter.animType.down || oppositeFighter.anim == XFileCharacter.animType.downDamage || oppositeFighter.anim == XFileCharacter.animType.downToDie)
					{
						hit = true;
					}
					else
					{
						float defenderBeat = defender.getBeat();
						// If both fighters are armed and the defender is in an attack of its own
						// with wait in [30, 45), the weapons clash. A side whose beat exceeds the
						// other's by more than 25% wins; for example, 50 against 38 wins, since 38
						// * 1.25 = 47.5. Otherwise both are knocked back. Sparks fly at the
						// midpoint, at the average of the two heights.
						if ((anim == XFileCharacter.animType.attackX || anim == XFileCharacter.animType.attackY || anim == XFileCharacter.animType.attackZ) && character.weapon != null && defender.weapon != null && (oppositeFighter.anim == XFileCharacter.animType.attackX || oppositeFighter.anim == XFileCharacter.animType.attackY || oppositeFighter.anim == XFileCharacter.animType.attackZ) && 30f <= oppositeFighter.wait && oppositeFighter.wait < 45f)
						{
							if (defenderBeat * 1.25f < beat)
							{
								hitCheck = false;
								oppositeFighter.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("相手の攻撃を弾いた！");
							}
							else if (beat * 1.25f < defenderBeat)
							{
								setMotion(XFileCharacter.animType.blocked);
								oppositeFighter.hitCheck = false;
								TextBoxLog.writeLine("相手の攻撃に跳ね返された！");
							}
							else
							{
								setMotion(XFileCharacter.animType.blocked);
								oppositeFighter.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("相手と打ち分けた！");
							}
							Vector3 clash = Vector3.Lerp(outPos, oppositeFighter.outPos, 0.5f);
							clash.Y += (Character.data[id].getHeight() + defender.getHeight()) / 2f / 100f;
							splash.fire(clash, Splash.enumType.fire);
						}
						else if ((float)App.rand.NextDouble() * 100f < defender.getParry())
						{
							if (defenderBeat * 1.25f < beat)
							{
								hitCheck = false;
								oppositeFighter.setMotion(XFileCharacter.animType.block);
								TextBoxLog.writeLine("体勢を崩した！");
							}
							else if (beat * 1.25f < defenderBeat)
							{
								setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("跳ね返された！");
							}
							else
							{
								oppositeFighter.setMotion(XFileCharacter.animType.block);
								setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("ガードされた！");
							}
							Matrix matrixWeapon = myXFileCharacter.matrixWeapon;
							Vector3 weaponTip = new Vector3(matrixWeapon.M41, matrixWeapon.M42, matrixWeapon.M43);
							splash.fire(weaponTip, Splash.enumType.fire);
						}
						else
						{
							hit = true;
						}
					}
					if (hit)
					{
						bool antiEdge = false;
						// Armour on the randomly hit part subtracts its getAntiBeat from both beat
						// and edge and may report that it turns edges.
						Equip.enumPart randHitPart = getRandHitPart();
						string partText = "";
						if (defender.equips[(int)randHitPart] != null)
						{
							beat -= defender.equips[(int)randHitPart].getAntiBeat();
							edge -= defender.equips[(int)randHitPart].getAntiBeat();
							antiEdge = defender.equips[(int)randHitPart].getAntiEdge();
							partText = defender.equips[(int)randHitPart].getName();
						}
						else
						{
							partText = Equip.parts[(int)randHitPart].name;
						}
						partText += "にヒット！";
						TextBoxLog.writeLine(partText);
						// If armour leaves neither beat nor edge positive, the attacker is knocked
						// back and no damage is dealt.
						if (0f < beat || 0f < edge)
						{
							if (0f < beat)
							{
								defender.life -= beat;
							}
							if (0f < edge)
							{
								defender.wound += edge;
							}
							Vector3 hitPosition = oppositeFighter.outPos;
							switch (oppositeFighter.anim)
							{
							case XFileCharacter.animType.downDamage:
							case XFileCharacter.animType.down:
								if (!defender.checkLive())
								{
									oppositeFighter.setMotion(XFileCharacter.animType.downToDie);
								}
								else
								{
									oppositeFighter.setMotion(XFileCharacter.animType.downDamage);
								}
								hitPosition.Y += defender.getHeight() / 100f * 0.25f;
								break;
							default:
								oppositeFighter.setMotion(XFileCharacter.animType.damage);
								hitPosition.Y += defender.getHeight() / 100f * 0.75f;
								break;
							}
							Matrix matrixWeapon = myXFileCharacter.matrixWeapon;
							Vector3 weaponTip = new Vector3(matrixWeapon.M41, matrixWeapon.M42, matrixWeapon.M43);
							Splash.enumType splashType = Splash.enumType.none;
							// Blood sprays when cutting damage got past armour that does not turn
							// edges. Sparks fly when such armour was struck, and nothing is shown
							// for blunt damage alone.
							if (!antiEdge && 0f < edge)
							{
								splashType = Splash.enumType.blood;
							}
							else if (antiEdge)
							{
								splashType = Splash.enumType.fire;
							}
							if (splashType != Splash.enumType.none)
							{
								splash.fire(weaponTip, splashType);
							}
							string result = oppositeFighter.getLogName();
							if (!defender.checkLive())
							{
								if (defender.leader == Game.player)
								{
									result += " は死亡した！";
								}
								else
								{
									result += " を倒した！";
								}
								// Killing an opponent raises fame by (100 - fame) * victimFame /
								// 100 * 0.1. For example, 40 killing 60 adds 60 * 0.6 * 0.1 = 3.6.
								// Killing a teammate sets fame to 0.
								if (team != oppositeFighter.team)
								{
									character.fame += (100f - character.fame) * defender.fame / 100f * 0.1f;
									if (character.leader == Character.data[Game.player].leader)
									{
										TextBoxLog.writeLine(getLogName() + " の名声が上がった。");
									}
								}
								else
								{
									character.fame = 0f;
									if (character.leader == Character.data[Game.player].leader)
									{
										TextBoxLog.writeLine(getLogName() + " は名声を失った！");
									}
								}
							}
							else if (!antiEdge && 0f < edge)
							{
								if (defender.leader == Game.player)
								{
									result += " は負傷した！";
								}
								else
								{
									result += " を負傷させた！";
								}
							}
							else if (antiEdge)
							{
								if (defender.leader == Game.player)
								{
									result += " はダメージを受けた！";
								}
								else
								{
									result += " にダメージを与えた！";
								}
							}
							TextBoxLog.writeLine(result);
							// The wound is capped at getFullPower, and a dead defender has life
							// and mental set to 0.
							float fullPower = defender.getFullPower();
							if (fullPower < defender.wound)
							{
								defender.wound = fullPower;
							}
							if (!defender.checkLive())
							{
								defender.life = defender.mental = 0f;
							}
							if (defender.leader == Game.player)
							{
								FormBase.update();
							}
						}
						else
						{
							setMotion(XFileCharacter.animType.blocked);
							TextBoxLog.writeLine("攻撃は効かなかった！");
						}
						Weapon weapon = character.weapon;
						if (weapon != null)
						{
							// Each landed blow wears the weapon by getPower / 100 * 0.01, or ten
							// times as much against edge-turning armour. For example, power 80
							// gives 0.008 or 0.08. The hit armour piece loses the same amount.
							float wearRate = 0f;
							if (antiEdge)
							{
								wearRate = 0.1f;
							}
							else
							{
								wearRate = 0.01f;
							}
							float wear = character.getPower() / 100f * wearRate;
							weapon.quality -= wear;
							if (defender.equips[(int)randHitPart] != null)
							{
								defender.equips[(int)randHitPart].quality -= wear;
							}
						}
					}
					// Set after any outcome, including clashes and parries, so this swing does not
					// resolve again.
					hitCheck = true;
					// Fight skill moves 0.1% of the gap toward its potential, scaled by the
					// condition rate. Muscle moves toward 100 the same way.
					Skill skill = Character.data[id].skills[Skill.enumType.fight];
					skill.ability += (skill.potential - skill.ability) * Character.data[id].getConditionRate() * 0.001f;
					Character.data[id].muscle += (100f - Character.data[id].muscle) * Character.data[id].getConditionRate() * 0.001f;
				}
			}
			// A new action is chosen only when the current motion has run out.
			if (wait <= 0f)
			{
				Character self = Character.data[id];
				if (!self.checkLive())
				{
					// Dead characters fall by the path that matches their pose: from a hit
					// reaction to standToDie, from lying down to downToDie, and otherwise straight
					// to die.
					switch (anim)
					{
					case XFileCharacter.animType.damage:
						setMotion(XFileCharacter.animType.standToDie);
						break;
					case XFileCharacter.animType.down:
					case XFileCharacter.animType.downDamage:
						setMotion(XFileCharacter.animType.downToDie);
						break;
					default:
						setMotion(XFileCharacter.animType.die);
						break;
					}
				}
				else if (self.getSpeed() < 25)
				{
					switch (anim)
					{
					case XFileCharacter.animType.down:
					case XFileCharacter.animType.standToDown:
					case XFileCharacter.animType.downDamage:
						setMotion(XFileCharacter.animType.down);
						break;
					default:
						setMotion(XFileCharacter.animType.standToDown);
						break;
					}
				}
				else
				{
					changeTargetFighter();
					Point targetCell = new Point();
					float distance = 0f;
					if (0 <= targetFighter)
					{
						targetCell = fighters[targetFighter].point;
						distance = (float)Math.Sqrt(Math.Pow(pos.X - fighters[targetFighter].pos.X, 2.0) + Math.Pow(pos.Z - fighters[targetFighter].pos.Z, 2.0));
					}
					// dir is the unit step toward the target on each axis. With no target, targetCell
					// is (0, 0), so the fighter heads toward the field corner.
					if (targetCell.X < point.X)
					{
						dir.X = -1;
					}
					else if (point.X == targetCell.X)
					{
						dir.X = 0;
					}
					else if (point.X < targetCell.X)
					{
						dir.X = 1;
					}
					if (targetCell.Y < point.Y)
					{
						dir.Y = -1;
					}
					else if (point.Y == targetCell.Y)
					{
						dir.Y = 0;
					}
					else if (point.Y < targetCell.Y)
					{
						dir.Y = 1;
					}
					// Ranged attacks run as three motions: set, then wait, then fire. The spell or
					// arrow is launched when the wait motion ends.
					if (anim == XFileCharacter.animType.magicSet)
					{
						setMotion(XFileCharacter.animType.magicWait);
					}
					else if (anim == XFileCharacter.animType.magicWait)
					{
						if (0 <= targetFighter)
						{
							Vector3 from = new Vector3(myXFileCharacter.matrixWeapon.M41, myXFileCharacter.matrixWeapon.M42, myXFileCharacter.matrixWeapon.M43);
							Vector3 to = fighters[targetFighter].pos;
							bool success = false;
							// The spell succeeds if a roll under magery ability times the
							// condition rate, read as a percentage, comes up.
							if ((double)App.rand.NextDouble() * 100.0 < (double)self.skills[Skill.enumType.magery].ability * self.getConditionRate())
							{
								success = true;
							}
							else
							{
								success = false;
							}
							// Hits aim at 1.2 times height / 172 above the target's feet, or 0.4
							// times for a target lying down; a 172-tall target gives 1.2 units. A
							// failed spell aims 4 times as high, over the target.
							float aimHeight;
							if (success)
							{
								switch (fighters[targetFighter].anim)
								{
								case XFileCharacter.animType.downDamage:
								case XFileCharacter.animType.down:
								case XFileCharacter.animType.downToDie:
									aimHeight = 0.4f;
									break;
								default:
									aimHeight = 1.2f;
									break;
								}
							}
							else
							{
								aimHeight = 4f;
							}
							to.Y += aimHeight * Character.data[fighters[targetFighter].id].getHeight() / 172f;
							myXFileCharacter.magic.fire(from, to, success);
						}
						setMotion(XFileCharacter.animType.magicFire);
					}
					else if (anim == XFileCharacter.animType.bowSet)
					{
						setMotion(XFileCharacter.animType.bowWait);
					}
					else if (anim == XFileCharacter.animType.bowWait)
					{
						if (0 <= targetFighter)
						{
							Vector3 from = new Vector3(myXFileCharacter.matrixWeapon.M41, myXFileCharacter.matrixWeapon.M42, myXFileCharacter.matrixWeapon.M43);
							Vector3 to = fighters[targetFighter].pos;
							// Hit chance is 25 + 0.75 * archery * condition, divided by 1 +
							// distance / 25 and multiplied by 0.25 + 0.75 * weapon quality / 100.
							// For example, archery 60, condition 1, distance 10 and quality 100
							// give 70 / 1.4 * 1 = 50%. A miss aims at twice the height.
							float hitChance = 25f + 0.75f * Character.data[id].skills[Skill.enumType.archery].ability * Character.data[id].getConditionRate();
							float arrowDistance = (float)Math.Sqrt(Math.Pow(from.X - to.X, 2.0) + Math.Pow(from.Z - to.Z, 2.0));
							hitChance /= 1f + arrowDistance / 25f;
							hitChance *= 0.25f + 0.75f * Character.data[id].weapon.getQuality() / 100f;
							if ((float)App.rand.NextDouble() * 100f < hitChance)
							{
								arrows[index].hit = true;
							}
							else
							{
								arrows[index].hit = false;
							}
							float aimHeight;
							if (arrows[index].hit)
							{
								switch (fighters[targetFighter].anim)
								{
								case XFileCharacter.animType.downDamage:
								case XFileCharacter.animType.down:
								case XFileCharacter.animType.downToDie:
									aimHeight = 0.4f;
									break;
								default:
									aimHeight = 1.2f;
									break;
								}
							}
							else
							{
								aimHeight = 2f;
							}
							to.Y += aimHeight * Character.data[fighters[targetFighter].id].getHeight() / 172f;
							arrows[index].fire(from, to);
						}
						setMotion(XFileCharacter.animType.bowFire);
					}
					else if (0 > targetFighter || !Character.data[fighters[targetFighter].id].checkLive())
					{
						setMotion(XFileCharacter.animType.fight);
					}
					else if (self.weapon != null && self.weapon.model == Weapon.enumModel.wand && App.rand.Next(2) != 0)
					{
						setMotion(XFileCharacter.animType.magicSet);
						myXFileCharacter.magic.status = Magic.statusType.ready;
						Skill skill = Character.data[id].skills[Skill.enumType.magery];
						skill.ability += (skill.potential - skill.ability) * Character.data[id].getConditionRate() * 0.001f;
						self.weapon.quality -= 0.01f;
					}
					else if (self.weapon != null && self.weapon.model == Weapon.enumModel.bow && (!(10f < distance) || App.rand.Next(2) == 0))
					{
						setMotion(XFileCharacter.animType.bowSet);
						arrows[index].status = Arrow.statusType.ready;
						Skill skill = Character.data[id].skills[Skill.enumType.archery];
						skill.ability += (skill.potential - skill.ability) * Character.data[id].getConditionRate() * 0.001f;
						self.weapon.quality -= 0.01f;
					}
					else if ((self.weapon != null && (self.weapon.model == Weapon.enumModel.wand || self.weapon.model == Weapon.enumModel.bow)) || Math.Abs(targetCell.X - point.X) > 1 || Math.Abs(targetCell.Y - point.Y) > 1 || App.rand.Next(2) != 0 || fighters[targetFighter].anim == XFileCharacter.animType.damage || fighters[targetFighter].anim == XFileCharacter.animType.standToDie || fighters[targetFighter].anim == XFileCharacter.animType.die || fighters[targetFighter].anim == XFileCharacter.animType.standToDown || fighters[targetFighter].anim == XFileCharacter.animType.downDamage || fighters[targetFighter].anim == XFileCharacter.animType.downToDie)
					{
						// Only when all eight neighbouring cells are free is there a 1 in 4 chance
						// to stand still.
						if (App.rand.Next(4) == 0 && !moveCollisionCheck(-1, -1) && !moveCollisionCheck(0, -1) && !moveCollisionCheck(1, -1) && !moveCollisionCheck(-1, 0) && !moveCollisionCheck(1, 0) && !moveCollisionCheck(-1, 1) && !moveCollisionCheck(0, 1) && !moveCollisionCheck(1, 1))
						{
							setMotion(XFileCharacter.animType.fight);
						}
						else if (dir.X == 0 && dir.Y < 0)
						{
							// When the direct step is blocked, the two diagonals toward the target
							// are tried first, then the sideways steps. If all are blocked, dir is
							// kept and the fighter stands instead of walking.
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(-1, -1))
								{
									dir = new Point(-1, -1);
								}
								else if (!moveCollisionCheck(1, -1))
								{
									dir = new Point(1, -1);
								}
								else if (!moveCollisionCheck(-1, 0))
								{
									dir = new Point(-1, 0);
								}
								else if (!moveCollisionCheck(1, 0))
								{
									dir = new Point(1, 0);
								}
							}
						}
						else if (dir.X == 0 && 0 < dir.Y)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(1, 1))
								{
									dir = new Point(1, 1);
								}
								else if (!moveCollisionCheck(-1, 1))
								{
									dir = new Point(-1, 1);
								}
								else if (!moveCollisionCheck(1, 0))
								{
									dir = new Point(1, 0);
								}
								else if (!moveCollisionCheck(-1, 0))
								{
									dir = new Point(-1, 0);
								}
							}
						}
						else if (dir.X < 0 && dir.Y == 0)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(-1, 1))
								{
									dir = new Point(-1, 1);
								}
								else if (!moveCollisionCheck(-1, -1))
								{
									dir = new Point(-1, -1);
								}
								else if (!moveCollisionCheck(0, 1))
								{
									dir = new Point(0, 1);
								}
								else if (!moveCollisionCheck(0, -1))
								{
									dir = new Point(0, -1);
								}
							}
						}
						else if (0 < dir.X && dir.Y == 0)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(1, -1))
								{
									dir = new Point(1, -1);
								}
								else if (!moveCollisionCheck(1, 1))
								{
									dir = new Point(1, 1);
								}
								else if (!moveCollisionCheck(0, -1))
								{
									dir = new Point(0, -1);
								}
								else if (!moveCollisionCheck(0, 1))
								{
									dir = new Point(0, 1);
								}
							}
						}
						else if (dir.X < 0 && dir.Y < 0)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(-1, 0))
								{
									dir = new Point(-1, 0);
								}
								else if (!moveCollisionCheck(0, -1))
								{
									dir = new Point(0, -1);
								}
								else if (!moveCollisionCheck(-1, 1))
								{
									dir = new Point(-1, 1);
								}
								else if (!moveCollisionCheck(1, -1))
								{
									dir = new Point(1, -1);
								}
							}
						}
						else if (0 < dir.X && dir.Y < 0)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(0, -1))
								{
									dir = new Point(0, -1);
								}
								else if (!moveCollisionCheck(1, 0))
								{
									dir = new Point(1, 0);
								}
								else if (!moveCollisionCheck(-1, -1))
								{
									dir = new Point(-1, -1);
								}
								else if (!moveCollisionCheck(1, 1))
								{
									dir = new Point(1, 1);
								}
							}
						}
						else if (dir.X < 0 && 0 < dir.Y)
						{
							if (moveCollisionCheck(dir))
							{
								if (!moveCollisionCheck(0, 1))
								{
									dir = new Point(0, 1);
								}
								else if (!moveCollisionCheck(-1, 0))
								{
									dir = new Point(-1, 0);
								}
								else if (!moveCollisionCheck(1, 1))
								{
									dir = new Point(1, 1);
								}
								else if (!moveCollisionCheck(-1, -1))
								{
									dir = new Point(-1, -1);
								}
							}
						}
						else if (0 < dir.X && 0 < dir.Y && moveCollisionCheck(dir))
						{
							if (!moveCollisionCheck(1, 0))
							{
								dir = new Point(1, 0);
							}
							else if (!moveCollisionCheck(0, 1))
							{
								dir = new Point(0, 1);
							}
							else if (!moveCollisionCheck(1, -1))
							{
								dir = new Point(1, -1);
							}
							else if (!moveCollisionCheck(-1, 1))
							{
								dir = new Point(-1, 1);
							}
						}
					}
					else
					{
						// A melee attack starts here against an adjacent target.
						XFileCharacter.animType attack;
						switch (fighters[targetFighter].anim)
						{
						case XFileCharacter.animType.downDamage:
						case XFileCharacter.animType.down:
						case XFileCharacter.animType.downToDie:
						case XFileCharacter.animType.die:
							attack = XFileCharacter.animType.attackY;
							break;
						default:
							// Picks attackX, attackY or attackZ, so this depends on the
							// enum's order. A target that is down is always struck with attackY.
							attack = (XFileCharacter.animType)((int)XFileCharacter.animType.attackX + App.rand.Next(3));
							break;
						}
						setMotion(attack);
						hitCheck = false;
					}
					// If no branch above started a new motion, the fighter walks when it has a
					// direction whose cell is free and stands otherwise.
					if (wait <= 0f)
					{
						// A zero dir, or a dir whose cell is blocked, makes the fighter stand.
						if (dir != new Point(0, 0) && !moveCollisionCheck(dir))
						{
							setMotion(XFileCharacter.animType.fightWalk);
						}
						else
						{
							setMotion(XFileCharacter.animType.fight);
						}
					}
					// A standing fighter picks its nearest enemy again.
					if (anim == XFileCharacter.animType.fight)
					{
						changeTargetFighter();
					}
					if (anim == XFileCharacter.animType.fightWalk)
					{
						// nextPoint reserves the destination from now on. point moves onto it once
						// wait drops below 30.
						nextPoint = new Point(point.X + dir.X, point.Y + dir.Y);
					}
				}
				// The equipment check below runs at every decision. Any piece at quality 0 or less
				// is unequipped into goods if a slot is free, and is removed either way.
				lastPoint = point;
				if (self.weapon != null && self.weapon.quality <= 0f)
				{
					TextBoxLog.writeLine(getLogName() + " の " + self.weapon.getName() + " は使い物にならなくなってしまった！");
					self.weapon.quality = 0f;
					int emptyID = self.goods.getEmptyID();
					if (0 <= emptyID)
					{
						self.goods[emptyID] = self.weapon;
					}
					self.weapon = null;
				}
				if (self.shield != null && self.shield.quality <= 0f)
				{
					TextBoxLog.writeLine(getLogName() + " の " + self.shield.getName() + " は使い物にならなくなってしまった！");
					self.shield.quality = 0f;
					int emptyID = self.goods.getEmptyID();
					if (0 <= emptyID)
					{
						self.goods[emptyID] = self.shield;
					}
					self.shield = null;
				}
				for (int i = 0; i < (int)Equip.enumPart.len; i++)
				{
					if (self.equips[i] != null && self.equips[i].quality <= 0f)
					{
						TextBoxLog.writeLine(getLogName() + " の " + self.equips[i].getName() + " は使い物にならなくなってしまった！");
						self.equips[i].quality = 0f;
						int emptyID = self.goods.getEmptyID();
						if (0 <= emptyID)
						{
							self.goods[emptyID] = self.equips[i];
						}
						self.equips[i] = null;
					}
				}
			}
			// The step commits halfway, so for the second half other fighters' checks see this
			// fighter in its new cell.
			if (wait < 30f)
			{
				point = nextPoint;
			}
			if (anim == XFileCharacter.animType.fightWalk)
			{
				// Walking interpolates in cell units by the elapsed fraction (60 - wait) / 60;
				// wait 15 puts the fighter 0.75 of the way. Row Y is carried in Z until the
				// conversion below.
				Vector3 from = new Vector3(lastPoint.X, 0f, lastPoint.Y);
				Vector3 to = new Vector3(nextPoint.X, 0f, nextPoint.Y);
				pos = Vector3.Lerp(from, to, (waitMax - wait) / waitMax);
			}
			else
			{
				pos = new Vector3(point.X, 0f, point.Y);
			}
			pos = new Vector3((pos.X + 0.5f) * fieldScale, 0f, -(pos.Z + 0.5f) * fieldScale);
			// In stance and ranged motions the fighter faces its target; in all other motions it
			// faces dir. Both use atan2(dx, dz), where (0, -1) gives pi and (1, 0) gives -pi/2.
			switch (anim)
			{
			case XFileCharacter.animType.fight:
			case XFileCharacter.animType.bowSet:
			case XFileCharacter.animType.bowWait:
			case XFileCharacter.animType.bowFire:
			case XFileCharacter.animType.magicSet:
			case XFileCharacter.animType.magicWait:
			case XFileCharacter.animType.magicFire:
				if (0 <= targetFighter)
				{
					rot.Y = (float)Math.Atan2(pos.X - fighters[targetFighter].pos.X, pos.Z - fighters[targetFighter].pos.Z);
				}
				break;
			default:
				if (dir.X == 0 && dir.Y == -1)
				{
					rot.Y = (float)Math.PI;
				}
				else if (dir.X == 0 && dir.Y == 1)
				{
					rot.Y = 0f;
				}
				else if (dir.X == -1 && dir.Y == 0)
				{
					rot.Y = (float)Math.PI / 2;
				}
				else if (dir.X == 1 && dir.Y == 0)
				{
					rot.Y = -(float)Math.PI / 2;
				}
				else if (dir.X == -1 && dir.Y == -1)
				{
					rot.Y = (float)(Math.PI * 3 / 4);
				}
				else if (dir.X == 1 && dir.Y == -1)
				{
					rot.Y = -(float)(Math.PI * 3 / 4);
				}
				else if (dir.X == -1 && dir.Y == 1)
				{
					rot.Y = (float)Math.PI / 4;
				}
				else if (dir.X == 1 && dir.Y == 1)
				{
					rot.Y = -(float)Math.PI / 4;
				}
				break;
			}
			// rot is wrapped by 2 pi to lie within pi of lastRot so the smoothing turns the short
			// way. If the two are still more than pi apart, lastRot jumps by pi toward rot.
			if (0f <= lastRot.Y && rot.Y < lastRot.Y - Math.PI)
			{
				rot.Y += (float)Math.PI * 2;
			}
			else if (lastRot.Y + Math.PI < rot.Y)
			{
				rot.Y -= (float)Math.PI * 2;
			}
			if (Math.PI < Math.Abs(rot.Y - lastRot.Y))
			{
				if (lastRot.Y < rot.Y)
				{
					lastRot.Y += (float)Math.PI;
				}
				else if (rot.Y < lastRot.Y)
				{
					lastRot.Y -= (float)Math.PI;
				}
			}
			// outPos moves halfway toward the new position each frame, while the rotation keeps
			// 90% of the last value.
			outPos = Vector3.Lerp(pos, lastPos, 0.5f);
			outRot = Vector3.Lerp(rot, lastRot, 0.9f);
			// The ground reddens under a wounded fighter only during damage, standToDie, die,
			// standToDown and down.
			if (0f < character.wound && (anim == XFileCharacter.animType.damage || anim == XFileCharacter.animType.standToDie || anim == XFileCharacter.animType.die || anim == XFileCharacter.animType.standToDown || anim == XFileCharacter.animType.down))
			{
				fieldBlood();
			}
			myXFileCharacter.update();
			lastPos = outPos;
			lastRot = outRot;
		}

		public void draw()
		{
			// The mesh is rotated about Y, then placed at the smoothed position.
			device.Transform.World = Matrix.RotationY(outRot.Y) * Matrix.Translation(outPos);
			myXFileCharacter.render();
		}
	}

	private enum enumLight
	{
		morning,
		day,
		evening,
		night,
		dungeon,
		/// <summary>
		/// len counts the moods and is never chosen as a mood itself.
		/// </summary>
		len
	}
}
