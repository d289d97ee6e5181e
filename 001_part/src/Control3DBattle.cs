using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

/// <summary>
/// Battle screen control. The constructor gathers every living character on the player's map cell
/// and dungeon depth, places them on a 64×64 grid and sets up the buffers. update() advances one
/// fixed 60 fps frame of combat and ends the battle in victory or defeat. render() draws the scene.
/// </summary>
public class Control3DBattle : Control3D
{
	private static float fps = 60f;
	private static Size fieldSize = new Size(64, 64);
	private const int starLen = 1024;
	private const float cameraFarMax = 8f;
	private const float cameraFarMin = 4f;
	private const float fieldScale = 1.25f;
	private float cameraFar = 6f;
	private VertexBuffer vertexBufferField;
	private VertexBuffer vertexBufferShadow;
	private VertexBuffer vertexBufferStar;
	private Vector3[] starPos;
	private Color[] starColor;
	private Vector3 lastCameraTarget = new Vector3();
	private Vector3 lastCameraPos = new Vector3();
	private Vector3 cameraTarget;
	private Vector3 cameraPos;
	private Vector3 outCameraTarget = new Vector3();
	private Vector3 outCameraPos = new Vector3();
	private Control3DBattle.enumLight light;
	public static Control3DBattle.Fighter[] fighters;
	public static Primitive.Collection prims;
	public static Splash splash;
	public static Arrow[] arrows;

	public Control3DBattle()
	{
		// Collects every living character on the same map point and depth as the player, including
		// the player. The first num entries of array become the fighters, in Character.data order,
		// so fighter index k matches arrows[k].
		Character[] array = new Character[Character.data.len];
		int num = 0;
		for (int i = 0; i < Character.data.len; i++)
		{
			Character character = Character.data[i];
			if (character != null && character.point == Character.data[Game.player].point && character.depth == Character.data[Game.player].depth && character.checkLive())
			{
				array[num] = character;
				num++;
			}
		}

		base.Text = "戦闘";
		base.Size = new Size(640, 480);
		base.MouseWheel += new MouseEventHandler(this.FormBattle_MouseWheel);
		if (0 < Character.data[Game.player].depth)
		{
			this.light = Control3DBattle.enumLight.dungeon;
		}
		else
		{
			// Rolls 24 equally likely outcomes. 0–4 and 20–23 give night (9 of 24), 5–7 morning
			// (3), 17–19 evening (3), and the default 8–16 day (9). Dungeon battles always use
			// dungeon light.
			switch (App.rand.Next(24))
			{
			case 0:
			case 1:
			case 2:
			case 3:
			case 4:
				this.light = Control3DBattle.enumLight.night;
				break;
			case 5:
			case 6:
			case 7:
				this.light = Control3DBattle.enumLight.morning;
				break;
			default:
				this.light = Control3DBattle.enumLight.day;
				break;
			case 17:
			case 18:
			case 19:
				this.light = Control3DBattle.enumLight.evening;
				break;
			case 20:
			case 21:
			case 22:
			case 23:
				this.light = Control3DBattle.enumLight.night;
				break;
			}
		}
		this.viewport.MinZ = 1f;
		// The far plane is 64 × 1.25 = 80 units, the full width of the field. Fog in render() ends
		// at half of this.
		this.viewport.MaxZ = (float)fieldSize.Width * 1.25f;
		// Four vertices per cell give a separate two-triangle strip for each of the 64×64 cells.
		this.vertexBufferField = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), fieldSize.Width * fieldSize.Height * 4, this.device, Usage.None, CustomVertex.PositionNormalColored.Format, Pool.Default);
		this.vertexBufferField.Created += new EventHandler(this.vertexBufferField_Created);
		// The handler is called once by hand to fill the buffer now. The Created subscription lets
		// it refill the buffer whenever Direct3D recreates it in Pool.Default.
		this.vertexBufferField_Created(this.vertexBufferField, null);
		this.vertexBufferShadow = new VertexBuffer(typeof(CustomVertex.PositionColored), 10, this.device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		if (this.light == Control3DBattle.enumLight.night)
		{
			this.starPos = new Vector3[1024];
			this.starColor = new Color[1024];
			// The stars sit on a circle of radius 32 × 1.25 = 40 around the camera, at heights
			// from 0 to 20. render() keeps that circle centred on the camera.
			float num2 = (float)fieldSize.Width / 2f * 1.25f;
			for (int j = 0; j < this.starPos.Length; j++)
			{
				double num3 = 6.2831853071795862 * App.rand.NextDouble();
				this.starPos[j] = new Vector3((float)Math.Sin(num3) * num2, (float)App.rand.NextDouble() * num2 / 2f, -(float)Math.Cos(num3) * num2);
				// The alpha falls in 16..127, so the twinkle in render(), A ± A/2, stays within
				// 8..190 and never leaves the 0..255 range.
				this.starColor[j] = Color.FromArgb(App.rand.Next(16, 128), 255, 255, 128);
			}
			this.vertexBufferStar = new VertexBuffer(typeof(CustomVertex.PositionColored), 1024, this.device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		}
		else
		{
			this.vertexBufferStar = null;
		}
		// Room for 17 primitives per fighter.
		Control3DBattle.prims = new Primitive.Collection(this.device, 17 * num);
		Control3DBattle.splash = new Splash(this.device);
		// One arrow per fighter, indexed like fighters, so arrows[i] always belongs to
		// fighters[i].
		Control3DBattle.arrows = new Arrow[num];
		for (int k = 0; k < Control3DBattle.arrows.Length; k++)
		{
			Control3DBattle.arrows[k] = new Arrow(this.device);
		}
		Directory.SetCurrentDirectory(App.xFileDirectory);
		Control3DBattle.Fighter.myMeshSet = new MyMeshSet(this.device);
		Control3DBattle.Fighter.myXFileCharacterSet = new XFileCharacterSet(this.device);
		Control3DBattle.fighters = new Control3DBattle.Fighter[num];
		// Party members are placed in a 5×5 block around cell (32, 40) and enemies around (32,
		// 24). The player stands two cells behind the party block's centre, at (32, 42).
		Point point = new Point(fieldSize.Width / 2, fieldSize.Height * 5 / 8);
		Point point2 = new Point(fieldSize.Width / 2, fieldSize.Height * 3 / 8);
		Point point3 = new Point(point.X, point.Y + 2);
		for (int l = 0; l < Control3DBattle.fighters.Length; l++)
		{
			Point point4;
			if (array[l].id == Character.data[Game.player].id)
			{
				point4 = point3;
			}
			else if (array[l].leader == Character.data[Game.player].id)
			{
				Point[] array2 = new Point[25];
				int num4 = 0;
				for (int m = -2; m <= 2; m++)
				{
					for (int n = -2; n <= 2; n++)
					{
						// The player's own cell is left out of the party block so no companion is
						// placed on it.
						if (point.X + m != point3.X || point.Y + n != point3.Y)
						{
							Point point5 = new Point(point.X + m, point.Y + n);
							bool flag = false;
							if (0 < l)
							{
								// Only fighters created earlier in this loop are checked, so a
								// candidate cell is free of every fighter placed so far.
								for (int num5 = 0; num5 < l; num5++)
								{
									if (point5 == Control3DBattle.fighters[num5].point)
									{
										flag = true;
										break;
									}
								}
							}
							if (!flag)
							{
								array2[num4] = point5;
								num4++;
							}
						}
					}
				}
				point4 = array2[App.rand.Next(num4)];
			}
			else
			{
				Point[] array3 = new Point[25];
				int num6 = 0;
				for (int num7 = -2; num7 <= 2; num7++)
				{
					for (int num8 = -2; num8 <= 2; num8++)
					{
						Point point6 = new Point(point2.X + num7, point2.Y + num8);
						bool flag2 = false;
						if (0 < l)
						{
							for (int num9 = 0; num9 < l; num9++)
							{
								if (point6 == Control3DBattle.fighters[num9].point)
								{
									flag2 = true;
									break;
								}
							}
						}
						if (!flag2)
						{
							array3[num6] = point6;
							num6++;
						}
					}
				}
				point4 = array3[App.rand.Next(num6)];
			}
			Control3DBattle.fighters[l] = new Control3DBattle.Fighter(this.device, l, array[l].id, point4);
		}
		// The first camera position starts high above and behind the field. The smoothing in
		// update() makes the opening frames sweep in toward the player.
		this.lastCameraPos = new Vector3((float)fieldSize.Width / 2f * 1.25f, (float)fieldSize.Width / 2f * 1.25f, -(float)fieldSize.Height * 1.25f);
		Vector3 vector = new Vector3((float)fieldSize.Width / 2f * 1.25f, 0f, -(float)fieldSize.Height / 2f * 1.25f);
		for (int num10 = 0; num10 < Control3DBattle.fighters.Length; num10++)
		{
			if (Control3DBattle.fighters[num10].id == Game.player)
			{
				vector = Control3DBattle.fighters[num10].outPos;
			}
		}
		this.lastCameraTarget = vector;
	}

	public void update()
	{
		// The simulation always runs at a nominal 60 fps. All per-frame rates below assume one
		// call per frame.
		Control3DBattle.fps = 60f;
		for (int i = 0; i < Control3DBattle.fighters.Length; i++)
		{
			Control3DBattle.fighters[i].update();
		}
		int num = 0;
		for (int j = 0; j < Control3DBattle.fighters.Length; j++)
		{
			Control3DBattle.Fighter fighter = Control3DBattle.fighters[j];
			// Counts the player's own followers (leader == Game.player) who are not in the die
			// motion. Zero means defeat, even while enemies are still standing.
			if (Character.data[fighter.id].leader == Game.player && fighter.anim != XFileCharacter.animType.die)
			{
				num++;
			}
		}
		if (num <= 0)
		{
			TextBoxLog.writeLine("戦闘に敗北した…");
			MessageBox.Show("戦闘に敗北しました…", "敗北", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			Game.die();
			return;
		}
		int num2 = 0;
		for (int k = 0; k < Control3DBattle.fighters.Length; k++)
		{
			Control3DBattle.Fighter fighter2 = Control3DBattle.fighters[k];
			// Enemies are any fighters whose leader differs from the player's leader. This is
			// checked only after defeat, so a frame where both sides fall counts as a defeat.
			if (Character.data[fighter2.id].leader != Character.data[Game.player].leader && fighter2.anim != XFileCharacter.animType.die)
			{
				num2++;
			}
		}
		if (num2 <= 0)
		{
			TextBoxLog.writeLine("戦闘に勝利した。");
			Character character = Character.data[Character.data[Game.player].leader];
			if (character.checkLive())
			{
				for (int l = 0; l < Control3DBattle.fighters.Length; l++)
				{
					if (Character.data[Control3DBattle.fighters[l].id].leader != Character.data[Game.player].leader)
					{
						float num3 = (float)Character.data[Control3DBattle.fighters[l].id].fame;
						// Each defeated enemy raises the leader's fame by (100 − player fame) ×
						// enemy fame / 100 × 0.1. Example: player fame 20 and enemy fame 50 give
						// 80 × 50 / 100 × 0.1 = 4. Gains shrink as fame nears 100.
						character.fame += ((float)100 - Character.data[Game.player].fame) * num3 / 100f * 0.1f;
					}
				}
				TextBoxLog.writeLine("リーダーの " + character.name + " の名声が上がった。");
			}
			MessageBox.Show("戦闘に勝利しました！", "勝利", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			long num4 = 0L;
			// The loot pool holds 256 slots. An item that finds no empty slot is still taken off
			// the enemy, so it is lost.
			Goods.Collection collection = new Goods.Collection(256);
			for (int m = 0; m < Control3DBattle.fighters.Length; m++)
			{
				Character character2 = Character.data[Control3DBattle.fighters[m].id];
				if (character2.leader != Character.data[Game.player].leader)
				{
					num4 += character2.money;
					if (character2.weapon != null)
					{
						int emptyID = collection.getEmptyID();
						if (0 <= emptyID)
						{
							collection[emptyID] = character2.weapon;
						}
						character2.weapon = null;
					}
					if (character2.shield != null)
					{
						int emptyID2 = collection.getEmptyID();
						if (0 <= emptyID2)
						{
							collection[emptyID2] = character2.shield;
						}
						character2.shield = null;
					}
					for (int n = 0; n < 6; n++)
					{
						if (character2.equips[n] != null)
						{
							int emptyID3 = collection.getEmptyID();
							if (0 <= emptyID3)
							{
								collection[emptyID3] = character2.equips[n];
							}
							character2.equips[n] = null;
						}
					}
					for (int num5 = 0; num5 < character2.goods.len; num5++)
					{
						if (character2.goods[num5] != null)
						{
							int emptyID4 = collection.getEmptyID();
							if (0 <= emptyID4)
							{
								collection[emptyID4] = character2.goods[num5];
							}
							character2.goods[num5] = null;
						}
					}
					int emptyID5 = collection.getEmptyID();
					if (0 <= emptyID5)
					{
						// A Head item made from the enemy is added as loot before the character
						// record is cleared.
						collection[emptyID5] = new Head(character2);
					}
					// The enemy character is removed only after all its gear, goods and money have
					// been taken.
					Character.clear(character2.id);
				}
			}
			if (0L < num4)
			{
				Character.data[Game.player].money += num4;
				MessageBox.Show("戦利金 " + Util.lToString(num4) + " を獲得しました。", "Freedom Fantasy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			if (0 < collection.count)
			{
				using (FormTrade formTrade = new FormTrade(collection, Character.data[Game.player].goods, "戦利品", "所持品", "戦利品"))
				{
					formTrade.ShowDialog();
				}
			}
			// Read before Dispose so the next screen is chosen from the player's current location.
			Point point = Character.data[Game.player].point;
			base.Dispose();
			FormBase.control3DBattle = null;
			if (!Character.data[Game.player].checkLive())
			{
				Game.die();
				return;
			}
			// The battle returns to the dungeon view only when the player's point belongs to a
			// dungeon and the depth is 1 or more. Otherwise it returns to the world map.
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
			for (int num6 = 0; num6 < Control3DBattle.fighters.Length; num6++)
			{
				Character character3 = Character.data[Control3DBattle.fighters[num6].id];
				XFileCharacter myXFileCharacter = Control3DBattle.fighters[num6].myXFileCharacter;
				Weapon weapon = character3.weapon;
				if (weapon != null)
				{
					switch (weapon.model)
					{
					case Weapon.enumModel.wand:
						myXFileCharacter.magic.update(Control3DBattle.fps);
						break;
					case Weapon.enumModel.bow:
						Control3DBattle.arrows[num6].update(Control3DBattle.fps);
						break;
					default:
						if (weapon.material == Goods.enumMaterial.balrog)
						{
							myXFileCharacter.fire.update(Control3DBattle.fps);
						}
						break;
					}
					if (Control3DBattle.fighters[num6].targetFighter >= 0)
					{
						// targetFighter stays fixed while a spell or arrow is in flight (see
						// changeTargetFighter), so the result lands on the fighter that was aimed
						// at.
						Control3DBattle.Fighter fighter3 = Control3DBattle.fighters[Control3DBattle.fighters[num6].targetFighter];
						if (weapon.model == Weapon.enumModel.wand)
						{
							Magic magic = myXFileCharacter.magic;
							// A spell resolves once, when it reaches end. Setting status to hit or
							// none afterwards stops a second resolution on the next frame.
							if (magic.status == Magic.statusType.end)
							{
								TextBoxLog.writeLine(Control3DBattle.fighters[num6].getLogName() + " は " + fighter3.getLogName() + " に魔法を唱えた！");
								if (magic.success)
								{
									// Cancels the target's reserved step, so a hit fighter stays
									// in its cell.
									fighter3.nextPoint = fighter3.point;
									XFileCharacter.animType animType = XFileCharacter.animType.damage;
									XFileCharacter.animType anim = fighter3.anim;
									switch (anim)
									{
									case XFileCharacter.animType.down:
									case XFileCharacter.animType.downDamage:
									case XFileCharacter.animType.downToDie:
										animType = XFileCharacter.animType.downDamage;
										break;
									}
									fighter3.setMotion(animType);
									TextBoxLog.writeLine(fighter3.getLogName() + " にヒット！");
									Character.data[fighter3.id].life -= character3.getBeat();
									Character.data[fighter3.id].wound += character3.getEdge();
									if (!Character.data[fighter3.id].checkLive())
									{
										// A killed fighter has life and mental forced to 0, and
										// wound capped at full power, so the stored values stay
										// within range.
										Character.data[fighter3.id].life = Character.data[fighter3.id].mental = 0f;
										float fullPower = Character.data[fighter3.id].getFullPower();
										if (fullPower < Character.data[fighter3.id].wound)
										{
											Character.data[fighter3.id].wound = fullPower;
										}
										string text = fighter3.getLogName();
										if (Character.data[fighter3.id].leader == Character.data[Game.player].leader)
										{
											text += " は死んでしまった！";
										}
										else
										{
											text += " を倒した！";
										}
										TextBoxLog.writeLine(text);
										// The side panel is refreshed only when a direct follower
										// of the player is hurt.
										if (Character.data[fighter3.id].leader == Game.player)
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
							Arrow arrow = Control3DBattle.arrows[num6];
							Arrow.statusType status2 = arrow.status;
							if (status2 == Arrow.statusType.end)
							{
								TextBoxLog.writeLine(Control3DBattle.fighters[num6].getLogName() + " は " + Control3DBattle.fighters[Control3DBattle.fighters[num6].targetFighter].getLogName() + " に弓を射た！");
								// The arrow's damage applies only while the target is still alive.
								// A target that is already dead only gets the log line.
								if (Character.data[fighter3.id].checkLive() && arrow.status == Arrow.statusType.end)
								{
									if (arrow.hit)
									{
										fighter3.nextPoint = fighter3.point;
										Equip.enumPart randHitPart = Control3DBattle.getRandHitPart();
										Shield shield = Character.data[fighter3.id].shield;
										Equip equip = Character.data[fighter3.id].equips[(int)randHitPart];
										bool flag = false;
										// The parry roll is a percentage: getParry() of 30 blocks
										// about 30% of arrow hits.
										if ((float)App.rand.NextDouble() * 100f < Character.data[fighter3.id].getParry())
										{
											TextBoxLog.writeLine(shield.getName() + " に弾かれた！");
											flag = true;
										}
										else if (equip != null && equip.getAntiEdge())
										{
											TextBoxLog.writeLine(equip.getName() + " に弾かれた！");
											flag = true;
										}
										if (flag)
										{
											Control3DBattle.splash.fire(arrow.endPosition, Splash.enumType.fire);
										}
										else
										{
											XFileCharacter.animType animType2 = XFileCharacter.animType.damage;
											switch (fighter3.anim)
											{
											case XFileCharacter.animType.down:
											case XFileCharacter.animType.downDamage:
											case XFileCharacter.animType.downToDie:
												animType2 = XFileCharacter.animType.downDamage;
												break;
											}
											fighter3.setMotion(animType2);
											Control3DBattle.splash.fire(arrow.endPosition, Splash.enumType.blood);
											Character.data[fighter3.id].life -= character3.getBeat();
											Character.data[fighter3.id].wound += character3.getEdge();
											TextBoxLog.writeLine(Equip.parts[(int)randHitPart].name + " にヒット！");
											if (!Character.data[fighter3.id].checkLive())
											{
												float fullPower2 = Character.data[fighter3.id].getFullPower();
												if (Character.data[fighter3.id].life < 0f)
												{
													Character.data[fighter3.id].life = 0f;
												}
												if (fullPower2 < Character.data[fighter3.id].wound)
												{
													Character.data[fighter3.id].wound = fullPower2;
												}
												string text2 = fighter3.getLogName();
												if (Character.data[fighter3.id].leader == Character.data[Game.player].leader)
												{
													text2 += " は死んでしまった！";
												}
												else
												{
													text2 += " を倒した！";
												}
												TextBoxLog.writeLine(text2);
												if (Character.data[fighter3.id].leader == Game.player)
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
								// Resetting to none makes each arrow resolve exactly once.
								arrow.status = Arrow.statusType.none;
							}
						}
					}
				}
			}
			// The shared splash effect advances once a frame.
			Control3DBattle.splash.update(Control3DBattle.fps);
			Control3DBattle.Fighter fighter4 = Control3DBattle.fighters[0];
			for (int num7 = 0; num7 < Control3DBattle.fighters.Length; num7++)
			{
				// Falls back to fighters[0] for the camera if the player's entry is not found.
				if (Character.data[Control3DBattle.fighters[num7].id] == Character.data[Game.player])
				{
					fighter4 = Control3DBattle.fighters[num7];
					break;
				}
			}
			if (0 <= fighter4.targetFighter)
			{
				Control3DBattle.Fighter fighter5 = Control3DBattle.fighters[fighter4.targetFighter];
				this.cameraTarget = new Vector3(fighter5.outPos.X, 0f, fighter5.outPos.Z);
				// The angle from the target to the player, turned by π/8 (22.5°). This keeps the
				// camera behind the player and a little to the side, so the target is not hidden
				// behind the player.
				float num8 = (float)Math.Atan2((double)(fighter4.outPos.X - fighter5.outPos.X), (double)(fighter4.outPos.Z - fighter5.outPos.Z)) - 0.3926991f;
				// The camera height is the character's height in centimetres converted to units,
				// plus 1. Example: 170 gives 2.7.
				this.cameraPos = new Vector3(fighter4.outPos.X + (float)Math.Sin((double)num8) * this.cameraFar, (float)Character.data[fighter4.id].getHeight() / 100f + 1f, fighter4.outPos.Z + (float)Math.Cos((double)num8) * this.cameraFar);
			}
			else
			{
				this.cameraTarget = new Vector3(fighter4.outPos.X, (float)Character.data[fighter4.id].getHeight() / 100f / 2f, fighter4.outPos.Z);
				this.cameraPos = new Vector3(fighter4.outPos.X, (float)Character.data[fighter4.id].getHeight() / 100f + 1f, fighter4.outPos.Z - this.cameraFar);
			}
			// Each frame moves the camera only 2.5% of the way to its goal, which smooths cuts
			// when the target changes. lastCamera* must be updated right after to keep this
			// exponential chase.
			this.outCameraPos = Vector3.Lerp(this.cameraPos, this.lastCameraPos, 0.975f);
			this.outCameraTarget = Vector3.Lerp(this.cameraTarget, this.lastCameraTarget, 0.975f);
			this.lastCameraPos = this.outCameraPos;
			this.lastCameraTarget = this.outCameraTarget;
			return;
		}
	}

	public void render()
	{
		this.device.Lights[0].Type = LightType.Directional;
		this.device.RenderState.FogVertexMode = FogMode.Linear;
		switch (this.light)
		{
		case Control3DBattle.enumLight.morning:
			this.device.Lights[0].Diffuse = Color.FromArgb(255, 255, 255);
			this.device.Lights[0].Ambient = Color.FromArgb(128, 128, 128);
			this.device.RenderState.FogColor = Color.FromArgb(255, 255, 255);
			this.device.RenderState.FogEnd = this.viewport.MaxZ / 2f;
			this.device.RenderState.FogStart = 0f;
			this.device.Lights[0].Direction = new Vector3(-1f, -0.25f, 0f);
			break;
		case Control3DBattle.enumLight.day:
			this.device.Lights[0].Diffuse = Color.FromArgb(255, 255, 255);
			this.device.Lights[0].Ambient = Color.FromArgb(128, 128, 128);
			this.device.RenderState.FogColor = Color.FromArgb(128, 128, 255);
			this.device.RenderState.FogEnd = this.viewport.MaxZ / 2f;
			this.device.RenderState.FogStart = this.viewport.MaxZ / 4f;
			this.device.Lights[0].Direction = new Vector3(0f, -1f, 1f);
			break;
		case Control3DBattle.enumLight.evening:
			this.device.Lights[0].Diffuse = Color.FromArgb(255, 128, 0);
			this.device.Lights[0].Ambient = Color.FromArgb(128, 64, 0);
			this.device.RenderState.FogColor = Color.FromArgb(255, 64, 0);
			this.device.RenderState.FogEnd = this.viewport.MaxZ / 2f;
			this.device.RenderState.FogStart = 0f;
			this.device.Lights[0].Direction = new Vector3(1f, -0.25f, 0f);
			break;
		case Control3DBattle.enumLight.night:
			this.device.Lights[0].Ambient = Color.FromArgb(64, 64, 128);
			this.device.Lights[0].Diffuse = Color.FromArgb(64, 64, 128);
			this.device.RenderState.FogColor = Color.FromArgb(16, 16, 32);
			this.device.RenderState.FogEnd = this.viewport.MaxZ / 2f;
			this.device.RenderState.FogStart = this.viewport.MaxZ / 4f;
			this.device.Lights[0].Direction = new Vector3(0f, -1f, 0f);
			break;
		case Control3DBattle.enumLight.dungeon:
			this.device.Lights[0].Diffuse = Color.FromArgb(64, 64, 64);
			this.device.Lights[0].Ambient = Color.FromArgb(64, 64, 64);
			this.device.RenderState.FogColor = Color.FromArgb(0, 0, 0);
			this.device.RenderState.FogEnd = this.viewport.MaxZ / 2f;
			this.device.RenderState.FogStart = 0f;
			this.device.Lights[0].Direction = new Vector3(0f, -1f, 0f);
			break;
		}
		this.viewport.X = this.ClientRectangle.X;
		this.viewport.Y = this.ClientRectangle.Y;
		this.viewport.Width = this.ClientRectangle.Width;
		this.viewport.Height = this.ClientRectangle.Height;
		this.device.Transform.World = Matrix.Identity;
		this.device.Transform.View = Matrix.LookAtLH(this.outCameraPos, this.outCameraTarget, new Vector3(0f, 1f, 0f));
		// A 45° vertical field of view.
		this.device.Transform.Projection = Matrix.PerspectiveFovLH(0.7853982f, (float)this.viewport.Width / (float)this.viewport.Height, this.viewport.MinZ, this.viewport.MaxZ);
		this.device.RenderState.AlphaBlendEnable = true;
		this.device.RenderState.SourceBlend = Blend.SourceAlpha;
		this.device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
		this.device.RenderState.Lighting = true;
		this.device.Lights[0].Enabled = true;
		this.device.BeginScene();
		// Clearing to the fog colour makes the empty sky match fully fogged ground.
		this.device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, this.device.RenderState.FogColor, 1f, 0);
		Control3DBattle.prims.clear();
		if (this.vertexBufferStar != null)
		{
			VertexBuffer vertexBuffer = this.vertexBufferStar;
			CustomVertex.PositionColored[] array = (CustomVertex.PositionColored[])vertexBuffer.Lock(0, LockFlags.None);
			for (int i = 0; i < 1024; i++)
			{
				array[i].Position = this.starPos[i];
				// The alpha is picked at random every frame, so the stars twinkle.
				array[i].Color = Color.FromArgb(this.starColor[i].A + (int)((float)Math.Sin(App.rand.NextDouble() * 3.1415926535897931 * 2.0) * (float)this.starColor[i].A / 2f), (int)this.starColor[i].R, (int)this.starColor[i].G, (int)this.starColor[i].B).ToArgb();
			}
			vertexBuffer.Unlock();
			// Stars follow the camera horizontally, so the star circle can never be approached.
			this.device.Transform.World = Matrix.Translation(new Vector3(this.outCameraPos.X, 0f, this.outCameraPos.Z));
			// Stars and ground are drawn with the depth buffer off, so they always stay behind the
			// fighters drawn later.
			this.device.RenderState.ZBufferEnable = false;
			this.device.RenderState.Lighting = false;
			this.device.RenderState.SourceBlend = Blend.SourceAlpha;
			// Destination-alpha blending is used here and again for prims at the end.
			this.device.RenderState.DestinationBlend = Blend.DestinationAlpha;
			this.device.RenderState.FogEnable = false;
			this.device.VertexFormat = CustomVertex.PositionColored.Format;
			this.device.SetStreamSource(0, vertexBuffer, 0);
			this.device.DrawPrimitives(PrimitiveType.PointList, 0, 1024);
		}
		Material material = new Material();
		material.Ambient = Color.Gray;
		material.Diffuse = Color.White;
		this.device.Material = material;
		this.device.Transform.World = Matrix.Identity;
		this.device.RenderState.ZBufferEnable = false;
		this.device.RenderState.Lighting = true;
		this.device.RenderState.SourceBlend = Blend.SourceAlpha;
		this.device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
		this.device.RenderState.FogEnable = true;
		this.device.VertexFormat = CustomVertex.PositionNormalColored.Format;
		this.device.SetStreamSource(0, this.vertexBufferField, 0);
		for (int j = 0; j < Control3DBattle.fieldSize.Height; j++)
		{
			for (int k = 0; k < Control3DBattle.fieldSize.Width; k++)
			{
				// Cell (x, y) starts at vertex (64·y + x)·4. Example: cell (1, 2) starts at 516.
				int num = (Control3DBattle.fieldSize.Width * j + k) * 4;
				this.device.DrawPrimitives(PrimitiveType.TriangleStrip, num, 2);
			}
		}
		VertexBuffer vertexBuffer2 = this.vertexBufferShadow;
		CustomVertex.PositionColored[] array2 = (CustomVertex.PositionColored[])vertexBuffer2.Lock(0, LockFlags.None);
		// The centre of the shadow fan is half-transparent black, and the rim is fully
		// transparent, so the shadow fades outward.
		array2[0].Position = new Vector3(0f, 0f, 0f);
		array2[0].Color = Color.FromArgb(128, 0, 0, 0).ToArgb();
		// Nine rim points at 45° steps. Points 1 and 9 both sit at 45° (π/4 and 9π/4), closing the
		// 8-triangle fan.
		for (int l = 1; l < 10; l++)
		{
			float num2 = 1f;
			float num3 = 0.7853982f * (float)l;
			array2[l].Position = new Vector3((float)Math.Sin((double)num3) * num2, 0f, (float)Math.Cos((double)num3) * num2);
			array2[l].Color = Color.FromArgb(0, 0, 0, 0).ToArgb();
		}
		vertexBuffer2.Unlock();
		this.device.RenderState.Lighting = false;
		this.device.VertexFormat = CustomVertex.PositionColored.Format;
		this.device.SetStreamSource(0, vertexBuffer2, 0);
		for (int m = 0; m < Control3DBattle.fighters.Length; m++)
		{
			switch (this.light)
			{
			case Control3DBattle.enumLight.morning:
				// Shadows stretch and shift away from the light. Morning light points toward −x,
				// so the shadow goes to −x. Evening light points toward +x. Day light has a +z
				// part, so the shadow goes to +z. Night and dungeon shadows are plain discs.
				this.device.Transform.World = Matrix.Scaling(4f, 1f, 1f) * Matrix.Translation(-3f, 0f, 0f) * Matrix.Translation(Control3DBattle.fighters[m].outPos);
				break;
			case Control3DBattle.enumLight.day:
				this.device.Transform.World = Matrix.Scaling(1f, 1f, 2f) * Matrix.Translation(0f, 0f, 1f) * Matrix.Translation(Control3DBattle.fighters[m].outPos);
				break;
			case Control3DBattle.enumLight.evening:
				this.device.Transform.World = Matrix.Scaling(4f, 1f, 1f) * Matrix.Translation(3f, 0f, 0f) * Matrix.Translation(Control3DBattle.fighters[m].outPos);
				break;
			default:
				this.device.Transform.World = Matrix.Translation(Control3DBattle.fighters[m].outPos);
				break;
			}
			this.device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 8);
		}
		this.device.RenderState.Lighting = true;
		this.device.RenderState.ZBufferEnable = true;
		this.device.RenderState.AlphaBlendEnable = true;
		for (int n = 0; n < Control3DBattle.fighters.Length; n++)
		{
			Control3DBattle.fighters[n].draw();
		}
		for (int num4 = 0; num4 < Control3DBattle.arrows.Length; num4++)
		{
			// Each arrow is drawn in its owner's weapon space. The world matrix is restored
			// afterwards so later drawing is not moved.
			Matrix world = this.device.Transform.World;
			this.device.Transform.World = Control3DBattle.fighters[num4].myXFileCharacter.matrixWeapon;
			Control3DBattle.arrows[num4].render();
			this.device.Transform.World = world;
		}
		Control3DBattle.splash.render();
		this.device.RenderState.Lighting = false;
		this.device.RenderState.FogEnable = false;
		this.device.RenderState.AlphaBlendEnable = true;
		this.device.RenderState.SourceBlend = Blend.SourceAlpha;
		this.device.RenderState.DestinationBlend = Blend.DestinationAlpha;
		// Prims are collected during the fighter draws, then sorted and drawn last without fog or
		// lighting.
		Control3DBattle.prims.sort();
		Control3DBattle.prims.render();
		this.device.EndScene();
		this.device.Present();
	}

	/// <summary>
	/// Fills every cell quad. Outer vertices take the fog colour with zero alpha, so the field edge
	/// fades into the fog. Interior corners get a random ground colour.
	/// </summary>
	private void vertexBufferField_Created(object sender, EventArgs e)
	{
		VertexBuffer vertexBuffer = (VertexBuffer)sender;
		float num = 1.25f;
		CustomVertex.PositionNormalColored[] array = (CustomVertex.PositionNormalColored[])vertexBuffer.Lock(0, LockFlags.None);
		for (int i = 0; i < Control3DBattle.fieldSize.Height; i++)
		{
			for (int j = 0; j < Control3DBattle.fieldSize.Width; j++)
			{
				int num2 = (Control3DBattle.fieldSize.Width * i + j) * 4;
				array[num2].Position = new Vector3(((float)j + 0.5f) * num, 0f, -((float)i + 0.5f) * num);
				array[num2 + 1].Position = new Vector3(((float)j + 1.5f) * num, 0f, -((float)i + 0.5f) * num);
				array[num2 + 2].Position = new Vector3(((float)j + 0.5f) * num, 0f, -((float)i + 1.5f) * num);
				array[num2 + 3].Position = new Vector3(((float)j + 1.5f) * num, 0f, -((float)i + 1.5f) * num);
				for (int k = 0; k < 4; k++)
				{
					array[num2 + k].Normal = new Vector3(0f, 1f, 0f);
					array[num2 + k].Color = Color.FromArgb(0, this.device.RenderState.FogColor).ToArgb();
				}
			}
		}
		for (int l = 1; l < Control3DBattle.fieldSize.Height - 1; l++)
		{
			for (int m = 1; m < Control3DBattle.fieldSize.Width - 1; m++)
			{
				int num3;
				int num4;
				int num5;
				if (0 < Character.data[Game.player].depth)
				{
					Color color = Dungeon.data[Dungeon.getID(Character.data[Game.player].point)].floor[Character.data[Game.player].depth].color;
					// Dungeon floor colour is brightened by a factor of 1.25 to 2.25, with each
					// channel clamped to 255.
					float num6 = 1.25f + (float)App.rand.NextDouble();
					num3 = (int)((float)color.R * num6);
					if (255 < num3)
					{
						num3 = 255;
					}
					num4 = (int)((float)color.G * num6);
					if (255 < num4)
					{
						num4 = 255;
					}
					num5 = (int)((float)color.B * num6);
					if (255 < num5)
					{
						num5 = 255;
					}
				}
				else
				{
					// Outdoor ground: green 96..159, red 50–100% of green, blue 12.5–25% of red.
					// This gives earthy greens.
					num4 = App.rand.Next(96, 160);
					num3 = App.rand.Next((int)((float)num4 * 0.5f), (int)((float)num4 * 1f));
					num5 = App.rand.Next((int)((float)num3 * 0.125f), (int)((float)num3 * 0.25f));
				}
				// Grid corner (m, l) is shared by four quads: vertex 3 of the upper-left quad, 2
				// of the upper-right, 1 of the lower-left and 0 of the lower-right. Writing all
				// four keeps the colouring seamless. Border rows and columns are skipped so every
				// neighbouring index stays in range.
				array[(Control3DBattle.fieldSize.Width * (l - 1) + (m - 1)) * 4 + 3].Color = array[(Control3DBattle.fieldSize.Width * (l - 1) + m) * 4 + 2].Color = array[(Control3DBattle.fieldSize.Width * l + (m - 1)) * 4 + 1].Color = array[(Control3DBattle.fieldSize.Width * l + m) * 4].Color = Color.FromArgb(num3, num4, num5).ToArgb();
			}
		}
		vertexBuffer.Unlock();
	}

	/// <summary>
	/// Builds grid lines: (64+1) horizontal and (64+1) vertical lines, each two vertices, for 260
	/// vertices in all.
	/// </summary>
	private void vertexBufferGrid_Created(object sender, EventArgs e)
	{
		VertexBuffer vertexBuffer = (VertexBuffer)sender;
		float num = 1.25f;
		CustomVertex.PositionColored[] array = (CustomVertex.PositionColored[])vertexBuffer.Lock(0, LockFlags.None);
		for (int i = 0; i <= Control3DBattle.fieldSize.Height; i++)
		{
			int num2 = i * 2;
			array[num2].Position = new Vector3(0f, 0f, -(float)i * num);
			array[num2 + 1].Position = new Vector3((float)Control3DBattle.fieldSize.Width * num, 0f, -(float)i * num);
			array[num2].Color = array[num2 + 1].Color = Color.FromArgb(128, 128, 128).ToArgb();
		}
		for (int j = 0; j <= Control3DBattle.fieldSize.Width; j++)
		{
			int num3 = (Control3DBattle.fieldSize.Height + 1 + j) * 2;
			array[num3].Position = new Vector3((float)j * num, 0f, 0f);
			array[num3 + 1].Position = new Vector3((float)j * num, 0f, -(float)Control3DBattle.fieldSize.Height * num);
			array[num3].Color = array[num3 + 1].Color = Color.FromArgb(128, 128, 128).ToArgb();
		}
		vertexBuffer.Unlock();
	}

	private void FormBattle_MouseWheel(object sender, MouseEventArgs e)
	{
		// One wheel notch (delta 120) moves the camera by one unit. Distance is clamped to the
		// range 4..8.
		this.cameraFar -= e.Delta / 120f;
		if (this.cameraFar < 4f)
		{
			this.cameraFar = 4f;
		}
		if (8f < this.cameraFar)
		{
			this.cameraFar = 8f;
		}
	}

	/// <summary>
	/// Picks an equipment slot with probability equal to its rate, by subtracting cumulative rates.
	/// If the draw passes all six rates, head is returned.
	/// </summary>
	private static Equip.enumPart getRandHitPart()
	{
		float num = (float)App.rand.NextDouble();
		for (int i = 0; i < 6; i++)
		{
			if (num < Equip.parts[i].rate)
			{
				return (Equip.enumPart)i;
			}
			num -= Equip.parts[i].rate;
		}
		return Equip.enumPart.head;
	}

	/// <summary>
	/// One fighter on the grid. point is its current cell, nextPoint the cell reserved for its
	/// step, and wait counts down a 60-tick motion. pos is the cell's world position, and
	/// outPos/outRot are the smoothed values that are drawn.
	/// </summary>
	public class Fighter
	{
		public const float waitMax = 60f;
		private Device device;
		public int index;
		public Point point = default(Point);
		public Point lastPoint = default(Point);
		public Point nextPoint = default(Point);
		public Point dir = default(Point);
		public int team;
		public int id;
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
		public int targetFighter = -1;
		public bool hitCheck;
		public static MyMeshSet myMeshSet;
		public static XFileCharacterSet myXFileCharacterSet;
		public XFileCharacter myXFileCharacter;

		public Fighter(Device _device, int _index, int _id, Point _point)
		{
			this.device = _device;
			this.index = _index;
			this.id = _id;
			this.myXFileCharacter = new XFileCharacter(this.device, Fighter.myMeshSet, Fighter.myXFileCharacterSet, this.id, Control3DBattle.prims);
			this.point = (this.lastPoint = (this.nextPoint = _point));
			// These start on the cell corner without the half-cell offset. The first update()
			// moves them to the cell centre.
			this.pos = (this.lastPos = (this.outPos = new Vector3((float)this.point.X * 1.25f, 0f, (float)(-(float)this.point.Y) * 1.25f)));
			this.dir = default(Point);
			// Team 0 is everyone following the player's leader. Everyone else is team 1.
			if (Character.data[this.id].leader == Character.data[Game.player].leader)
			{
				this.team = 0;
				return;
			}
			this.team = 1;
		}

		public string getLogName()
		{
			Character character = Character.data[this.id];
			return character.name + "(" + Character.getTribeName(character.tribe) + ")";
		}

		/// <summary>
		/// A step is blocked when it leaves the 64×64 field or lands on a cell that another fighter
		/// occupies or has reserved as nextPoint.
		/// </summary>
		private bool moveCollisionCheck(Point _dir)
		{
			Point point = new Point(this.point.X + _dir.X, this.point.Y + _dir.Y);
			if (point.X < 0 || Control3DBattle.fieldSize.Width <= point.X || point.Y < 0 || Control3DBattle.fieldSize.Height <= point.Y)
			{
				return true;
			}
			for (int i = 0; i < Control3DBattle.fighters.Length; i++)
			{
				if (i != this.index && (point.Equals(Control3DBattle.fighters[i].point) || point.Equals(Control3DBattle.fighters[i].nextPoint)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the fighter standing in the adjacent cell in direction _dir. With several
		/// matches the last index wins, and null means the cell is empty.
		/// </summary>
		private Fighter getOppositeFighter(Point _dir)
		{
			Point point = new Point(this.point.X + _dir.X, this.point.Y + _dir.Y);
			int num = -1;
			for (int i = 0; i < Control3DBattle.fighters.Length; i++)
			{
				if (i != this.index && point.Equals(Control3DBattle.fighters[i].point))
				{
					num = i;
				}
			}
			if (num < 0)
			{
				return null;
			}
			return Control3DBattle.fighters[num];
		}

		private bool moveCollisionCheck(int _directionX, int _directionY)
		{
			return this.moveCollisionCheck(new Point(_directionX, _directionY));
		}

		private int changeTargetFighter()
		{
			int num = -1;
			float num2 = 0f;
			XFileCharacter xFileCharacter = this.myXFileCharacter;
			// The target is not changed while a spell or arrow is being prepared, so the shot
			// keeps its target.
			if (xFileCharacter.magic.status == Magic.statusType.start || Control3DBattle.arrows[this.index].status == Arrow.statusType.start)
			{
				return this.targetFighter;
			}
			for (int i = 0; i < Control3DBattle.fighters.Length; i++)
			{
				if (i != this.index && this.team != Control3DBattle.fighters[i].team && Character.data[Control3DBattle.fighters[i].id].checkLive())
				{
					// Picks the nearest living fighter of the other team by ground distance. Ties
					// keep the lower index, and the result is −1 when none is left.
					float num3 = (float)Math.Sqrt(Math.Pow((double)(Control3DBattle.fighters[this.index].pos.X - Control3DBattle.fighters[i].pos.X), 2.0) + Math.Pow((double)(Control3DBattle.fighters[this.index].pos.Z - Control3DBattle.fighters[i].pos.Z), 2.0));
					if (num == -1)
					{
						num = i;
						num2 = num3;
					}
					else if (num3 < num2)
					{
						num = i;
						num2 = num3;
					}
				}
			}
			return this.targetFighter = num;
		}

		private void fieldBlood()
		{
			// Reddens the blood-stained cell corner by 1 in red and −1 in green and blue per call,
			// up to the byte limits. It runs every frame while a wounded fighter is hurt or down,
			// so stains build up over time.
			CustomVertex.PositionNormalColored[] array = (CustomVertex.PositionNormalColored[])FormBase.control3DBattle.vertexBufferField.Lock(0, LockFlags.None);
			Color color = Color.FromArgb(array[(Control3DBattle.fieldSize.Width * this.point.Y + this.point.X) * 4].Color);
			int num = (int)color.R;
			int num2 = (int)color.G;
			int num3 = (int)color.B;
			if (num < 255)
			{
				num++;
			}
			if (0 < num2)
			{
				num2--;
			}
			if (0 < num3)
			{
				num3--;
			}
			// Uses the same four-quad shared-corner write as the field fill. point must not be on
			// row 0 or column 0, or the neighbouring indices go negative.
			array[(Control3DBattle.fieldSize.Width * (this.point.Y - 1) + (this.point.X - 1)) * 4 + 3].Color = (array[(Control3DBattle.fieldSize.Width * (this.point.Y - 1) + this.point.X) * 4 + 2].Color = (array[(Control3DBattle.fieldSize.Width * this.point.Y + (this.point.X - 1)) * 4 + 1].Color = (array[(Control3DBattle.fieldSize.Width * this.point.Y + this.point.X) * 4].Color = Color.FromArgb(num, num2, num3).ToArgb())));
			FormBase.control3DBattle.vertexBufferField.Unlock();
		}

		public void setMotion(XFileCharacter.animType _anim)
		{
			this.anim = _anim;
			// Every motion lasts 60 wait units. update() subtracts speed each frame.
			this.wait = 60f;
			this.myXFileCharacter.setMotion(XFileCharacter.anims[(int)this.anim].startTime, XFileCharacter.anims[(int)this.anim].endTime);
		}

		public void update()
		{
			Character character = Character.data[this.id];
			float beat = character.getBeat();
			float edge = character.getEdge();
			this.speed = 0f;
			XFileCharacter.animType animType = this.anim;
			if (animType != XFileCharacter.animType.damage && animType != XFileCharacter.animType.standToDie && animType != XFileCharacter.animType.standToDown && animType != XFileCharacter.animType.down && animType != XFileCharacter.animType.downDamage && animType != XFileCharacter.animType.downToDie && animType != XFileCharacter.animType.die)
			{
				// Example of normal motion speed: getSpeed() of 50 subtracts 0.5 per frame, so a
				// motion takes 120 frames. Hurt, falling and dying motions always run at 1 per
				// frame.
				this.speed = 60f / Control3DBattle.fps * (float)character.getSpeed() / 100f;
			}
			else
			{
				this.speed = 1f;
			}
			this.wait -= this.speed;
			this.myXFileCharacter.speed = this.speed;
			Fighter oppositeFighter = this.getOppositeFighter(this.dir);
			if (this.anim == XFileCharacter.animType.attackX || this.anim == XFileCharacter.animType.attackY || this.anim == XFileCharacter.animType.attackZ)
			{
				// A swing is resolved once, when wait reaches the midpoint of 30, guarded by
				// hitCheck. A target already dying or falling is not struck again.
				if (oppositeFighter != null && Character.data[oppositeFighter.id].checkLive() && !this.hitCheck && this.wait <= 30f && oppositeFighter.anim != XFileCharacter.animType.standToDie && oppositeFighter.anim != XFileCharacter.animType.standToDown && oppositeFighter.anim != XFileCharacter.animType.downToDie && oppositeFighter.anim != XFileCharacter.animType.die)
				{
					oppositeFighter.nextPoint = oppositeFighter.point;
					Character character2 = Character.data[oppositeFighter.id];
					bool flag = false;
					Point point = new Point(oppositeFighter.point.X + oppositeFighter.dir.X, oppositeFighter.point.Y + oppositeFighter.dir.Y);
					string text = this.getLogName() + " が " + oppositeFighter.getLogName() + " を";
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
					// The hit goes straight through when the defender is not facing the attacker's
					// cell or is falling or down.
					if (!this.point.Equals(point) || oppositeFighter.anim == XFileCharacter.animType.standToDown || oppositeFighter.anim == XFileCharacter.animType.down || oppositeFighter.anim == XFileCharacter.animType.downDamage || oppositeFighter.anim == XFileCharacter.animType.downToDie)
					{
						flag = true;
					}
					else
					{
						float beat2 = character2.getBeat();
						// Two armed fighters clash when the defender is in its own swing with wait
						// between 30 and 45.
						if ((this.anim == XFileCharacter.animType.attackX || this.anim == XFileCharacter.animType.attackY || this.anim == XFileCharacter.animType.attackZ) && character.weapon != null && character2.weapon != null && (oppositeFighter.anim == XFileCharacter.animType.attackX || oppositeFighter.anim == XFileCharacter.animType.attackY || oppositeFighter.anim == XFileCharacter.animType.attackZ) && 30f <= oppositeFighter.wait && oppositeFighter.wait < 45f)
						{
							// A fighter overpowers the other only when its beat is more than 25%
							// higher. Example: 10 beats 7.9 but not 8. Otherwise both are blocked.
							if (beat2 * 1.25f < beat)
							{
								this.hitCheck = false;
								oppositeFighter.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("相手の攻撃を弾いた！");
							}
							else if (beat * 1.25f < beat2)
							{
								this.setMotion(XFileCharacter.animType.blocked);
								oppositeFighter.hitCheck = false;
								TextBoxLog.writeLine("相手の攻撃に跳ね返された！");
							}
							else
							{
								this.setMotion(XFileCharacter.animType.blocked);
								oppositeFighter.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("相手と打ち分けた！");
							}
							Vector3 position = Vector3.Lerp(this.outPos, oppositeFighter.outPos, 0.5f);
							position.Y += ((float)Character.data[this.id].getHeight() + (float)character2.getHeight()) / 2f / 100f;
							Control3DBattle.splash.fire(position, Splash.enumType.fire);
						}
						else if ((float)App.rand.NextDouble() * 100f < character2.getParry())
						{
							if (beat2 * 1.25f < beat)
							{
								this.hitCheck = false;
								oppositeFighter.setMotion(XFileCharacter.animType.block);
								TextBoxLog.writeLine("体勢を崩した！");
							}
							else if (beat * 1.25f < beat2)
							{
								this.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("跳ね返された！");
							}
							else
							{
								oppositeFighter.setMotion(XFileCharacter.animType.block);
								this.setMotion(XFileCharacter.animType.blocked);
								TextBoxLog.writeLine("ガードされた！");
							}
							Matrix matrixWeapon = this.myXFileCharacter.matrixWeapon;
							Vector3 position2 = new Vector3(matrixWeapon.M41, matrixWeapon.M42, matrixWeapon.M43);
							Control3DBattle.splash.fire(position2, Splash.enumType.fire);
						}
						else
						{
							flag = true;
						}
					}
					if (flag)
					{
						bool antiEdge = false;
						Equip.enumPart randHitPart = Control3DBattle.getRandHitPart();
						string text2 = "";
						if (character2.equips[(int)randHitPart] != null)
						{
							// Armour on the struck slot reduces both beat and edge by its
							// anti-beat value. Nothing is dealt when neither stays above zero.
							beat -= character2.equips[(int)randHitPart].getAntiBeat();
							edge -= character2.equips[(int)randHitPart].getAntiBeat();
							antiEdge = character2.equips[(int)randHitPart].getAntiEdge();
							text2 = character2.equips[(int)randHitPart].getName();
						}
						else
						{
							text2 = Equip.parts[(int)randHitPart].name;
						}
						text2 += "にヒット！";
						TextBoxLog.writeLine(text2);
						if (0f < beat || 0f < edge)
						{
							if (0f < beat)
							{
								character2.life -= beat;
							}
							if (0f < edge)
							{
								character2.wound += edge;
							}
							Vector3 position3 = oppositeFighter.outPos;
							XFileCharacter.animType animType2 = oppositeFighter.anim;
							switch (animType2)
							{
							case XFileCharacter.animType.downDamage:
							case XFileCharacter.animType.down:
								if (!character2.checkLive())
								{
									oppositeFighter.setMotion(XFileCharacter.animType.downToDie);
								}
								else
								{
									oppositeFighter.setMotion(XFileCharacter.animType.downDamage);
								}
								// The splash height is a quarter of body height for a downed
								// target and three quarters for a standing one. Height is in
								// centimetres.
								position3.Y += (float)character2.getHeight() / 100f * 0.25f;
								break;
							default:
								oppositeFighter.setMotion(XFileCharacter.animType.damage);
								position3.Y += (float)character2.getHeight() / 100f * 0.75f;
								break;
							}
							Matrix matrixWeapon2 = this.myXFileCharacter.matrixWeapon;
							Vector3 position4 = new Vector3(matrixWeapon2.M41, matrixWeapon2.M42, matrixWeapon2.M43);
							Splash.enumType enumType = Splash.enumType.none;
							if (!antiEdge && 0f < edge)
							{
								enumType = Splash.enumType.blood;
							}
							else if (antiEdge)
							{
								enumType = Splash.enumType.fire;
							}
							if (enumType != Splash.enumType.none)
							{
								Control3DBattle.splash.fire(position4, enumType);
							}
							string text3 = oppositeFighter.getLogName();
							if (!character2.checkLive())
							{
								if (character2.leader == Game.player)
								{
									text3 += " は死亡した！";
								}
								else
								{
									text3 += " を倒した！";
								}
								if (this.team != oppositeFighter.team)
								{
									// Killing an enemy raises fame as (100 − own fame) × victim
									// fame / 100 × 0.1. Killing one of your own side resets fame
									// to 0.
									character.fame += ((float)100 - character.fame) * (float)character2.fame / 100f * 0.1f;
									if (character.leader == Character.data[Game.player].leader)
									{
										TextBoxLog.writeLine(this.getLogName() + " の名声が上がった。");
									}
								}
								else
								{
									character.fame = 0f;
									if (character.leader == Character.data[Game.player].leader)
									{
										TextBoxLog.writeLine(this.getLogName() + " は名声を失った！");
									}
								}
							}
							else if (!antiEdge && 0f < edge)
							{
								if (character2.leader == Game.player)
								{
									text3 += " は負傷した！";
								}
								else
								{
									text3 += " を負傷させた！";
								}
							}
							else if (antiEdge)
							{
								if (character2.leader == Game.player)
								{
									text3 += " はダメージを受けた！";
								}
								else
								{
									text3 += " にダメージを与えた！";
								}
							}
							TextBoxLog.writeLine(text3);
							// Wound is capped at full power, and a dead defender's life and mental
							// are set to 0.
							float fullPower = character2.getFullPower();
							if (fullPower < character2.wound)
							{
								character2.wound = fullPower;
							}
							if (!character2.checkLive())
							{
								character2.life = character2.mental = 0f;
							}
							if (character2.leader == Game.player)
							{
								FormBase.update();
							}
						}
						else
						{
							this.setMotion(XFileCharacter.animType.blocked);
							TextBoxLog.writeLine("攻撃は効かなかった！");
						}
						Weapon weapon = character.weapon;
						if (weapon != null)
						{
							float num = 0f;
							if (antiEdge)
							{
								num = 0.1f;
							}
							else
							{
								num = 0.01f;
							}
							// Wear per hit is power / 100 × rate, with rate 0.1 against anti-edge
							// armour and 0.01 otherwise. Example: power 50 gives 0.005, or 0.05.
							// The struck armour wears by the same amount.
							float num2 = character.getPower() / 100f * num;
							weapon.quality -= num2;
							if (character2.equips[(int)randHitPart] != null)
							{
								character2.equips[(int)randHitPart].quality -= num2;
							}
						}
					}
					this.hitCheck = true;
					Skill skill = Character.data[this.id].skills[Skill.enumType.fight];
					// Skill and muscle grow by 0.1% of the gap to their cap per swing, scaled by
					// condition, so they approach the cap without reaching it.
					skill.ability += (skill.potential - skill.ability) * Character.data[this.id].getConditionRate() * 0.001f;
					Character.data[this.id].muscle += (100f - Character.data[this.id].muscle) * Character.data[this.id].getConditionRate() * 0.001f;
				}
			}
			// A new decision is made only when the current motion has run out.
			if (this.wait <= 0f)
			{
				Character character3 = Character.data[this.id];
				if (!character3.checkLive())
				{
					XFileCharacter.animType animType3 = this.anim;
					switch (animType3)
					{
					case XFileCharacter.animType.damage:
						this.setMotion(XFileCharacter.animType.standToDie);
						break;
					case XFileCharacter.animType.down:
					case XFileCharacter.animType.downDamage:
						this.setMotion(XFileCharacter.animType.downToDie);
						break;
					default:
						this.setMotion(XFileCharacter.animType.die);
						break;
					}
				}
				else if (character3.getSpeed() < 25)
				{
					XFileCharacter.animType animType4 = this.anim;
					switch (animType4)
					{
					case XFileCharacter.animType.down:
					case XFileCharacter.animType.standToDown:
					case XFileCharacter.animType.downDamage:
						this.setMotion(XFileCharacter.animType.down);
						break;
					default:
						this.setMotion(XFileCharacter.animType.standToDown);
						break;
					}
				}
				else
				{
					this.changeTargetFighter();
					Point point = default(Point);
					float num3 = 0f;
					if (0 <= this.targetFighter)
					{
						point = Control3DBattle.fighters[this.targetFighter].point;
						num3 = (float)Math.Sqrt(Math.Pow((double)(this.pos.X - Control3DBattle.fighters[this.targetFighter].pos.X), 2.0) + Math.Pow((double)(this.pos.Z - Control3DBattle.fighters[this.targetFighter].pos.Z), 2.0));
					}
					// dir is the unit step toward the target on each axis. With no target, point
					// is (0, 0), so the fighter heads toward the field corner.
					if (point.X < this.point.X)
					{
						this.dir.X = -1;
					}
					else if (this.point.X == point.X)
					{
						this.dir.X = 0;
					}
					else if (this.point.X < point.X)
					{
						this.dir.X = 1;
					}
					if (point.Y < this.point.Y)
					{
						this.dir.Y = -1;
					}
					else if (this.point.Y == point.Y)
					{
						this.dir.Y = 0;
					}
					else if (this.point.Y < point.Y)
					{
						this.dir.Y = 1;
					}
					if (this.anim == XFileCharacter.animType.magicSet)
					{
						this.setMotion(XFileCharacter.animType.magicWait);
					}
					else if (this.anim == XFileCharacter.animType.magicWait)
					{
						if (0 <= this.targetFighter)
						{
							Vector3 pos = new Vector3(this.myXFileCharacter.matrixWeapon.M41, this.myXFileCharacter.matrixWeapon.M42, this.myXFileCharacter.matrixWeapon.M43);
							Vector3 pos2 = Control3DBattle.fighters[this.targetFighter].pos;
							bool success = false;
							// Spell success chance is magery ability × condition, in percent.
							if ((double)App.rand.NextDouble() * 100.0 < (double)character3.skills[Skill.enumType.magery].ability * character3.getConditionRate())
							{
								success = true;
							}
							else
							{
								success = false;
							}
							float num4;
							if (success)
							{
								XFileCharacter.animType animType5 = Control3DBattle.fighters[this.targetFighter].anim;
								switch (animType5)
								{
								case XFileCharacter.animType.downDamage:
								case XFileCharacter.animType.down:
								case XFileCharacter.animType.downToDie:
									num4 = 0.4f;
									break;
								default:
									num4 = 1.2f;
									break;
								}
							}
							else
							{
								num4 = 4f;
							}
							// The aim height is scaled by target height over 172. A failed spell
							// aims four heights up so it flies overhead.
							pos2.Y += num4 * (float)Character.data[Control3DBattle.fighters[this.targetFighter].id].getHeight() / 172f;
							this.myXFileCharacter.magic.fire(pos, pos2, success);
						}
						this.setMotion(XFileCharacter.animType.magicFire);
					}
					else if (this.anim == XFileCharacter.animType.bowSet)
					{
						this.setMotion(XFileCharacter.animType.bowWait);
					}
					else if (this.anim == XFileCharacter.animType.bowWait)
					{
						if (0 <= this.targetFighter)
						{
							Vector3 vector = new Vector3(this.myXFileCharacter.matrixWeapon.M41, this.myXFileCharacter.matrixWeapon.M42, this.myXFileCharacter.matrixWeapon.M43);
							Vector3 vector2 = Control3DBattle.fighters[this.targetFighter].pos;
							// Arrow hit chance: 25 + 0.75 × archery × condition, divided by (1 +
							// distance / 25), then scaled by 0.25..1 with weapon quality. Example:
							// ability 60, condition 1, distance 25, quality 100 gives 70 / 2 × 1 =
							// 35%.
							float num5 = 25f + 0.75f * Character.data[this.id].skills[Skill.enumType.archery].ability * Character.data[this.id].getConditionRate();
							float num6 = (float)Math.Sqrt(Math.Pow((double)(vector.X - vector2.X), 2.0) + Math.Pow((double)(vector.Z - vector2.Z), 2.0));
							num5 /= 1f + num6 / 25f;
							num5 *= 0.25f + 0.75f * Character.data[this.id].weapon.getQuality() / 100f;
							if ((float)App.rand.NextDouble() * 100f < num5)
							{
								Control3DBattle.arrows[this.index].hit = true;
							}
							else
							{
								Control3DBattle.arrows[this.index].hit = false;
							}
							float num7;
							if (Control3DBattle.arrows[this.index].hit)
							{
								XFileCharacter.animType animType6 = Control3DBattle.fighters[this.targetFighter].anim;
								switch (animType6)
								{
								case XFileCharacter.animType.downDamage:
								case XFileCharacter.animType.down:
								case XFileCharacter.animType.downToDie:
									num7 = 0.4f;
									break;
								default:
									num7 = 1.2f;
									break;
								}
							}
							else
							{
								num7 = 2f;
							}
							vector2.Y += num7 * (float)Character.data[Control3DBattle.fighters[this.targetFighter].id].getHeight() / 172f;
							Control3DBattle.arrows[this.index].fire(vector, vector2);
						}
						this.setMotion(XFileCharacter.animType.bowFire);
					}
					else if (0 > this.targetFighter || !Character.data[Control3DBattle.fighters[this.targetFighter].id].checkLive())
					{
						this.setMotion(XFileCharacter.animType.fight);
					}
					else if (character3.weapon != null && character3.weapon.model == Weapon.enumModel.wand && App.rand.Next(2) != 0)
					{
						this.setMotion(XFileCharacter.animType.magicSet);
						this.myXFileCharacter.magic.status = Magic.statusType.ready;
						Skill skill2 = Character.data[this.id].skills[Skill.enumType.magery];
						skill2.ability += (skill2.potential - skill2.ability) * Character.data[this.id].getConditionRate() * 0.001f;
						character3.weapon.quality -= 0.01f;
					}
					else if (character3.weapon != null && character3.weapon.model == Weapon.enumModel.bow && (!(10f < num3) || App.rand.Next(2) == 0))
					{
						this.setMotion(XFileCharacter.animType.bowSet);
						Control3DBattle.arrows[this.index].status = Arrow.statusType.ready;
						Skill skill3 = Character.data[this.id].skills[Skill.enumType.archery];
						skill3.ability += (skill3.potential - skill3.ability) * Character.data[this.id].getConditionRate() * 0.001f;
						character3.weapon.quality -= 0.01f;
					}
					else if ((character3.weapon != null && (character3.weapon.model == Weapon.enumModel.wand || character3.weapon.model == Weapon.enumModel.bow)) || Math.Abs(point.X - this.point.X) > 1 || Math.Abs(point.Y - this.point.Y) > 1 || App.rand.Next(2) != 0 || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.damage || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.standToDie || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.die || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.standToDown || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.downDamage || Control3DBattle.fighters[this.targetFighter].anim == XFileCharacter.animType.downToDie)
					{
						// A quarter of the time, a fighter with all eight neighbours free stands
						// still instead of walking.
						if (App.rand.Next(4) == 0 && !this.moveCollisionCheck(-1, -1) && !this.moveCollisionCheck(0, -1) && !this.moveCollisionCheck(1, -1) && !this.moveCollisionCheck(-1, 0) && !this.moveCollisionCheck(1, 0) && !this.moveCollisionCheck(-1, 1) && !this.moveCollisionCheck(0, 1) && !this.moveCollisionCheck(1, 1))
						{
							this.setMotion(XFileCharacter.animType.fight);
						}
						else if (this.dir.X == 0 && this.dir.Y < 0)
						{
							// When the direct step is blocked, the two diagonals toward the target
							// are tried first, then the sideways steps. If all are blocked, dir is
							// kept and the fighter stands instead of walking.
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(-1, -1))
								{
									this.dir = new Point(-1, -1);
								}
								else if (!this.moveCollisionCheck(1, -1))
								{
									this.dir = new Point(1, -1);
								}
								else if (!this.moveCollisionCheck(-1, 0))
								{
									this.dir = new Point(-1, 0);
								}
								else if (!this.moveCollisionCheck(1, 0))
								{
									this.dir = new Point(1, 0);
								}
							}
						}
						else if (this.dir.X == 0 && 0 < this.dir.Y)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(1, 1))
								{
									this.dir = new Point(1, 1);
								}
								else if (!this.moveCollisionCheck(-1, 1))
								{
									this.dir = new Point(-1, 1);
								}
								else if (!this.moveCollisionCheck(1, 0))
								{
									this.dir = new Point(1, 0);
								}
								else if (!this.moveCollisionCheck(-1, 0))
								{
									this.dir = new Point(-1, 0);
								}
							}
						}
						else if (this.dir.X < 0 && this.dir.Y == 0)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(-1, 1))
								{
									this.dir = new Point(-1, 1);
								}
								else if (!this.moveCollisionCheck(-1, -1))
								{
									this.dir = new Point(-1, -1);
								}
								else if (!this.moveCollisionCheck(0, 1))
								{
									this.dir = new Point(0, 1);
								}
								else if (!this.moveCollisionCheck(0, -1))
								{
									this.dir = new Point(0, -1);
								}
							}
						}
						else if (0 < this.dir.X && this.dir.Y == 0)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(1, -1))
								{
									this.dir = new Point(1, -1);
								}
								else if (!this.moveCollisionCheck(1, 1))
								{
									this.dir = new Point(1, 1);
								}
								else if (!this.moveCollisionCheck(0, -1))
								{
									this.dir = new Point(0, -1);
								}
								else if (!this.moveCollisionCheck(0, 1))
								{
									this.dir = new Point(0, 1);
								}
							}
						}
						else if (this.dir.X < 0 && this.dir.Y < 0)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(-1, 0))
								{
									this.dir = new Point(-1, 0);
								}
								else if (!this.moveCollisionCheck(0, -1))
								{
									this.dir = new Point(0, -1);
								}
								else if (!this.moveCollisionCheck(-1, 1))
								{
									this.dir = new Point(-1, 1);
								}
								else if (!this.moveCollisionCheck(1, -1))
								{
									this.dir = new Point(1, -1);
								}
							}
						}
						else if (0 < this.dir.X && this.dir.Y < 0)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(0, -1))
								{
									this.dir = new Point(0, -1);
								}
								else if (!this.moveCollisionCheck(1, 0))
								{
									this.dir = new Point(1, 0);
								}
								else if (!this.moveCollisionCheck(-1, -1))
								{
									this.dir = new Point(-1, -1);
								}
								else if (!this.moveCollisionCheck(1, 1))
								{
									this.dir = new Point(1, 1);
								}
							}
						}
						else if (this.dir.X < 0 && 0 < this.dir.Y)
						{
							if (this.moveCollisionCheck(this.dir))
							{
								if (!this.moveCollisionCheck(0, 1))
								{
									this.dir = new Point(0, 1);
								}
								else if (!this.moveCollisionCheck(-1, 0))
								{
									this.dir = new Point(-1, 0);
								}
								else if (!this.moveCollisionCheck(1, 1))
								{
									this.dir = new Point(1, 1);
								}
								else if (!this.moveCollisionCheck(-1, -1))
								{
									this.dir = new Point(-1, -1);
								}
							}
						}
						else if (0 < this.dir.X && 0 < this.dir.Y && this.moveCollisionCheck(this.dir))
						{
							if (!this.moveCollisionCheck(1, 0))
							{
								this.dir = new Point(1, 0);
							}
							else if (!this.moveCollisionCheck(0, 1))
							{
								this.dir = new Point(0, 1);
							}
							else if (!this.moveCollisionCheck(1, -1))
							{
								this.dir = new Point(1, -1);
							}
							else if (!this.moveCollisionCheck(-1, 1))
							{
								this.dir = new Point(-1, 1);
							}
						}
					}
					else
					{
						XFileCharacter.animType animType7 = Control3DBattle.fighters[this.targetFighter].anim;
						XFileCharacter.animType animType8;
						switch (animType7)
						{
						case XFileCharacter.animType.downDamage:
						case XFileCharacter.animType.down:
						case XFileCharacter.animType.downToDie:
						case XFileCharacter.animType.die:
							animType8 = XFileCharacter.animType.attackY;
							break;
						default:
							// Picks one of animType values 4, 5 or 6, so this depends on the
							// enum's order. A target that is down is always struck with attackY.
							animType8 = (XFileCharacter.animType)(4 + App.rand.Next(3));
							break;
						}
						this.setMotion(animType8);
						this.hitCheck = false;
					}
					// If no branch above started a new motion, the fighter walks when it has a
					// direction whose cell is free and stands otherwise.
					if (this.wait <= 0f)
					{
						if (this.dir != new Point(0, 0) && !this.moveCollisionCheck(this.dir))
						{
							this.setMotion(XFileCharacter.animType.fightWalk);
						}
						else
						{
							this.setMotion(XFileCharacter.animType.fight);
						}
					}
					if (this.anim == XFileCharacter.animType.fight)
					{
						this.changeTargetFighter();
					}
					if (this.anim == XFileCharacter.animType.fightWalk)
					{
						// The step's target cell is reserved here, so moveCollisionCheck in other
						// fighters sees it before point changes.
						this.nextPoint = new Point(this.point.X + this.dir.X, this.point.Y + this.dir.Y);
					}
				}
				this.lastPoint = this.point;
				// Broken gear goes into goods if there is room. Otherwise it is dropped.
				if (character3.weapon != null && character3.weapon.quality <= 0f)
				{
					TextBoxLog.writeLine(this.getLogName() + " の " + character3.weapon.getName() + " は使い物にならなくなってしまった！");
					character3.weapon.quality = 0f;
					int emptyID = character3.goods.getEmptyID();
					if (0 <= emptyID)
					{
						character3.goods[emptyID] = character3.weapon;
					}
					character3.weapon = null;
				}
				if (character3.shield != null && character3.shield.quality <= 0f)
				{
					TextBoxLog.writeLine(this.getLogName() + " の " + character3.shield.getName() + " は使い物にならなくなってしまった！");
					character3.shield.quality = 0f;
					int emptyID2 = character3.goods.getEmptyID();
					if (0 <= emptyID2)
					{
						character3.goods[emptyID2] = character3.shield;
					}
					character3.shield = null;
				}
				for (int i = 0; i < 6; i++)
				{
					if (character3.equips[i] != null && character3.equips[i].quality <= 0f)
					{
						TextBoxLog.writeLine(this.getLogName() + " の " + character3.equips[i].getName() + " は使い物にならなくなってしまった！");
						character3.equips[i].quality = 0f;
						int emptyID3 = character3.goods.getEmptyID();
						if (0 <= emptyID3)
						{
							character3.goods[emptyID3] = character3.equips[i];
						}
						character3.equips[i] = null;
					}
				}
			}
			// The fighter's cell switches to the reserved one halfway through the step.
			if (this.wait < 30f)
			{
				this.point = this.nextPoint;
			}
			if (this.anim == XFileCharacter.animType.fightWalk)
			{
				Vector3 position = new Vector3((float)this.lastPoint.X, 0f, (float)this.lastPoint.Y);
				Vector3 position2 = new Vector3((float)this.nextPoint.X, 0f, (float)this.nextPoint.Y);
				// Walking interpolates from the old cell to the new one as wait falls from 60 to
				// 0.
				this.pos = Vector3.Lerp(position, position2, (60f - this.wait) / 60f);
			}
			else
			{
				this.pos = new Vector3((float)this.point.X, 0f, (float)this.point.Y);
			}
			// Converts a cell to the world position of its centre: x = (cell + 0.5) × 1.25, and z
			// is negated. Example: cell 32 becomes 40.625.
			this.pos = new Vector3((this.pos.X + 0.5f) * 1.25f, 0f, -(this.pos.Z + 0.5f) * 1.25f);
			XFileCharacter.animType animType9 = this.anim;
			switch (animType9)
			{
			case XFileCharacter.animType.fight:
			case XFileCharacter.animType.bowSet:
			case XFileCharacter.animType.bowWait:
			case XFileCharacter.animType.bowFire:
			case XFileCharacter.animType.magicSet:
			case XFileCharacter.animType.magicWait:
			case XFileCharacter.animType.magicFire:
				if (0 <= this.targetFighter)
				{
					// Facing is the ground angle toward the target, in the same form as the camera
					// angle in Control3DBattle.update.
					this.rot.Y = (float)Math.Atan2((double)(this.pos.X - Control3DBattle.fighters[this.targetFighter].pos.X), (double)(this.pos.Z - Control3DBattle.fighters[this.targetFighter].pos.Z));
				}
				break;
			default:
				if (this.dir.X == 0 && this.dir.Y == -1)
				{
					this.rot.Y = 3.1415927f;
				}
				else if (this.dir.X == 0 && this.dir.Y == 1)
				{
					this.rot.Y = 0f;
				}
				else if (this.dir.X == -1 && this.dir.Y == 0)
				{
					this.rot.Y = 1.57079637f;
				}
				else if (this.dir.X == 1 && this.dir.Y == 0)
				{
					this.rot.Y = -1.57079637f;
				}
				else if (this.dir.X == -1 && this.dir.Y == -1)
				{
					this.rot.Y = 2.35619450f;
				}
				else if (this.dir.X == 1 && this.dir.Y == -1)
				{
					this.rot.Y = -2.35619450f;
				}
				else if (this.dir.X == -1 && this.dir.Y == 1)
				{
					this.rot.Y = 0.7853982f;
				}
				else if (this.dir.X == 1 && this.dir.Y == 1)
				{
					this.rot.Y = -0.7853982f;
				}
				break;
			}
			// Moves rot by 2π so it is within π of lastRot, letting the turn take the short way
			// round.
			if (0f <= this.lastRot.Y && this.rot.Y < this.lastRot.Y - 3.141592653589793)
			{
				this.rot.Y += 6.28318548f;
			}
			else if (this.lastRot.Y + 3.141592653589793 < this.rot.Y)
			{
				this.rot.Y -= 6.28318548f;
			}
			if (3.141592653589793 < Math.Abs(this.rot.Y - this.lastRot.Y))
			{
				if (this.lastRot.Y < this.rot.Y)
				{
					this.lastRot.Y += 3.14159274f;
				}
				else if (this.rot.Y < this.lastRot.Y)
				{
					this.lastRot.Y -= 3.14159274f;
				}
			}
			// Position follows halfway each frame and rotation 10% each frame. lastPos and lastRot
			// must take these outputs at the end so the chase continues.
			this.outPos = Vector3.Lerp(this.pos, this.lastPos, 0.5f);
			this.outRot = Vector3.Lerp(this.rot, this.lastRot, 0.9f);
			if (0f < character.wound && (this.anim == XFileCharacter.animType.damage || this.anim == XFileCharacter.animType.standToDie || this.anim == XFileCharacter.animType.die || this.anim == XFileCharacter.animType.standToDown || this.anim == XFileCharacter.animType.down))
			{
				this.fieldBlood();
			}
			this.myXFileCharacter.update();
			this.lastPos = this.outPos;
			this.lastRot = this.outRot;
		}

		public void draw()
		{
			// Rotate first, then translate, so the model turns about its own feet.
			this.device.Transform.World = Matrix.RotationY(this.outRot.Y) * Matrix.Translation(this.outPos);
			this.myXFileCharacter.render();
		}
	}

	private enum enumLight
	{
		morning,
		day,
		evening,
		night,
		dungeon,
		len
	}
}
