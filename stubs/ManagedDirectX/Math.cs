// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX), which no registry serves.
// Only the members the game and the map editor call. The math here computes for real, with
// Direct3D's left-handed, row-vector conventions (v' = v * M), since picking and battle
// positions rest on it.
using System;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX {
	public struct Vector3 {
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public static Vector3 Multiply(Vector3 a, float s) { return a * s; }
		public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}
		public static Vector3 Lerp(Vector3 a, Vector3 b, float s) { return a + (b - a) * s; }
		public float Length() { return (float)Math.Sqrt(Dot(this, this)); }
		public void Normalize() {
			float length = Length();
			if (length != 0) { Scale(1 / length); }
		}
		public void Scale(float s) { X *= s; Y *= s; Z *= s; }

		/// <summary>Transforms the point by m and divides by w.</summary>
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m) {
			float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
			return new Vector3(
				(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41) / w,
				(v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42) / w,
				(v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43) / w);
		}

		/// <summary>Object space to screen: x and y in pixels of the viewport, z between MinZ and MaxZ.</summary>
		public static Vector3 Project(Vector3 v, object viewport, Matrix projection, Matrix view, Matrix world) {
			Viewport vp = (Viewport)viewport;
			Vector3 p = TransformCoordinate(v, world * view * projection);
			return new Vector3(vp.X + (1 + p.X) * vp.Width / 2, vp.Y + (1 - p.Y) * vp.Height / 2, vp.MinZ + p.Z * (vp.MaxZ - vp.MinZ));
		}

		/// <summary>The inverse of Project.</summary>
		public static Vector3 Unproject(Vector3 v, object viewport, Matrix projection, Matrix view, Matrix world) {
			Viewport vp = (Viewport)viewport;
			Vector3 p = new Vector3((v.X - vp.X) * 2 / vp.Width - 1, 1 - (v.Y - vp.Y) * 2 / vp.Height, (v.Z - vp.MinZ) / (vp.MaxZ - vp.MinZ));
			Matrix m = world * view * projection;
			m.Invert();
			return TransformCoordinate(p, m);
		}
	}

	public struct Vector4 {
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
	}

	public struct Matrix {
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix Identity {
			get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1; return m; }
		}

		private float this[int row, int column] {
			get {
				switch (row * 4 + column) {
				case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
				case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
				case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
				case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
				}
			}
			set {
				switch (row * 4 + column) {
				case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
				case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
				case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
				case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
				}
			}
		}

		/// <summary>Builds a matrix from 16 values in row order.</summary>
		public static Matrix FromValues(float[] values) {
			Matrix m = new Matrix();
			for (int i = 0; i < 16; i++) { m[i / 4, i % 4] = values[i]; }
			return m;
		}

		public static Matrix operator *(Matrix a, Matrix b) {
			Matrix r = new Matrix();
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 4; j++) {
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
				}
			}
			return r;
		}
		public void Multiply(Matrix m) { this = this * m; }

		/// <summary>Inverts in place, by Gauss-Jordan elimination with partial pivoting; a matrix with no inverse is left as it is.</summary>
		public void Invert() {
			Matrix a = this, r = Identity;
			for (int c = 0; c < 4; c++) {
				int pivot = c;
				for (int i = c + 1; i < 4; i++) {
					if (Math.Abs(a[i, c]) > Math.Abs(a[pivot, c])) { pivot = i; }
				}
				if (a[pivot, c] == 0) { return; }
				for (int j = 0; j < 4; j++) {
					float t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t;
					t = r[c, j]; r[c, j] = r[pivot, j]; r[pivot, j] = t;
				}
				float d = a[c, c];
				for (int j = 0; j < 4; j++) { a[c, j] /= d; r[c, j] /= d; }
				for (int i = 0; i < 4; i++) {
					if (i == c) { continue; }
					float f = a[i, c];
					for (int j = 0; j < 4; j++) { a[i, j] -= f * a[c, j]; r[i, j] -= f * r[c, j]; }
				}
			}
			this = r;
		}

		public static Matrix Translation(float x, float y, float z) {
			Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m;
		}
		public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }
		public static Matrix Scaling(float x, float y, float z) {
			Matrix m = Identity; m.M11 = x; m.M22 = y; m.M33 = z; return m;
		}
		public static Matrix Scaling(Vector3 v) { return Scaling(v.X, v.Y, v.Z); }
		public static Matrix RotationX(float angle) {
			Matrix m = Identity; float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
		}
		public static Matrix RotationY(float angle) {
			Matrix m = Identity; float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
		}
		public static Matrix RotationZ(float angle) {
			Matrix m = Identity; float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up) {
			Vector3 z = at - eye; z.Normalize();
			Vector3 x = Vector3.Cross(up, z); x.Normalize();
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
			m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
			m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye); m.M42 = -Vector3.Dot(y, eye); m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar) {
			float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfar / (zfar - znear);
			m.M34 = 1;
			m.M43 = -znear * zfar / (zfar - znear);
			return m;
		}
	}

	public struct Plane {
		public float A, B, C, D;

		public static Plane FromPointNormal(Vector3 point, Vector3 normal) {
			Plane p; p.A = normal.X; p.B = normal.Y; p.C = normal.Z; p.D = -Vector3.Dot(point, normal);
			return p;
		}

		/// <summary>Where the line through both points meets the plane; NaN in each field when they are parallel.</summary>
		public static Vector3 IntersectLine(Plane plane, Vector3 lineStart, Vector3 lineEnd) {
			Vector3 normal = new Vector3(plane.A, plane.B, plane.C), direction = lineEnd - lineStart;
			float denominator = Vector3.Dot(normal, direction);
			if (denominator == 0) { return new Vector3(float.NaN, float.NaN, float.NaN); }
			return lineStart + direction * (-(Vector3.Dot(normal, lineStart) + plane.D) / denominator);
		}
	}

	public class MatrixStack {
		private readonly System.Collections.Generic.Stack<Matrix> stack = new System.Collections.Generic.Stack<Matrix>();
		public MatrixStack() { stack.Push(Matrix.Identity); }
		public Matrix Top { get { return stack.Peek(); } }
		public void Push() { stack.Push(stack.Peek()); }
		public void Pop() { stack.Pop(); }
		public void LoadMatrix(Matrix m) { stack.Pop(); stack.Push(m); }
		/// <summary>Applies m in the top's local frame: top = m * top.</summary>
		public void MultiplyMatrixLocal(Matrix m) { LoadMatrix(m * stack.Peek()); }
	}

	/// <summary>
	/// Empty in this stub, while Direct3D's GraphicsStream is a System.IO.Stream over graphics
	/// memory with Read, Write and Seek; here it carries no data.
	/// </summary>
	public class GraphicsStream {
	}
}
