/*
 * Animates and draws a small fire as sixteen particles, each a camera-facing triangle fan whose
 * opaque center fades to a transparent rim. update advances each particle's position and remaining
 * life a, and respawns spent ones. regist turns the current state into screen-space vertices and
 * hands every primitive to the shared collection. update must run before the first regist: a and
 * aMax start at zero, and the first update respawns every particle with the nonzero aMax that
 * regist divides by.
 */
using System;

using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

public class Fire
{
	public const int primLen = 16;
	private const int edgeNum = 8;

	private Device device;
	private Primitive.Collection prims;
	private Primitive[] data;
	private Color color = Color.FromArgb(255, 128, 64);
	public float scale = 1f;
	public float primScale = 1f;

	private Vector3[] pos = new Vector3[primLen];
	private Vector3[] velocity = new Vector3[primLen];
	private float[] a = new float[primLen];
	private float[] aMax = new float[primLen];
	/// <summary>
	/// Per particle, index 0 is the fan center and indices 1 to 9 are unit-circle rim points; index
	/// 9 repeats index 1's angle plus a full turn, which closes the fan.
	/// </summary>
	private Vector3[,] vPos = new Vector3[primLen, edgeNum + 2];

	public Fire(Device _device, Primitive.Collection _prims)
	{
		device = _device;
		prims = _prims;

		
		data = new Primitive[primLen];
		for (int i = 0; i < data.Length; i++){
			data[i] = new Primitive(typeof(CustomVertex.TransformedColored), edgeNum + 2, device, VertexFormats.Transformed | VertexFormats.Diffuse, PrimitiveType.TriangleFan);
		}
	}
	public void update(float _fps)
	{
		// Scales per-frame steps to 60 fps; at 30 fps rate is 2, so a falls 0.1 per call.
		float rate = 60f / _fps;
		for (int i = 0; i < data.Length; i++){
			pos[i] += velocity[i] * (1f - a[i]) * rate;
			a[i] -= 0.05f * rate;
			if (a[i] <= 0){
				a[i] = aMax[i] = (float)App.rand.NextDouble();
				pos[i] = new Vector3(0, 0, 0);
				velocity[i] = new Vector3(0, 0.15f, 0);

				vPos[i, 0] = new Vector3(0, 0, 0);
				float theta = (float)(Math.PI * App.rand.NextDouble());
				for (int n = 1; n < edgeNum + 2; n++){
					double angle = theta + Math.PI * 2 * n / edgeNum;
					vPos[i, n] = new Vector3((float)Math.Sin(angle), (float)Math.Cos(angle), 0);
				}
			}
		}
	}
	public void regist()
	{
		for (int i = 0; i < data.Length; i++){
			Matrix backMat = device.Transform.World;
				device.Transform.World = Matrix.Translation(pos[i] * scale) * device.Transform.World;	// 指定の座標で
				Matrix mat = device.Transform.View;
				// The inverted view with the particle's world translation swapped in turns the
				// ring toward the camera.
				mat.Invert();
				mat.M41 = device.Transform.World.M41;
				mat.M42 = device.Transform.World.M42;
				mat.M43 = device.Transform.World.M43;

				VertexBuffer vertex = data[i].vertexBuffer;
				CustomVertex.TransformedColored[] vertices = (CustomVertex.TransformedColored[])vertex.Lock(0, 0);	//バッファ内のデータを取りたいときは全部ロックして使えばおけ。
				{
					// Grows from 0 at respawn to primScale as a runs out.
					float rate = primScale * (1f - a[i] / aMax[i]);
					for (int j = 0; j < edgeNum + 2; j++) {
						Vector3 pos = Vector3.Project(vPos[i, j] * rate, device.Viewport, device.Transform.Projection, device.Transform.View, mat);
						vertices[j].Position = new Vector4(pos.X, pos.Y, pos.Z, 1);
					}

					data[i].z = vertices[0].Z;
					vertices[0].Color = Color.FromArgb((int)(255 * a[i]), color).ToArgb();
					for (int j = 1; j < edgeNum + 2; j++) {
						vertices[j].Color = Color.FromArgb(0, color).ToArgb();
					}
				}
				vertex.Unlock();

			device.Transform.World = backMat;
		}
		for (int i = 0; i < data.Length; i++){
			prims.add(data[i]);
		}
	}
}
