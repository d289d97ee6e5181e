/*
 * Draws short bursts of fire or blood as streaks: each particle is a line from its current to its
 * previous position, bright at the head and transparent at the tail. A fixed pool of sixteen
 * particle sets is reused round-robin, so a seventeenth burst restarts the oldest set. update
 * moves particles under gravity in 60 fps steps and fades them, and a set stops updating and
 * rendering once every active particle has faded.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using D3D = Microsoft.DirectX.Direct3D;

public class Splash
{
	private class Particle
	{
		public Vector3 pos;
		public Vector3 lastPos;
		public Vector3 speed;
		public float a;
		public float aSpeed;
		public float weight;

		public void update( float fps )
		{
			// Keeping the previous position gives each streak a length equal to one step's
			// movement.
			lastPos = pos;
			// weight acts as gravity per 60 fps frame; at 30 fps each step applies it twice.
			speed.Y -= weight * 60 / fps;
			pos += Vector3.Multiply( speed, 60 / fps );
			a -= aSpeed * ( 60 / fps );
			if ( a < 0 ) a = 0;
		}
		
		public void fire( enumType type )
		{
			pos = lastPos = new Vector3( 0, 0, 0 );
			// Random speed magnitude below 1, with two random angles that set the direction.
			float a = ( float )App.rand.NextDouble();
			float w = ( float )App.rand.NextDouble() * ( float )( Math.PI * 2 );
			float h = ( float )App.rand.NextDouble() * ( float )( Math.PI * 2 );
			this.a = ( float )App.rand.NextDouble() * 1.0f;
			switch ( type )
			{
				case enumType.fire:
					speed = new Vector3( ( float )Math.Sin( w ) * a, ( float )Math.Cos( w ) * a, ( float )Math.Sin( h ) * a );
					speed *= 0.05f;
					weight = 0.0001f;
					// The starting alpha is below 1, so a fire particle fades within 60 frames and
					// a blood particle within 120.
					aSpeed = 1.0f / 60;
					break;
				case enumType.blood:
					// The extra 1.0 on Y throws blood upward before gravity pulls it down.
					speed = new Vector3( ( float )Math.Sin( w ) * a, ( float )Math.Cos( w ) * a + 1.0f, ( float )Math.Sin( h ) * a );
					speed *= 0.025f;
					weight = 0.001f;
					aSpeed = 1.0f / 120;
					break;
			}
		}

		public class Set
		{
			Device device;
			Particle[] particle;
			bool enable = false;
			Vector3 pos;
			enumType type;
			int len;
			public VertexBuffer vertexBuffer;
			public Set( D3D.Device _device )
			{
				device = _device;
				particle = new Particle[ Splash.primLen ];
				// Two vertices per particle, room for 1024 particles.
				vertexBuffer = new VertexBuffer( typeof( D3D.CustomVertex.PositionColored ), Splash.primLen * 2, device, 0, D3D.VertexFormats.Position | D3D.VertexFormats.Diffuse, D3D.Pool.Default );
				for ( int i = 0 ; i < particle.Length ; i++ ) particle[ i ] = new Particle();
			}

			public void update( float _fps )
			{
				if ( !enable ) return;
				// Rebuilt on each step: the set stays active only while some particle still has
				// alpha above zero.
				enable = false;
				for (int i = 0 ; i < len ; i++ )
				{
					particle[ i ].update( _fps );
					if ( 0 < particle[ i ].a ) enable = true;
				}
			}

			public void render()
			{
				if ( !enable ) return;
				// Particles move in local space around the origin; this translation places them at
				// the burst point.
				device.Transform.World = Matrix.Translation( pos );
				D3D.CustomVertex.PositionColored[] vertices = ( D3D.CustomVertex.PositionColored[] )vertexBuffer.Lock( 0, 0 );
				for ( int i = 0 ; i < len ; i++ )
				{
					vertices[ i * 2 ].Position = particle[ i ].pos;
					vertices[ i * 2 + 1 ].Position = particle[ i ].lastPos;
					switch ( type )
					{
						case enumType.fire:
							vertices[ i * 2 ].Color = Color.FromArgb( ( int )( 255 * particle[ i ].a ), 255, 255, 128 ).ToArgb();
							vertices[ i * 2 + 1 ].Color = Color.FromArgb( ( int )( 0 ), 255, 255, 128 ).ToArgb();
							break;
						case enumType.blood:
							vertices[ i * 2 ].Color = Color.FromArgb( ( int )( 255 * particle[ i ].a ), 255, 0, 0 ).ToArgb();
							vertices[ i * 2 + 1 ].Color = Color.FromArgb( ( int )( 0 ), 255, 0, 0 ).ToArgb();
							break;
					}

				}
				vertexBuffer.Unlock();
				device.RenderState.AlphaBlendEnable = true;
				switch ( type )
				{
					case enumType.fire:
						device.RenderState.SourceBlend = D3D.Blend.SourceAlpha;
						// Fire blends against the destination alpha, while blood below uses
						// ordinary transparency.
						device.RenderState.DestinationBlend = D3D.Blend.DestinationAlpha;
						break;
					case enumType.blood:
						device.RenderState.SourceBlend = D3D.Blend.SourceAlpha;
						device.RenderState.DestinationBlend = D3D.Blend.InvSourceAlpha;
						break;
				}
				device.RenderState.Lighting = false;
				device.RenderState.ZBufferEnable = true;
				device.SetStreamSource( 0, vertexBuffer, 0 );
				device.VertexFormat = D3D.VertexFormats.Position | D3D.VertexFormats.Diffuse;
				// Draws len lines from the first 2·len vertices.
				device.DrawPrimitives( D3D.PrimitiveType.LineList, 0, len );
			}

			public void fire( Vector3 _pos, enumType _type )
			{
				enable = true;
				pos = _pos;
				type = _type;
				switch ( type )
				{
					// Fire bursts use 256 particles; blood bursts use all 1024.
					case enumType.fire: len = 256; break;
					case enumType.blood: len = Splash.primLen; break;
				}
				for ( int i = 0 ; i < len ; i++ ) particle[ i ].fire( type );
			}

		}
	}

	public const int setLen = 16;
	public const int primLen = 256 * 4;
	int current = 0;
	Device device;
	Particle.Set[] particleSet;
	public enum enumType { none = -1, fire, blood, len };

	public Splash( Device _device )
	{
		device = _device;
		particleSet = new Particle.Set[ setLen ];
		for ( int i = 0 ; i < particleSet.Length ; i++ ) particleSet[ i ] = new Particle.Set( device );
	}

	public void update( float _fps )
	{
		for ( int i = 0 ; i < particleSet.Length ; i++ )
		{
			particleSet[ i ].update( _fps );
		}
	}

	public void render()
	{
		for ( int i = 0 ; i < particleSet.Length ; i++ )
		{
			particleSet[ i ].render();
		}
	}



	public void fire( Vector3 _pos, enumType _type )
	{
		particleSet[ current ].fire( _pos, _type );
		// Wraps the slot index: 15 becomes 16 % 16 = 0.
		current = ++current % particleSet.Length;
	}
}
