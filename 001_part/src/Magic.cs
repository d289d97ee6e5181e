/*
 * Animates a spell effect as 16 camera-facing radial glows that fly from a start point to an end
 * point along a raised arc and can then burst. fire arms the flight, update advances the frame
 * counter and the status (start to end, hit to none) and respawns each glow as it fades, and
 * regist projects every glow to screen space and queues it on the shared primitive collection.
 * update has to run once before the first regist, because the fade arrays start at zero and vPos
 * starts empty.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using D3D = Microsoft.DirectX.Direct3D;

/// <summary>魔法表現クラス</summary>
public class Magic
{
	public const int primLen = 16;
	public const int edgeNum = 16;
	D3D.Device device;
	Primitive.Collection prims;
	Primitive[] data = new Primitive[ primLen ];
	float[] a = new float[ primLen ];
	float[] aMax = new float[ primLen ];
	public Vector3 startPosition;
	public Vector3 endPosition;
	public bool success;
	public float startToEnd;
	#region vPos
	/// <summary>
	/// Per glow, slot 0 is the fan centre and slots 1 to 17 are points on a unit circle; slot 17
	/// lands on the same point as slot 1, so the triangle fan closes.
	/// </summary>
	Vector3[ , ] vPos = new Vector3[ primLen, edgeNum + 1 + 1 ];
	#endregion vPos
	/// <summary>
	/// update has no case for end, so an effect in end stays there until status is set from
	/// outside.
	/// </summary>
	public enum statusType { none = -1, ready, start, end, hit, len };
	public statusType status = statusType.none;
	public float power = 1f;
	/// <summary>
	/// Counted in 60-per-second units, so frameMax and the 60 used for hit are independent of the
	/// real frame rate.
	/// </summary>
	float frame = 0;		//フレーム
	float frameMax;

	public Magic( D3D.Device _device, Primitive.Collection _prims )
	{
		device = _device;
		prims = _prims;
		for ( int i = 0 ; i < data.Length ; i++ )
		{
			data[ i ] = new Primitive(
							typeof( D3D.CustomVertex.TransformedColored ),
							16 + 1 + 1, device, D3D.VertexFormats.Transformed | D3D.VertexFormats.Diffuse,
							D3D.PrimitiveType.TriangleFan
						);
		}
	}

	public void update( float _fps )
	{
		switch ( status )
		{
			case statusType.none:
				return;
			case statusType.start:
				// At 30 fps each call adds 2, so the flight lasts the same wall-clock time as at
				// 60 fps.
				frame += 60f / _fps;
				if ( frame >= frameMax ) { status = statusType.end; frame = 0; }
				break;
			case statusType.hit:
				frame += 60f / _fps;
				if ( frame >= 60f ) { status = statusType.none; frame = 0; }
				break;
		}

		for ( int i = 0 ; i < data.Length ; i++ )
		{
			// The fade step is per call, not scaled by fps: a glow respawned with aMax 0.5 lives
			// 10 updates.
			a[ i ] -= 0.05f;
			if ( a[ i ] <= 0 )
			{
				// Respawns with a random peak alpha in [0,1) and a random rotation r in [0,π), so
				// the glows' ring points differ.
				a[ i ] = aMax[ i ] = ( float )App.rand.NextDouble();
				vPos[ i, 0 ] = new Vector3( 0, 0, 0 );
				float r = ( float )( Math.PI * App.rand.NextDouble() );
				for ( int k = 1 ; k < edgeNum + 1 + 1 ; k++ )
				{
					double t = r + 2 * Math.PI * k / edgeNum;
					vPos[ i, k ] = new Vector3( ( float )Math.Sin( t ), ( float )Math.Cos( t ), 0 );
				}
			}
		}
	}
	static public Color color = Color.White;

	public void regist()
	{
		if ( status == statusType.none ) return;
		Matrix oldWorld = device.Transform.World;
		Matrix view = device.Transform.View;
		// The inverted view holds the camera's orientation in world space; once its translation is
		// replaced below, it serves as a world matrix that turns each ring to face the camera.
		view.Invert();

		if ( status == statusType.start )
		{
			Vector3 pos = Vector3.Lerp( startPosition, endPosition, frame / frameMax );
			view.M41 = pos.X;
			// The arc peaks at mid-flight: for startToEnd 50 the lift there is sin(π/2)·50·0.05 =
			// 2.5.
			view.M42 = pos.Y + ( float )Math.Sin( frame / frameMax * Math.PI ) * startToEnd * 0.05f;
			view.M43 = pos.Z;
		}
		else if ( status == statusType.hit )
		{
			view.M41 = endPosition.X;
			view.M42 = endPosition.Y;
			view.M43 = endPosition.Z;
		}
		else
		{
			view.M41 = device.Transform.World.M41;
			view.M42 = device.Transform.World.M42;
			view.M43 = device.Transform.World.M43;
		}

		for ( int i = 0 ; i < data.Length ; i++ )
		{
			VertexBuffer vb = data[ i ].vertexBuffer;
			D3D.CustomVertex.TransformedColored[] vs
				= ( D3D.CustomVertex.TransformedColored[] )vb.Lock( 0, 0 );
			// Size grows from 0 to power/100 as the glow fades: with aMax 0.5 and a 0.25 it is
			// half of power/100.
			float scale = power / 100 * ( 1 - a[ i ] / aMax[ i ] );
			// During hit the size grows linearly to 11 times over the 60 frames.
			if ( status == statusType.hit ) scale *= 1 + frame / 60 * 10;
			for ( int j = 0 ; j < 16 + 1 + 1 ; j++ )
			{
				Vector3 v = Vector3.Project(
							vPos[ i, j ] * scale,
							device.Viewport, device.Transform.Projection, device.Transform.View,
							view );
				// Project returns screen coordinates, which the pretransformed vertex format takes
				// directly, with w fixed at 1.
				vs[ j ].Position = new Vector4( v.X, v.Y, v.Z, 1 );
			}
			data[ i ].z = vs[ 0 ].Z;
			if ( status == statusType.start && !success )
			{
				// The local a shadows the field (read as this.a); a failed spell fades linearly to
				// zero alpha by arrival.
				float a = 1 - frame / frameMax;
				vs[ 0 ].Color = Color.FromArgb( ( int )( 255 * this.a[ i ] * a ), color ).ToArgb();
			}
			else if ( status == statusType.hit )
			{
				vs[ 0 ].Color = Color.FromArgb( ( int )( 255 * this.a[ i ] * ( 1 - frame / 60 ) ), color ).ToArgb();
			}
			else
			{
				vs[ 0 ].Color = Color.FromArgb( ( int )( 255 * this.a[ i ] ), color ).ToArgb();
			}
			// Ring vertices get alpha 0, so each fan shades from the centre's alpha to transparent
			// at the edge.
			for ( int k = 1 ; k < edgeNum + 1 + 1 ; k++ ) vs[ k ].Color = Color.FromArgb( ( int )( 0 ), color ).ToArgb();
			vb.Unlock();
		}
		device.Transform.World = oldWorld;

		// All 16 primitives are queued again on every call.
		for ( int i = 0 ; i < data.Length ; i++ ) prims.add( data[ i ] );
	}

	public void fire( Vector3 _startPosition, Vector3 _endPosition, bool _success )
	{
		status = statusType.start;
		startPosition = _startPosition;
		endPosition = _endPosition;
		success = _success;
		frame = 0;
		// Horizontal distance only; the Y difference is ignored.
		startToEnd = ( float )Math.Sqrt( Math.Pow( startPosition.X - endPosition.X, 2 ) + Math.Pow( startPosition.Z - endPosition.Z, 2 ) );
		// Flight speed is 25 units per 60 frames: a distance of 50 gives frameMax 120.
		frameMax = startToEnd / 25 * 60;
	}
}
