/*
 * Draws a jointed character model whose limb proportions, pose tweaks, colours and attached meshes
 * come from the Character entry at index id in Character.data. load reads an animation hierarchy
 * through PartAllocHierarchy, so every frame is a PartFrame tagged by name with a body part.
 * render scales the world transform by the character's height, then DrawHierarchies walks the
 * frames depth first on a shared matrix stack. For each frame it picks a body or equipment mesh
 * from the XFileCharacterSet, and it adds head, hair, weapon, shield and effect meshes from the
 * MyMeshSet. The per-character Magic and Fire objects take over the transform set for them through
 * their regist calls.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// Every method that reads character data indexes Character.data with this.id, so id must be a
/// valid index before render runs.
/// </summary>
public class XFileCharacter : XFile {
	/// <summary>
	/// Each value except none and len is an index into anims, and len equals the number of entries
	/// in that table (24).
	/// </summary>
	public enum animType {
		none = -1,
		stand = 0,
		walk,
		fight,
		fightWalk,
		attackX,
		attackY,
		attackZ,
		bowSet,
		bowWait,
		bowFire,
		bowSetFire,
		magicSet,
		magicWait,
		magicFire,
		magicSetFire,
		damage,
		block,
		blocked,
		standToDie,
		standToDown,
		down,
		downDamage,
		downToDie,
		die,
		len,
	}
	/// <summary>
	/// Holds animation time ranges per animType in the order of that enum. Entries whose start
	/// equals their end, such as fight at 200 or down at 1460, are looping single poses. The
	/// combined entries span their parts: bowSetFire 600 to 780 covers bowSet, bowWait and bowFire.
	/// </summary>
	public static XFileCharacter.Anim[] anims = new XFileCharacter.Anim[] {
		new XFileCharacter.Anim(0,    0,      true),//立つ
		new XFileCharacter.Anim(100,  160,    true),//歩く
		new XFileCharacter.Anim(200,  200,    true),//格闘
		new XFileCharacter.Anim(200,  260,    true),//格闘しながら歩く
		new XFileCharacter.Anim(300,  360,    false),//近接攻撃２
		new XFileCharacter.Anim(400,  460,    false),//近接攻撃３
		new XFileCharacter.Anim(500,  560,    false),//近接攻撃１
		new XFileCharacter.Anim(600,  660,    false),//弓を構える
		new XFileCharacter.Anim(660,  720,    false),//弓を構えて待つ
		new XFileCharacter.Anim(720,  780,    false),//弓を発射する
		new XFileCharacter.Anim(600,  780,    false),//弓を構えて発射する
		new XFileCharacter.Anim(800,  860,    false),//魔法を構える
		new XFileCharacter.Anim(860,  920,    false),//魔法を構えて待つ
		new XFileCharacter.Anim(920,  980,    false),//魔法を発射する
		new XFileCharacter.Anim(800,  980,    false),//魔法を構えて発射する
		new XFileCharacter.Anim(1000, 1060,   false),//ダメージ
		new XFileCharacter.Anim(1100, 1160,   false),//防御
		new XFileCharacter.Anim(1200, 1260,   false),//防御（被ガード）
		new XFileCharacter.Anim(1300, 1360,   false),//立状態から倒れる
		new XFileCharacter.Anim(1400, 1460,   false),//立状態からうずくまる
		new XFileCharacter.Anim(1460, 1460,   true),//うずくまる
		new XFileCharacter.Anim(1500, 1560,   false),//うずくまる状態から立つ
		new XFileCharacter.Anim(1600, 1660,   false),//うずくまる状態から倒れる
		new XFileCharacter.Anim(1660, 1660,   true),//倒れる
	};
	/// <summary>
	/// One clip within the hierarchy's animation timeline, given as start and end times plus
	/// whether it repeats.
	/// </summary>
	public class Anim {
		public float startTime;
		public float endTime;
		public bool loop;
		public Anim(float _startTime, float _endTime, bool _loop) {
			this.startTime = _startTime;
			this.endTime = _endTime;
			this.loop = _loop;
		}
	}

	/// <summary>
	/// Body part tags held by PartFrame.type. DrawHierarchies chooses rotations, scales and meshes
	/// by these values, and len is the count of parts (21).
	/// </summary>
	public enum frameType {
		root = 0,
		waist,
		rightHip,
		rightKnee,
		rightFoot,
		leftHip,
		leftKnee,
		leftFoot,
		stmach,
		breast,
		rightShoulder,
		rightElbow,
		rightHand,
		leftShoulder,
		leftElbow,
		leftHand,
		neck,
		head,
		hair,
		sword,
		shield,
		len,
	}
	/// <summary>
	/// The frame type that DrawHierarchies and getFrame cast every hierarchy frame to. It carries
	/// the part tag and the last world matrix the part was drawn with.
	/// </summary>
	public class PartFrame : DerivedFrame {
		public frameType type = new frameType();
		/// <summary>
		/// Written in DrawHierarchies as the part's scale times the stack top, so it holds the
		/// world matrix from the most recent draw.
		/// </summary>
		public Microsoft.DirectX.Matrix matrixWorld = new Microsoft.DirectX.Matrix();
	}
	/// <summary>
	/// Makes the hierarchy loader produce PartFrame objects, so that the casts to PartFrame
	/// elsewhere in this class succeed.
	/// </summary>
	public class PartAllocHierarchy : DerivedAllocHierarchy {
		/// <summary>
		/// Tags each frame by the numeric prefix of its name. The trailing underscore keeps
		/// "Frame1_" from matching "Frame10_" to "Frame17_". A name with none of these prefixes
		/// keeps the enum's default value, root.
		/// </summary>
		public override Microsoft.DirectX.Direct3D.Frame CreateFrame(string _name) {
			PartFrame df = new PartFrame();
			df.Name = _name;
			// Every frame created here is given a mesh container and an identity transform before
			// the loader fills it in.
			df.MeshContainer = new DerivedMeshContainer();
			df.TransformationMatrix = Microsoft.DirectX.Matrix.Identity;
			if (_name.StartsWith("Frame_")) {
				df.type = frameType.root;
			} else if (_name.StartsWith("Frame1_")) {
				df.type = frameType.waist;
			} else if (_name.StartsWith("Frame2_")) {
				df.type = frameType.rightHip;
			} else if (_name.StartsWith("Frame3_")) {
				df.type = frameType.rightKnee;
			} else if (_name.StartsWith("Frame4_")) {
				df.type = frameType.rightFoot;
			} else if (_name.StartsWith("Frame5_")) {
				df.type = frameType.leftHip;
			} else if (_name.StartsWith("Frame6_")) {
				df.type = frameType.leftKnee;
			} else if (_name.StartsWith("Frame7_")) {
				df.type = frameType.leftFoot;
			} else if (_name.StartsWith("Frame8_")) {
				df.type = frameType.stmach;
			} else if (_name.StartsWith("Frame9_")) {
				df.type = frameType.breast;
			} else if (_name.StartsWith("Frame10_")) {
				df.type = frameType.rightShoulder;
			} else if (_name.StartsWith("Frame11_")) {
				df.type = frameType.rightElbow;
			} else if (_name.StartsWith("Frame12_")) {
				df.type = frameType.rightHand;
			} else if (_name.StartsWith("Frame13_")) {
				df.type = frameType.leftShoulder;
			} else if (_name.StartsWith("Frame14_")) {
				df.type = frameType.leftElbow;
			} else if (_name.StartsWith("Frame15_")) {
				df.type = frameType.leftHand;
			} else if (_name.StartsWith("Frame16_")) {
				df.type = frameType.neck;
			} else if (_name.StartsWith("Frame17_")) {
				df.type = frameType.head;
			}
			return df;
		}
	}
	/// <summary>
	/// The reference height that maps to scale 1. For example, a character of height 86 is drawn at
	/// 86 / 172 = 0.5.
	/// </summary>
	public const float defaultHeight = 172;

	public MyMeshSet myMeshSet = null;
	public XFileCharacterSet myXFileCharacterSet = null;
	public Microsoft.DirectX.Matrix matrixWeapon = new Microsoft.DirectX.Matrix();
	/// <summary>
	/// Passed into both Magic and Fire, so the two effects work on the same primitive collection.
	/// </summary>
	private Primitive.Collection prims = null;
	public Magic magic = null;
	public Fire fire = null;
	public int id = 0;

	/// <summary>
	/// Loads only the given file. id stays 0, and the mesh sets, magic and fire stay null.
	/// </summary>
	public XFileCharacter(Microsoft.DirectX.Direct3D.Device _device, string _fileName) : base() {
		this.device = _device;
		this.load(_fileName);
	}

	/// <summary>
	/// A null mesh set or character set is replaced by a new one for this device; otherwise the
	/// caller's instance is shared. The effects are built before load so they exist when the model
	/// is first drawn.
	/// </summary>
	public XFileCharacter(Microsoft.DirectX.Direct3D.Device _device, MyMeshSet _myMeshSet,
	                      XFileCharacterSet _myXFileCharacterSet, int _id, Primitive.Collection _prims) : base() {
		this.device = _device;
		this.id = _id;
		this.prims = _prims;
		if (_myMeshSet != null) {
			this.myMeshSet = _myMeshSet;
		} else {
			this.myMeshSet = new MyMeshSet(this.device);
		}
		if (_myXFileCharacterSet != null) {
			this.myXFileCharacterSet = _myXFileCharacterSet;
		} else {
			this.myXFileCharacterSet = new XFileCharacterSet(this.device);
		}
		this.magic = new Magic(this.device, this.prims);
		this.fire = new Fire(this.device, this.prims);
		this.load("animation.x");
	}

	/// <summary>
	/// Replaces the matrix stack and the whole frame hierarchy, then calls initTrack on the newly
	/// loaded hierarchy.
	/// </summary>
	public void load(string _fileName) {
		this.matrixStack = new Microsoft.DirectX.MatrixStack();
		//Xファイルを読み込む
		PartAllocHierarchy allocHierarchy = new PartAllocHierarchy();
		// Loads the mesh into the managed pool, with allocHierarchy building each frame.
		this.animationRootFrame = Microsoft.DirectX.Direct3D.Mesh.LoadHierarchyFromFile(
			_fileName,
			Microsoft.DirectX.Direct3D.MeshFlags.Managed,
			this.device,
			allocHierarchy,
			null);
		this.initTrack();
	}

	/// <summary>
	/// Advances an effect only when the held weapon uses it: a wand drives magic and balrog
	/// material drives fire. Both can advance on the same call.
	/// </summary>
	private void update(float _fps) {
		if (Character.data[this.id].weapon != null) {
			Weapon.enumModel modelType = Character.data[this.id].weapon.model;
			if (modelType == Weapon.enumModel.wand) {
				this.magic.update(_fps);
			}
			if (Character.data[this.id].weapon.material == Goods.enumMaterial.balrog) {
				this.fire.update(_fps);
			}
		}
	}

	/// <summary>
	/// Sets the render states for opaque, lit, two-sided drawing. It then seeds the stack with a
	/// uniform height scale ahead of the device's current world matrix, so every part and
	/// attachment inherits that scale.
	/// </summary>
	public void render() {
		Character ch = Character.data[this.id];

		this.device.RenderState.Lighting = true;
		this.device.RenderState.AlphaBlendEnable = false;
		this.device.RenderState.CullMode = Microsoft.DirectX.Direct3D.Cull.None;
		//高さ調整
		float scaleHeight = ch.getHeight() / defaultHeight;
		// Height 129 gives 129 / 172 = 0.75 on every axis, applied in model space before the
		// existing world transform.
		this.matrixStack.LoadMatrix(Microsoft.DirectX.Matrix.Scaling(scaleHeight, scaleHeight, scaleHeight) * this.device.Transform.World);
		DrawHierarchies(this.animationRootFrame.FrameHierarchy);
	}

	/// <summary>
	/// Uses integer division for the base, then adds a sine term whose period is one second of
	/// TickCount. For _i = 64 the base is 64 / 8 * 7 = 56, and the result swings between 48 and 64.
	/// </summary>
	private int getBlink(int _i) {
		return (int)(_i / 8 * 7 + System.Math.Sin(Environment.TickCount / 1000.0 * Math.PI * 2.0) * _i / 8.0);
	}

	/// <summary>
	/// Maps a material kind to Direct3D colours. Skin and cloth come from the character, and the
	/// remaining cases are fixed colours. Any value without a case returns the Material with its
	/// default values.
	/// </summary>
	private Microsoft.DirectX.Direct3D.Material getMaterial(Goods.enumMaterial _materialType) {
		Character _ch = Character.data[this.id];
		Microsoft.DirectX.Direct3D.Material material = new Microsoft.DirectX.Direct3D.Material();
		switch (_materialType) {
		case Goods.enumMaterial.none:
			material.Diffuse = material.Ambient = _ch.skinColor;
			break;
		case Goods.enumMaterial.cloth:
			material.Diffuse = material.Ambient = _ch.clothColor;
			break;
		case Goods.enumMaterial.wood:
			material.Diffuse = material.Ambient = System.Drawing.Color.FromArgb(128, 64, 0);
			break;
		case Goods.enumMaterial.iron:
			material.Ambient = System.Drawing.Color.Black;
			material.Diffuse = System.Drawing.Color.White;
			break;
		case Goods.enumMaterial.mithril:
			material.Ambient = System.Drawing.Color.Black;
			material.Diffuse = System.Drawing.Color.White;
			material.Emissive = System.Drawing.Color.FromArgb(16, 64, 128);
			break;
		case Goods.enumMaterial.balrog:
			material.Ambient = System.Drawing.Color.Black;
			material.Diffuse = System.Drawing.Color.FromArgb(255, 64, 32);
			break;
		}
		return(material);
	}

	/// <summary>
	/// Draws one frame, then recurses into its first child while this frame's matrix is still
	/// pushed, and pops before moving to its sibling. That order lets children inherit the frame's
	/// transform while siblings share the parent's. Stats shape two things: angles and translation
	/// go into the pushed matrix and so carry on to children, while the per-part scale is applied
	/// only to this part's own mesh.
	/// </summary>
	private void DrawHierarchies(Microsoft.DirectX.Direct3D.Frame _fr) {
		PartFrame df = (PartFrame)_fr;
		Character ch = Character.data[this.id];
		float muscleGauge = 0;//ウインドウに表示させる身体の作りを決めるゲージ1. (muscle - 20) / 90;
		float fatGauge = 0;//ウインドウに表示させる身体の作りを決めるゲージ2. (fat - 20) / 90;
		float angleX = 0;
		float angleZ = 0;
		Microsoft.DirectX.Vector3 translation = new Microsoft.DirectX.Vector3(0, 0, 0);
		float unbornScaleBoost = 0;
		// Gauges are 0 at stat 20 and 1 at stat 110. For example, muscle 65 gives 0.5. Stats below
		// 20 make them negative, which thins the parts.
		muscleGauge = (ch.muscle - 20) / 90f;
		fatGauge = (ch.fat - 20) / 90f;
		// Adds a forward stoop while the current track time is inside the walk clip [100, 160) and
		// the age from getFAge is over 40. At age 80 the factor is 0.4, giving stomach +π/20,
		// breast -π/10, neck -π/5 and head +π/5 around X.
		if (anims[(int)XFileCharacter.animType.walk].startTime <= this.tracks[this.track].time && this.tracks[this.track].time < anims[(int)XFileCharacter.animType.walk].endTime && 40 < ch.getFAge()) {
			switch (df.type) {
			case frameType.stmach:
				angleX += (ch.getFAge() - 40) / 100f * (float)Math.PI / 8f;
				break;
			case frameType.breast:
				angleX -= (ch.getFAge() - 40) / 100f * (float)Math.PI / 4f;
				break;
			case frameType.neck:
				angleX -= (ch.getFAge() - 40) / 100f * (float)Math.PI / 2f;
				break;
			case frameType.head:
				angleX += (ch.getFAge() - 40) / 100f * (float)Math.PI / 2f;
				break;
			}
		}
		// Splays limbs around Z by fat and muscle. With fat 100 and muscle 100 the right shoulder
		// gets -(π/16 + π/32) = -3π/32 and the left shoulder +3π/32. The knee, stomach, breast and
		// leftElbow cases leave angleZ at 0.
		switch (df.type) {
		case frameType.rightShoulder:
			angleZ = -(ch.fat / 100f) * (float)Math.PI / 16f - (ch.muscle / 100f) * (float)Math.PI / 32f;
			break;
		case frameType.leftShoulder:
			angleZ = (ch.fat / 100f) * (float)Math.PI / 16f + (ch.muscle / 100f) * (float)Math.PI / 32f;
			break;
		case frameType.rightHip:
		case frameType.leftFoot:
			angleZ = -(ch.fat / 100f) * (float)Math.PI / 32f;
			break;
		case frameType.rightFoot:
		case frameType.leftHip:
			angleZ = (ch.fat / 100f) * (float)Math.PI / 32f;
			break;
		case frameType.leftHand:
			angleZ = -(ch.fat / 100f) * (float)Math.PI / 16f - (ch.muscle / 100f) * (float)Math.PI / 32f;
			break;
		case frameType.rightKnee:
			break;
		case frameType.leftKnee:
			break;
		case frameType.stmach:
			break;
		case frameType.breast:
			break;
		case frameType.leftElbow:
			break;
		}
		// Female frames move the shoulders 0.05 along X, applied after the frame's own transform.
		if (Character.sexType.female == ch.sex) {
			switch (df.type) {
			case frameType.rightShoulder:
				translation = new Microsoft.DirectX.Vector3(0.05f, 0, 0);
				break;
			case frameType.leftShoulder:
				translation = new Microsoft.DirectX.Vector3(-0.05f, 0, 0);
				break;
			}
			// A negative result leaves unbornScaleBoost at 0, and the torso scaling below checks
			// for that. A non-negative result is used as an index into Character.data.
			int birth = ch.getUnborn();
			if (0 <= birth) {
				// The boost starts at 1 and grows by 1.2 per unit of the other character's
				// getFAge. At age 0 the waist gains X 1/16, Y 1/4 and Z 1/2.
				unbornScaleBoost = 1 + Character.data[birth].getFAge() * 1.2f;
			}
		}
		//変換行列をスタックに積み、環境設定を記録
		this.matrixStack.Push();
		//変換行列をスタックに積む
		this.matrixStack.MultiplyMatrixLocal(Microsoft.DirectX.Matrix.RotationX(angleX) * Microsoft.DirectX.Matrix.RotationZ(angleZ) * _fr.TransformationMatrix * Microsoft.DirectX.Matrix.Translation(translation));
		// The stack top now holds RotX × RotZ × frame transform × translation × parent top.
		// CreateFrame gives every frame a container, so frames built by PartAllocHierarchy take
		// this branch.
		if (_fr.MeshContainer != null) {
			// Starts from unit scale. Each case adds terms for height, muscle, fat and pregnancy.
			// The scale is not pushed, so it affects only this part's mesh and not its children.
			Microsoft.DirectX.Vector3 scale = new Microsoft.DirectX.Vector3(1, 1, 1);
			switch (df.type) {
			case frameType.waist:
				// Here scaleHeight is the inverse ratio, so it exceeds 1 only for characters
				// shorter than 172, and they get thicker parts. At height 129 it is about 1.333,
				// and the waist gains 0.333 / 6 ≈ 0.056 on each axis.
				float scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 6f;
					scale.X += scaleBoost;
					scale.Y += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.125f;
				scale.Z += muscleGauge * 0.25f;
				scale.X += fatGauge * 0.75f;
				scale.Y += fatGauge * 0.5f;
				scale.Z += fatGauge * 1f;
				if (0 < unbornScaleBoost) {
					scale.X += unbornScaleBoost / 16f;
					scale.Y += unbornScaleBoost / 4f;
					scale.Z += unbornScaleBoost / 2f;
				}
				break;
			case frameType.stmach:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 4f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.125f;
				scale.Z += muscleGauge * 0.5f;
				scale.X += fatGauge * 0.75f;
				scale.Y += fatGauge * 0.25f;
				scale.Z += fatGauge * 1.5f;
				if (0 < unbornScaleBoost) {
					scale.X += unbornScaleBoost / 4f;
					scale.Y += unbornScaleBoost / 4f;
					scale.Z += unbornScaleBoost / 1f;
				}
				break;
			case frameType.breast:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 8f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.Z += muscleGauge * 0.75f;
				scale.X += fatGauge * 0.125f;
				scale.Y += fatGauge * 0.125f;
				scale.Z += fatGauge * 1f;
				if (0 < unbornScaleBoost) {
					scale.Z += unbornScaleBoost / 2f;
				}
				break;
			// The neck thickens with muscle and fat. For characters taller than 172 its width is
			// then multiplied by 172 / height.
			case frameType.neck:
				scale.X += muscleGauge * 0.25f;
				scale.Z += muscleGauge * 0.25f;
				scale.X += fatGauge * 0.75f;
				scale.Z += fatGauge * 0.75f;
				if (defaultHeight < ch.getHeight()) {
					float scaleBoost = defaultHeight / ch.getHeight();
					scale.X *= scaleBoost;
					scale.Z *= scaleBoost;
				}
				break;
			case frameType.head:
			case frameType.hair:
				scale.X += fatGauge * 0.25f;
				scale.Z += fatGauge * 0.25f;
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 2f;
					scale.Y += scaleBoost;
				}
				// Multiplying width by 172 / height cancels the height scale from render, so head
				// width does not change with height. At height 86 the net width is 0.5 × 2 = 1,
				// while Y gains (2 − 1) / 2 = 0.5 for a net height of 1.5 × 0.5 = 0.75.
				scale.X *= scaleHeight;
				scale.Z *= scaleHeight;
				break;
			case frameType.rightHip:
			case frameType.leftHip:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 4f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.375f;
				scale.Z += muscleGauge * 0.375f;
				scale.X += fatGauge * 1f;
				scale.Z += fatGauge * 1f;
				break;
			case frameType.rightKnee:
			case frameType.leftKnee:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 8f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.25f;
				scale.Z += muscleGauge * 0.25f;
				scale.X += fatGauge * 0.5f;
				scale.Z += fatGauge * 0.5f;
				break;
			case frameType.rightFoot:
			case frameType.leftFoot:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 4f;
					scale.X += scaleBoost;
					scale.Y += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.125f;
				scale.X += fatGauge * 0.125f;
				// Hobbit feet are widened by a flat 0.5 on X and Z, on top of the other terms.
				if (Character.enumTribe.hobbit == ch.tribe) {
					scale.X += 0.5f;
					scale.Z += 0.5f;
				}
				break;
			case frameType.rightShoulder:
			case frameType.leftShoulder:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 4f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.5f;
				scale.Z += muscleGauge * 0.5f;
				scale.X += fatGauge * 0.5f;
				scale.Z += fatGauge * 0.5f;
				break;
			case frameType.rightElbow:
			case frameType.leftElbow:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 8f;
					scale.X += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.375f;
				scale.Z += muscleGauge * 0.375f;
				scale.X += fatGauge * 0.25f;
				scale.Z += fatGauge * 0.25f;
				break;
			case frameType.rightHand:
			case frameType.leftHand:
				scaleHeight = defaultHeight / ch.getHeight();
				if (1 < scaleHeight) {
					float scaleBoost = (scaleHeight - 1) / 4f;
					scale.X += scaleBoost;
					scale.Y += scaleBoost;
					scale.Z += scaleBoost;
				}
				scale.X += muscleGauge * 0.25f;
				scale.Z += muscleGauge * 0.25f;
				scale.X += fatGauge * 0.125f;
				scale.Z += fatGauge * 0.125f;
				break;
			}
			//環境を設定
			this.device.Transform.World = df.matrixWorld = Microsoft.DirectX.Matrix.Scaling(scale) * matrixStack.Top;
			// The container comes from the character set and is selected by sex and part. Its
			// first material is written right before each render, so nothing left over from a
			// previous draw carries through.
			DerivedMeshContainer dmc = this.myXFileCharacterSet.naked[(int)ch.sex].getMeshContainer(df.type);
			dmc.materials[0] = getMaterial(Goods.enumMaterial.none);
			// With no equipment in slot 1, the waist and the female breast take cloth colour and
			// the rest stay skin. With slot 1 filled, the torso parts switch to that item's mesh
			// and material.
			if (ch.equips[1] == null) {
				switch (df.type) {
				case frameType.waist:
					dmc.materials[0] = getMaterial(Goods.enumMaterial.cloth);
					break;
				case frameType.breast:
					switch (ch.sex) {
					case Character.sexType.male:
						dmc.materials[0] = getMaterial(Goods.enumMaterial.none);
						break;
					case Character.sexType.female:
						dmc.materials[0] = getMaterial(Goods.enumMaterial.cloth);
						break;
					}
					break;
				}
			} else {
				switch (df.type) {
				case frameType.waist:
				case frameType.stmach:
				case frameType.breast:
					Equip equip = ch.equips[1];
					dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(df.type);
					dmc.materials[0] = getMaterial(equip.getMaterial());
					break;
				}
			}
			// Slots 2 to 5 each replace the mesh on their own set of parts: upper arms, hands,
			// hips, and knees with feet. No two slots cover the same part, so at most one override
			// applies per frame.
			if (ch.equips[2] != null) {
				switch (df.type) {
				case frameType.rightShoulder:
				case frameType.rightElbow:
				case frameType.leftShoulder:
				case frameType.leftElbow:
					Equip equip = ch.equips[2];
					dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(df.type);
					dmc.materials[0] = getMaterial(equip.getMaterial());
					break;
				}
			}
			if (ch.equips[3] != null) {
				switch (df.type) {
				case frameType.rightHand:
				case frameType.leftHand:
					Equip equip = ch.equips[3];
					dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(df.type);
					dmc.materials[0] = getMaterial(equip.getMaterial());
					break;
				}
			}
			if (ch.equips[4] != null) {
				switch (df.type) {
				case frameType.rightHip:
				case frameType.leftHip:
					Equip equip = ch.equips[4];
					dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(df.type);
					dmc.materials[0] = getMaterial(equip.getMaterial());
					break;
				}
			}
			if (ch.equips[5] != null) {
				switch (df.type) {
				case frameType.rightKnee:
				case frameType.rightFoot:
				case frameType.leftKnee:
				case frameType.leftFoot:
					Equip equip = ch.equips[5];
					dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(df.type);
					dmc.materials[0] = getMaterial(equip.getMaterial());
					break;
				}
			}
			// Nothing is drawn for a part when the lookup gives no container.
			if (dmc != null) {
				dmc.render(this.device);
			}
		}
		// The head frame draws its extras after the head mesh, using that mesh's world transform.
		if (df.type == frameType.head) {
			System.Drawing.Color color;
			// Balrogs get ear mesh 2 in fixed grey. Their tribe has no case in the ear switch
			// below, so that switch leaves mm null for them.
			if (Character.enumTribe.balrog == ch.tribe) {
				MyMesh earMesh = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.ear][2];
				earMesh.materials[0].Diffuse = earMesh.materials[0].Ambient = color = System.Drawing.Color.FromArgb(192, 192, 192);
				earMesh.render();
			}
			// A mustache appears only from peakAge onward. Its colour lightens by 8 per year past
			// 40, clamped to 255. Hair (100, 50, 0) at age 50 becomes (180, 130, 80), and by age
			// 72 every channel is 255.
			if (Character.enumMustache.none != ch.mustache && Character.peakAge <= ch.age) {
				MyMesh mustacheMesh = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.mustache][(int)ch.mustache];
				if (mustacheMesh != null) {
					int r = ch.hairColor.R;
					int g = ch.hairColor.G;
					int b = ch.hairColor.B;
					if (40 < ch.age) {
						r += (ch.age - 40) * 8;
						if (255 < r) {
							r = 255;
						}
						g += (ch.age - 40) * 8;
						if (255 < g) {
							g = 255;
						}
						b += (ch.age - 40) * 8;
						if (255 < b) {
							b = 255;
						}
					}
					mustacheMesh.materials[0].Diffuse = mustacheMesh.materials[0].Ambient = color = System.Drawing.Color.FromArgb(r, g, b);
					mustacheMesh.render();
				}
			}
			//Xファイルで描画する頭パーツ（右を向いている）
			if (ch.equips[0] != null) {
				// Head equipment in slot 0 takes the place of both the hair and the skin-coloured
				// ears.
				DerivedMeshContainer dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)ch.equips[0].model].getMeshContainer(frameType.head);
				Equip equip = ch.equips[0];
				dmc = this.myXFileCharacterSet.equip[(int)ch.sex, (int)equip.model].getMeshContainer(frameType.head);
				dmc.materials[0] = getMaterial(equip.getMaterial());
				dmc.render(this.device);
			} else {
				//ヘアー描画
					if (Character.enumHair.none != ch.hair) {
						// Hair fades toward white linearly over ages 40 to 80. A channel of 100 at
						// age 60 becomes 100 + 155 × 0.5 = 177 after truncation, and past 80 the
						// clamp holds it at 255.
						MyMesh hairMesh = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.hair][(int)ch.hair];
						if (hairMesh != null) {
							int r = ch.hairColor.R;
							int g = ch.hairColor.G;
							int b = ch.hairColor.B;
							if (40 < ch.age) {
								r += (int)((255 - r) * (float)(ch.age - 40) / 40f);
								if (255 < r) {
									r = 255;
								}
								g += (int)((255 - g) * (float)(ch.age - 40) / 40f);
								if (255 < g) {
									g = 255;
								}
								b += (int)((255 - b) * (float)(ch.age - 40) / 40f);
								if (255 < b) {
									b = 255;
								}
							}
							hairMesh.materials[0].Diffuse = hairMesh.materials[0].Ambient = color = System.Drawing.Color.FromArgb(r, g, b);
							hairMesh.render();
						}
					}
				//普通の頭描画
				MyMesh mm = null;
				// Picks the ear mesh by tribe, coloured with the skin colour. Tribes without a
				// case leave mm null and draw no ears here.
				switch (ch.tribe) {
				case Character.enumTribe.human:
				case Character.enumTribe.hobbit:
				case Character.enumTribe.dwarf:
				case Character.enumTribe.orc:
					mm = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.ear][0];
					break;
				case Character.enumTribe.elf:
				case Character.enumTribe.goblin:
					mm = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.ear][1];
					break;
				}
				if (mm != null) {
					mm.materials[0].Diffuse = mm.materials[0].Ambient = color = ch.skinColor;
					mm.render();
				}
			}
		}
		// The inverse of render's height factor, so held items keep the same size at any height.
		// At height 86 it is 2, cancelling the 0.5 already in the stack.
		float weaponScale = defaultHeight / ch.getHeight();
		//右手の武器
		Microsoft.DirectX.Matrix matrixScale = Microsoft.DirectX.Matrix.Scaling(weaponScale, weaponScale, weaponScale);
		// The weapon rotates -π/2 around X, moves down the hand axis, and is then scaled back to
		// full size. Multiplying the offset by height / 172 cancels that rescale, so the offset
		// ends up 0.05 in the hand's own space.
		if (df.type == frameType.rightHand) {
			if (ch.weapon != null) {
				// Only the right-hand frame attaches the weapon, and matrixWeapon keeps the last
				// transform set for it or for its effects.
				MyMesh weaponMesh = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.weapon][(int)ch.weapon.model];
				weaponMesh.materials[0] = getMaterial(ch.weapon.material);
				this.matrixStack.Push();
				this.device.Transform.World = this.matrixWeapon = Microsoft.DirectX.Matrix.RotationX(-(float)Math.PI / 2f) * Microsoft.DirectX.Matrix.Translation(0, -0.05f * (ch.getHeight() / defaultHeight), 0) * matrixScale * matrixStack.Top;
				// Bows are skipped here and drawn from the left-hand frame instead.
				if (Weapon.enumModel.bow != ch.weapon.model) {
					weaponMesh.render();
				}
				this.matrixStack.Pop();
				//杖の魔法エフェクトの描画
				if (Weapon.enumModel.wand == ch.weapon.model) {
					// Power is magery times weapon quality times condition, each as a fraction.
					// Magery 50, quality 80 and a rate of 1 give 0.4: the effect moves to Z −0.45
					// before the height factor, and magic.power becomes 40.
					float power = (float)ch.skills[Skill.enumType.magery].ability / 100f * ((float)ch.weapon.getQuality() / 100f) * ch.getConditionRate();
					this.matrixStack.Push();
					Microsoft.DirectX.Vector3 magicTranslation = new Microsoft.DirectX.Vector3(0, -0.05f, -0.25f - 0.5f * power);
					magicTranslation.Scale(ch.getHeight() / defaultHeight);
					this.device.Transform.World = this.matrixWeapon = Microsoft.DirectX.Matrix.RotationX(-(float)Math.PI / 2f) * Microsoft.DirectX.Matrix.Translation(magicTranslation) * matrixScale * matrixStack.Top;
					this.magic.power = 100 * power;
					this.magic.regist();
					this.matrixStack.Pop();
				}
				//バルログの剣火描画
				if (Goods.enumMaterial.balrog == ch.weapon.material) {
					// The fire sizes depend on the weapon model, and models without a case keep 1
					// and 1. Axe shows why both are needed: scale becomes 0.75 while primScale
					// stays 1.
					float scaleX = 1;
					float scaleY = 1;
					switch (ch.weapon.model) {
					case Weapon.enumModel.knife:
					scaleX = scaleY = 0.5f;
						break;
					case Weapon.enumModel.sword:
					scaleX = scaleY = 0.75f;
						break;
					case Weapon.enumModel.axe:
						scaleX = 0.75f;
						scaleY = 1;
						break;
					case Weapon.enumModel.mace:
						scaleX = scaleY = 0.75f;
						break;
					case Weapon.enumModel.balrog:
						scaleX = scaleY = 1;
						break;
					}
					this.matrixStack.Push();
					Microsoft.DirectX.Vector3 fireTranslation = new Microsoft.DirectX.Vector3(0, -0.05f, -0.05f);
					fireTranslation.Scale(ch.getHeight() / defaultHeight);
					this.device.Transform.World = this.matrixWeapon = Microsoft.DirectX.Matrix.RotationX(-(float)Math.PI / 2f) * Microsoft.DirectX.Matrix.Translation(fireTranslation) * matrixScale * matrixStack.Top;
					this.fire.scale = scaleX;
					this.fire.primScale = scaleY;
					this.fire.regist();
					this.matrixStack.Pop();
				}
			}
		//左手の武器と盾
		} else if (df.type == frameType.leftHand) {
			// Bows use the same grip transform as right-hand weapons but hang from the left hand,
			// and they do not update matrixWeapon.
			if (ch.weapon != null && Weapon.enumModel.bow == ch.weapon.model) {
				MyMesh mm = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.weapon][(int)ch.weapon.model];
				mm.materials[0] = getMaterial(ch.weapon.material);
				this.matrixStack.Push();
				this.device.Transform.World = Microsoft.DirectX.Matrix.RotationX(-(float)Math.PI / 2f) * Microsoft.DirectX.Matrix.Translation(0, -0.05f * (ch.getHeight() / defaultHeight), 0) * matrixScale * matrixStack.Top;
				mm.render();
				this.matrixStack.Pop();
			}
			// The shield only turns -π/2 around Y and gets the size correction, with no offset
			// from the hand.
			if (ch.shield != null) {
				MyMesh shieldMesh = this.myMeshSet.myMesh[(int)MyMeshSet.meshType.shield][(int)ch.shield.model];
				shieldMesh.materials[0] = getMaterial(ch.shield.material);
				this.matrixStack.Push();
				this.device.Transform.World = Microsoft.DirectX.Matrix.RotationY(-(float)Math.PI / 2f) * matrixScale * matrixStack.Top;
				shieldMesh.render();
				this.matrixStack.Pop();
			}
		}
		//次のフレームへ
		if (_fr.FrameFirstChild != null) {
			// Drawing the children before the pop is what makes them inherit this frame's
			// rotation, transform and translation.
			this.DrawHierarchies(_fr.FrameFirstChild);
		}
		//変換行列と環境設定を元に戻す
		this.matrixStack.Pop();
		//さらに次のフレームへ
		if (_fr.FrameSibling != null) {
			// The sibling is drawn after the pop, so it starts from the same parent matrix as this
			// frame did.
			this.DrawHierarchies(_fr.FrameSibling);
		}
		return;
	}

	/// <summary>
	/// Searches depth first, child before sibling, and returns the first frame with the given tag,
	/// or null when none has it. Untagged names default to root, so a root search returns the first
	/// such frame it meets.
	/// </summary>
	private PartFrame getFrame(PartFrame _frame, frameType _type) {
		if (_frame.type == _type) {
			return(_frame);
		}
		if (_frame.FrameFirstChild != null) {
			PartFrame res = this.getFrame((PartFrame)_frame.FrameFirstChild, _type);
			if (res != null) {
				return(res);
			}
		}
		if (_frame.FrameSibling != null) {
			PartFrame res = this.getFrame((PartFrame)_frame.FrameSibling, _type);
			if (res != null) {
				return(res);
			}
		}
		return(null);
	}

	/// <summary>
	/// Starts the search at the top of the loaded hierarchy, so load must have run first.
	/// </summary>
	private PartFrame getFrame(frameType _type) {
		return(this.getFrame((PartFrame)this.animationRootFrame.FrameHierarchy, _type));
	}

	/// <summary>
	/// Returns the container of the first frame with the given tag, or null when no frame matches.
	/// </summary>
	public XFile.DerivedMeshContainer getMeshContainer(frameType _type) {
		PartFrame df = this.getFrame(_type);
		if (df != null) {
			return((XFile.DerivedMeshContainer)df.MeshContainer);
		}
		return(null);
	}
}
