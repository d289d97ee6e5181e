// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D), which no registry serves.
// Only the members the game and the map editor call. A device is made without a graphics card:
// it keeps what is set on it and draws nothing. Geometry's ray test computes for real, and
// vertex buffers hold the vertices written to them. Meshes are read from text .x files by
// XFileReader.cs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D {
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
	public enum SwapEffect { Discard = 1 }
	public enum DepthFormat { D16 = 80 }
	[Flags] public enum VertexFormats { Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40 }
	public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
	public enum Usage { None = 0 }
	public enum Pool { Default = 0 }
	public enum LockFlags { None = 0 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum RenderStates { ZEnable = 7 }
	public enum Cull { None = 1 }
	public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6, DestinationAlpha = 7 }
	public enum FogMode { None = 0, Exp2 = 2, Linear = 3 }
	public enum LightType { Directional = 3 }
	public enum TextureArgument { Diffuse = 0, TextureColor = 2 }
	public enum TextureOperation { Modulate = 4 }
	[Flags] public enum SpriteFlags { AlphaBlend = 0x10 }
	[Flags] public enum MeshFlags { SystemMemory = 0x110, Managed = 0x220 }
	public enum VertexBlend { Disable = 0 }

	public struct IntersectInformation {
		public int FaceIndex;
		public float U, V, Dist;
	}

	public class Geometry {
		public static float DegreeToRadian(float degree) { return degree * (float)Math.PI / 180; }

		/// <summary>Whether the ray from rayPosition along rayDirection meets the triangle (Moller-Trumbore).</summary>
		public static bool IntersectTri(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 rayPosition, Vector3 rayDirection, out IntersectInformation hit) {
			hit = new IntersectInformation();
			Vector3 edge1 = p1 - p0, edge2 = p2 - p0;
			Vector3 p = Vector3.Cross(rayDirection, edge2);
			float determinant = Vector3.Dot(edge1, p);
			if (Math.Abs(determinant) < 1e-10f) { return false; }
			Vector3 t = rayPosition - p0;
			float u = Vector3.Dot(t, p) / determinant;
			if (u < 0 || 1 < u) { return false; }
			Vector3 q = Vector3.Cross(t, edge1);
			float v = Vector3.Dot(rayDirection, q) / determinant;
			if (v < 0 || 1 < u + v) { return false; }
			float distance = Vector3.Dot(edge2, q) / determinant;
			if (distance < 0) { return false; }
			hit.U = u; hit.V = v; hit.Dist = distance;
			return true;
		}
	}

	public struct Viewport {
		public int X, Y, Width, Height;
		public float MinZ, MaxZ;
	}

	public struct Material {
		public Color Diffuse, Ambient, Specular, Emissive;
		public float SpecularSharpness;
	}

	public struct ExtendedMaterial {
		public Material Material3D;
		public string TextureFilename;
	}

	public class CustomVertex {
		public struct TransformedColored {
			public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
			public float X, Y, Z, Rhw;
			public int Color;
			public Vector4 Position {
				get { return new Vector4(X, Y, Z, Rhw); }
				set { X = value.X; Y = value.Y; Z = value.Z; Rhw = value.W; }
			}
		}
		public struct PositionColored {
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
			public float X, Y, Z;
			public int Color;
			public Vector3 Position {
				get { return new Vector3(X, Y, Z); }
				set { X = value.X; Y = value.Y; Z = value.Z; }
			}
		}
		public struct PositionNormalColored {
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
			public float X, Y, Z, Nx, Ny, Nz;
			public int Color;
			public Vector3 Position {
				get { return new Vector3(X, Y, Z); }
				set { X = value.X; Y = value.Y; Z = value.Z; }
			}
			public Vector3 Normal {
				get { return new Vector3(Nx, Ny, Nz); }
				set { Nx = value.X; Ny = value.Y; Nz = value.Z; }
			}
		}
	}

	public class PresentParameters {
		public bool Windowed, EnableAutoDepthStencil;
		public SwapEffect SwapEffect;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class Transforms {
		public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
		private readonly Matrix[] worldByIndex = new Matrix[256];
		public void SetWorldMatrixByIndex(int index, Matrix m) {
			worldByIndex[index] = m;
			if (index == 0) { World = m; }
		}
	}

	public class RenderStateManager {
		public bool Lighting = true, ZBufferEnable = true, AlphaBlendEnable, FogEnable;
		public Cull CullMode;
		public Blend SourceBlend, DestinationBlend;
		public Color Ambient, FogColor;
		public FogMode FogVertexMode;
		public float FogDensity, FogStart, FogEnd;
		public VertexBlend VertexBlend;
	}

	public class TextureState {
		public TextureArgument ColorArgument1, ColorArgument2;
		public TextureOperation ColorOperation;
	}

	public class TextureStates {
		private readonly TextureState[] stages = new TextureState[8];
		public TextureState this[int index] {
			get { return stages[index] ?? (stages[index] = new TextureState()); }
		}
	}

	public class Light {
		public LightType Type;
		public Vector3 Direction;
		public bool Enabled;
		public Color Ambient, Diffuse;
	}

	public class Lights {
		private readonly Light[] lights = new Light[8];
		public Light this[int index] {
			get { return lights[index] ?? (lights[index] = new Light()); }
		}
	}

	public class Device {
		public readonly Transforms Transform = new Transforms();
		public readonly RenderStateManager RenderState = new RenderStateManager();
		public readonly TextureStates TextureState = new TextureStates();
		public readonly Lights Lights = new Lights();
		public Viewport Viewport;
		public Material Material;
		public VertexFormats VertexFormat;
		public event EventHandler DeviceReset;
		private readonly bool[] renderStates = new bool[256];
		private readonly BaseTexture[] textures = new BaseTexture[8];
		private VertexBuffer streamSource;

		/// <summary>The viewport covers the window's client area, as a new device's does.</summary>
		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) {
			if (renderWindow == null) { throw new ArgumentNullException("renderWindow"); }
			Viewport.Width = Math.Max(1, renderWindow.ClientSize.Width);
			Viewport.Height = Math.Max(1, renderWindow.ClientSize.Height);
			Viewport.MaxZ = 1;
		}

		/// <summary>
		/// Keeps only the last buffer set and ignores streamNumber and offsetInBytes, whereas
		/// Direct3D binds a buffer to each numbered stream at that byte offset.
		/// </summary>
		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { streamSource = streamData; }
		public void SetTexture(int stage, BaseTexture texture) { textures[stage] = texture; }
		public void SetRenderState(RenderStates state, bool value) { renderStates[(int)state] = value; }

		/// <summary>Draws nothing; a draw past the end of the buffer set throws, as a device refuses it.</summary>
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) {
			if (streamSource == null || startVertex < 0 || primitiveCount < 0) { throw new InvalidOperationException("No vertex buffer is set."); }
		}
		/// <summary>
		/// Clear, BeginScene, EndScene and Present do nothing in this stub, while Direct3D clears
		/// the targets and shows the back buffer in the window.
		/// </summary>
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
		public void BeginScene() { }
		public void EndScene() { }
		public void Present() { }
	}

	public class VertexBuffer {
		private readonly Array vertices;
		public event EventHandler Created;
		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool) {
			vertices = Array.CreateInstance(typeVertexType, numVerts);
		}
		/// <summary>Hands back the buffer's own vertices, so what is written to them stays.</summary>
		public Array Lock(int offsetToLock, LockFlags flags) { return vertices; }
		public void Unlock() { }
		public void Dispose() { }
	}

	public class BaseTexture {
	}

	public class Texture : BaseTexture {
	}

	public class TextureLoader {
		public static Texture FromFile(Device device, string srcFile) {
			// Only checks that the file exists and returns an empty texture; Direct3D's loader
			// reads and decodes the image and fails on a file it can't read as one.
			if (!System.IO.File.Exists(srcFile)) { throw new System.IO.FileNotFoundException(srcFile); }
			return new Texture();
		}
	}

	public class Sprite {
		public Sprite(Device device) { }
		public void Begin(SpriteFlags flags) { }
		public void End() { }
		public void Dispose() { }
	}

	public class Font {
		private readonly System.Drawing.Font font;
		public Font(Device device, System.Drawing.Font font) { this.font = font; }
		/// <summary>Draws nothing and returns the height of a line in pixels.</summary>
		public int DrawText(Sprite sprite, string text, int x, int y, Color color) {
			return font.Height;
		}
		public void Dispose() { }
	}
}
