/*
 * Equip describes a piece of armour as a model (cloth, chain or plate), a body part, a material
 * and a quality. Its name, weight, price and protection come from looking those enums up in the
 * static models and parts tables and the inherited materials table. The static constructor fills
 * models and parts before any instance uses them. Price is built on weight, so every factor of
 * getWeight also scales getPrice.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;

public class Equip : Goods {
	public static Model[] models;
	public static Part[] parts;

	public enum enumModel {
		none = -1,
		cloth, chain, plate, len//服・鎖帷子・鎧
	}

	public enum enumPart {
		none = -1,
		head, body, arms, hands, legs, feet, len
//		頭部、胴体、腕、手、脚、足
	}

	public enumModel model;
	public enumPart part;
	public enumMaterial material;
	public float quality;

	public new string getName() {
		return materials[(int)material].name + "の" + models[(int)model].names[(int)part];
	}

	/// <summary>
	/// Weight multiplies three table factors, e.g. a plate model (10) on the body (rate 0.2) with a
	/// material weight of 1 gives 2.
	/// </summary>
	public float getWeight() {
		return models[(int)model].weight * materials[(int)material].weight * parts[(int)part].rate;
	}

	public long getPrice() {
		Equip equip = this;

		float r = materials[(int)equip.material].price * equip.getWeight() * 2;

		// Below quality 50 the base r is halved and quality percent of r is added back, so 0 gives
		// 0.5r and 40 gives 0.9r; from 50 up the square of the excess is added, so 50 gives r and
		// 60 gives 2r.
		if (equip.quality < 50) {
			r = r / 2 + r * equip.quality / 100;
		} else {
			r += r * (float)Math.Pow(equip.quality - 50, 2) / 100;
		}

		// The int cast and integer division round down to a multiple of 100, e.g. 1234.7 becomes
		// 1234 and then 1200.
		return (int)r / 100 * 100;
	}

	public float getAntiBeat() {
		// Quality acts as a percentage of the model's protection, so quality 100 gives the full
		// table value.
		return models[(int)model].antiBeat * quality / 100;
	}

	public bool getAntiEdge() {
		return models[(int)model].antiEdge;
	}

	public Equip(enumModel _model, enumPart _part, enumMaterial _material, float _quality) {
		type = enumType.equip;
		model = _model;
		part = _part;
		material = _material;
		quality = _quality;
	}

	public Equip(Equip _equip) {
		type = enumType.equip;
		model = _equip.model;
		part = _equip.part;
		material = _equip.material;
		quality = _equip.quality;
	}

	public class Model {
		public string[] names;
		public float weight;//重さ
		public float antiBeat;
		public bool antiEdge;

		public Model(string[] _names, float _weight, float _antiBeat, bool _antiEdge) {
			names = _names;
			weight = _weight;
			antiBeat = _antiBeat;
			antiEdge = _antiEdge;
		}
	}

	public class Part {
		public string name;
		public float rate;//割合

		public Part(string _name, float _rate) {
			name = _name;
			rate = _rate;
		}
	}

	static Equip() {
		// Array order must follow enumModel, and each names array must follow enumPart, because
		// both are indexed by casting those enums.
		models = new Model[] {
			new Model(
				new string[]{
					"帽子"
					, "服"
					, "袖"
					, "手袋"
					, "ズボン"
					, "長靴"
				}, 5, 10, false
			),
			new Model(
				new string[]{
					"鎖頭巾"
					, "鎖帷子"
					, "鎖袖"
					, "鎖手袋"
					, "鎖ズボン"
					, "鎖長靴"
				}, 5, 25, true
			),
			new Model(
				new string[]{
					"兜"
					, "胸当て"
					, "腕当て"
					, "籠手"
					, "脚当て"
					, "足当て"
				}, 10, 100, true
			)
		};

		// The order follows enumPart, and the six rates add up to 1.0.
		parts = new Part[]{
			new Part("頭", 0.2f), new Part("胴", 0.2f),
			new Part("腕", 0.2f), new Part("手", 0.1f),
			new Part("脚", 0.2f), new Part("足", 0.1f),
		};
	}
}
