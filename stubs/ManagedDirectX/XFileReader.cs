// Part of the stand-in for Managed DirectX 1.1: reads DirectX .x files in their text form
// ("xof 0303txt"), the form of the placeholder models: frames with their transforms and nesting,
// meshes with their material lists, skin weights and animation sets. Templates are skipped.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D {
	internal static class XFileReader {
		/// <summary>A data object: its template, its name, its values in order and the objects inside it.</summary>
		internal class Node {
			public string Type, Name;
			public readonly List<string> Values = new List<string>();
			public readonly List<Node> Children = new List<Node>();
			private int next;

			public float Float() { return float.Parse(Values[next++], CultureInfo.InvariantCulture); }
			public int Int() { return (int)Float(); }
			public string Text() { return Values[next++]; }

			/// <summary>Every object of that template, this one and those inside it, in file order.</summary>
			public List<Node> FindAll(string type) {
				List<Node> found = new List<Node>();
				if (Type == type) { found.Add(this); }
				foreach (Node child in Children) { found.AddRange(child.FindAll(type)); }
				return found;
			}
		}

		/// <summary>Reads the file into one node whose children are its top-level objects; a missing file throws.</summary>
		public static Node Read(string fileName) {
			string text = File.ReadAllText(fileName);
			if (!text.StartsWith("xof ") || text.Substring(8, 3) != "txt") {
				throw new InvalidDataException(fileName + " is not a text .x file.");
			}
			List<string> tokens = Tokenize(text.Substring(16));
			int position = 0;
			Node root = new Node();
			ReadBody(tokens, ref position, root);
			return root;
		}

		private static List<string> Tokenize(string text) {
			List<string> tokens = new List<string>();
			for (int i = 0; i < text.Length; ) {
				char c = text[i];
				if (char.IsWhiteSpace(c) || c == ',' || c == ';') { i++; }
				else if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/')) {
					while (i < text.Length && text[i] != '\n') { i++; }
				}
				else if (c == '{' || c == '}') { tokens.Add(c.ToString()); i++; }
				else if (c == '"') {
					int end = text.IndexOf('"', i + 1);
					tokens.Add(text.Substring(i, end - i + 1));
					i = end + 1;
				}
				else {
					StringBuilder word = new StringBuilder();
					while (i < text.Length && !char.IsWhiteSpace(text[i]) && ",;{}\"".IndexOf(text[i]) < 0) { word.Append(text[i++]); }
					tokens.Add(word.ToString());
				}
			}
			return tokens;
		}

		private static bool IsValue(string token) {
			return token[0] == '"' || token[0] == '-' || token[0] == '.' || char.IsDigit(token[0]);
		}

		/// <summary>Reads values and objects up to the closing brace of parent, or to the end.</summary>
		private static void ReadBody(List<string> tokens, ref int position, Node parent) {
			while (position < tokens.Count) {
				string token = tokens[position++];
				if (token == "}") { return; }
				if (token == "{") {
					// A reference to an object named elsewhere, such as the frame an animation moves.
					parent.Values.Add(tokens[position]);
					position += 2;
				} else if (IsValue(token)) {
					parent.Values.Add(token.Trim('"'));
				} else {
					Node node = new Node();
					node.Type = token;
					if (tokens[position] != "{") { node.Name = tokens[position++]; }
					position++;
					if (token == "template") {
						for (int depth = 1; depth > 0; position++) {
							if (tokens[position] == "{") { depth++; } else if (tokens[position] == "}") { depth--; }
						}
						continue;
					}
					ReadBody(tokens, ref position, node);
					parent.Children.Add(node);
				}
			}
		}

		private static Color ReadColor(Node node, bool alpha) {
			float r = node.Float(), g = node.Float(), b = node.Float(), a = alpha ? node.Float() : 1;
			return Color.FromArgb((int)(a * 255), (int)(r * 255), (int)(g * 255), (int)(b * 255));
		}

		/// <summary>Makes the mesh of a Mesh object and returns its materials, a white one when it lists none.</summary>
		public static ExtendedMaterial[] ReadMesh(Node node, Device device, out Mesh mesh) {
			mesh = new Mesh();
			mesh.Device = device;
			mesh.NumberVertices = node.Int();
			for (int i = 0; i < mesh.NumberVertices * 3; i++) { node.Float(); }
			mesh.NumberFaces = node.Int();
			List<ExtendedMaterial> materials = new List<ExtendedMaterial>();
			foreach (Node list in node.Children) {
				if (list.Type != "MeshMaterialList") { continue; }
				foreach (Node m in list.Children) {
					ExtendedMaterial material = new ExtendedMaterial();
					material.Material3D.Diffuse = ReadColor(m, true);
					material.Material3D.SpecularSharpness = m.Float();
					material.Material3D.Specular = ReadColor(m, false);
					material.Material3D.Emissive = ReadColor(m, false);
					foreach (Node texture in m.Children) {
						if (texture.Type == "TextureFilename") { material.TextureFilename = texture.Text(); }
					}
					materials.Add(material);
				}
			}
			if (materials.Count == 0) {
				ExtendedMaterial white = new ExtendedMaterial();
				white.Material3D.Diffuse = Color.White;
				materials.Add(white);
			}
			mesh.NumberAttributes = materials.Count;
			return materials.ToArray();
		}

		private static SkinInformation ReadSkin(Node mesh) {
			SkinInformation skin = null;
			foreach (Node weights in mesh.Children) {
				if (weights.Type != "SkinWeights") { continue; }
				skin = skin ?? new SkinInformation();
				skin.boneNames.Add(weights.Text());
				int count = weights.Int();
				for (int i = 0; i < count * 2; i++) { weights.Float(); }
				float[] offset = new float[16];
				for (int i = 0; i < 16; i++) { offset[i] = weights.Float(); }
				skin.boneOffsets.Add(Matrix.FromValues(offset));
			}
			return skin;
		}

		/// <summary>Makes the frame of a Frame object, its meshes and the frames inside it, through the allocator.</summary>
		private static Frame ReadFrame(Node node, Device device, AllocateHierarchy allocator) {
			Frame frame = allocator.CreateFrame(node.Name);
			Frame lastChild = null;
			MeshContainer lastContainer = null;
			foreach (Node child in node.Children) {
				if (child.Type == "FrameTransformMatrix") {
					float[] values = new float[16];
					for (int i = 0; i < 16; i++) { values[i] = child.Float(); }
					frame.TransformationMatrix = Matrix.FromValues(values);
				} else if (child.Type == "Mesh") {
					Mesh mesh;
					ExtendedMaterial[] materials = ReadMesh(child, device, out mesh);
					MeshData data = new MeshData();
					data.Mesh = mesh;
					MeshContainer container = allocator.CreateMeshContainer(child.Name, data, materials, new EffectInstance[materials.Length], new GraphicsStream(), ReadSkin(child));
					if (lastContainer == null) { frame.MeshContainer = container; } else { lastContainer.NextContainer = container; }
					lastContainer = container;
				} else if (child.Type == "Frame") {
					Frame childFrame = ReadFrame(child, device, allocator);
					if (lastChild == null) { frame.FrameFirstChild = childFrame; } else { lastChild.FrameSibling = childFrame; }
					lastChild = childFrame;
				}
			}
			return frame;
		}

		/// <summary>
		/// The root is the file's one top-level frame; several top-level frames or meshes are put
		/// under a root frame of their own. The controller holds the file's animation sets, the
		/// first on track 0, and is null when the file has none.
		/// </summary>
		public static AnimationRootFrame ReadHierarchy(Node file, Device device, AllocateHierarchy allocator) {
			AnimationRootFrame result = new AnimationRootFrame();
			List<Node> frames = file.Children.FindAll(n => n.Type == "Frame" || n.Type == "Mesh");
			if (frames.Count == 1 && frames[0].Type == "Frame") {
				result.FrameHierarchy = ReadFrame(frames[0], device, allocator);
			} else {
				Node root = new Node();
				root.Name = "";
				root.Children.AddRange(frames);
				result.FrameHierarchy = ReadFrame(root, device, allocator);
			}
			List<AnimationSet> sets = new List<AnimationSet>();
			foreach (Node node in file.Children) {
				if (node.Type != "AnimationSet") { continue; }
				AnimationSet set = new AnimationSet();
				set.Name = node.Name;
				sets.Add(set);
			}
			if (sets.Count > 0) { result.AnimationController = new AnimationController(sets.ToArray()); }
			return result;
		}
	}
}
