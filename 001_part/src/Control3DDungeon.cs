/// <summary>
/// A dungeon view that draws the current floor as a randomly jittered tunnel, with a toolbar for
/// moving between floors, searching and managing goods, and a status bar showing depth. updateWall
/// rebuilds the ring positions and normals and then fills the vertex buffer through
/// vertexBuffer_Created, which also runs when Direct3D recreates the buffer. render sets the
/// camera, fog and lights and draws the tunnel as triangle strips. A button click changes the
/// player's depth or runs a search, then advances the day, rebuilds and redraws, and may replace
/// this control with the map or battle view.
/// </summary>
public class Control3DDungeon : Control3D
{
	/// <summary>
	/// Tunnel mesh resolution: detail rings along the depth axis, with detail points around each
	/// ring.
	/// </summary>
	private const int	detail = 64;
	private System.Windows.Forms.ToolBar	toolBar;
	private System.Windows.Forms.StatusBar	statusBar;
	private Microsoft.DirectX.Direct3D.VertexBuffer	vertexBuffer;
	private Microsoft.DirectX.Vector3	scale;
	/// <summary>
	/// Indexed [ring along depth, point around the ring]; updateWall fills it.
	/// </summary>
	private Microsoft.DirectX.Vector3[,]	position	= new Microsoft.DirectX.Vector3[detail,detail];
	/// <summary>
	/// updateWall fills rows 0 to detail-2; vertexBuffer_Created reads it with the same indices as
	/// position.
	/// </summary>
	private Microsoft.DirectX.Vector3[,]	normal		= new Microsoft.DirectX.Vector3[detail,detail];
	/// <summary>
	/// Depth of the tunnel's far end; render also uses it as the camera's look-at depth and as the
	/// distance where fog turns fully black.
	/// </summary>
	private float	zMax	= 10;
	/// <summary>
	/// The values match the order in which the constructor adds the toolbar buttons, so a button's
	/// index casts straight to this enum.
	/// </summary>
	private enum enumButton {
		prev	= 0,
		next	= 1,
		serch	= 2,
		goods	= 3,
		len		= 4,
	};
	public	Control3DDungeon()
	{
		// The dungeon is found from the player's map point, and its name becomes the panel text.
		Dungeon		dungeon		= Dungeon.data[Dungeon.getID(Character.data[Game.player].point)];
		Text		= dungeon.name;
		Size		= new System.Drawing.Size( 640,480 );

		// ツールバー
		Controls.Add( toolBar = new System.Windows.Forms.ToolBar() );
		System.Windows.Forms.ToolBar.ToolBarButtonCollection	buttons	= toolBar.Buttons;
		buttons.AddRange( new System.Windows.Forms.ToolBarButton[]
		{
			new System.Windows.Forms.ToolBarButton( "戻る" ),
			new System.Windows.Forms.ToolBarButton( "進む" ),
			new System.Windows.Forms.ToolBarButton( "探索" ),
			new System.Windows.Forms.ToolBarButton( "道具" ),
		});
		toolBar.BorderStyle		= System.Windows.Forms.BorderStyle.Fixed3D;
		toolBar.ButtonClick		+= new System.Windows.Forms.ToolBarButtonClickEventHandler( this.toolBar_ButtonClick );
		toolBar.Buttons[0].ToolTipText	= "前のフロアへ戻ります。";
		toolBar.Buttons[1].ToolTipText	= "次のフロアへ進みます。";
		toolBar.Buttons[2].ToolTipText	= "次のフロアへの階段や、財宝などを探索します。";
		toolBar.Buttons[3].ToolTipText	= "所持品を装備、整理します。";

		// ステータスバー
		Controls.Add( statusBar = new System.Windows.Forms.StatusBar() );
		statusBar.SizingGrip	= false;

		// 視錐台
		viewport.MinZ	= 0.1f;
		viewport.MaxZ	= 100.0f;

		// 壁
		vertexBuffer	= new Microsoft.DirectX.Direct3D.VertexBuffer( typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored), (detail+1)*detail*2, device,
			Microsoft.DirectX.Direct3D.Usage.None,
			Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored.Format,
			Microsoft.DirectX.Direct3D.Pool.Default );
		// Capacity is (detail+1)*detail*2 = 8320 vertices, of which the 63 strips use 63*130 =
		// 8190. A buffer in Pool.Default can be recreated by Direct3D, and the Created handler
		// refills it when that happens.
		vertexBuffer.Created	+= new System.EventHandler( vertexBuffer_Created );
		updateWall();
	}
	/// <summary>
	/// The status text reads "BF&lt;depth&gt; / &lt;last floor&gt;", but the last floor is shown
	/// only once clear reaches it. For example, with 6 floors, clear 3 and depth 2, the text is
	/// "BF2 / ?", and Next stays enabled because 3 &lt; 2 and 5 == 2 are both false.
	/// </summary>
	public void	update()
	{
		Dungeon		dungeon		= Dungeon.data[Dungeon.getID(Character.data[Game.player].point)];
		statusBar.Text	= "BF" + Character.data[Game.player].depth + " / ";
		if( dungeon.floor.Length-1 <= dungeon.clear ){
			statusBar.Text	+= dungeon.floor.Length-1;
		} else {
			statusBar.Text	+= "?";
		}
		// Next is disabled while the stairs on this floor are still unfound, or when the player is
		// on the deepest floor.
		if( dungeon.clear < Character.data[Game.player].depth ){
			toolBar.Buttons[1].Enabled	= false;
			toolBar.Buttons[1].ToolTipText	= "次の階への階段が見つかっていません。";
		}
		else if( dungeon.floor.Length-1 == Character.data[Game.player].depth ){
			toolBar.Buttons[1].ToolTipText	= "最下層です";
			toolBar.Buttons[1].Enabled		= false;
		} else {
			toolBar.Buttons[1].ToolTipText	= "次の階へ進む";
			toolBar.Buttons[1].Enabled		= true;
		}
	}
	public void	render()
	{
		// The viewport always covers the whole client area, so a resize takes effect on the next
		// render.
		viewport.X		= ClientRectangle.X;
		viewport.Y		= ClientRectangle.Y;
		viewport.Width	= ClientRectangle.Width;
		viewport.Height	= ClientRectangle.Height;
		device.Transform.World	= Microsoft.DirectX.Matrix.Identity;
		// The eye sits at the bottom of the elliptical tunnel, raised by the character's height in
		// hundredths. For example, scale.Y 6 and height 170 give y = -4.3.
		float	y	= -scale.Y + Character.data[Game.player].getHeight() / 100f;
		device.Transform.View	= Microsoft.DirectX.Matrix.LookAtLH(
			new Microsoft.DirectX.Vector3( 0f,y,0f ),
			new Microsoft.DirectX.Vector3( 0f,y,zMax ),
			new Microsoft.DirectX.Vector3( 0f,1f,0f ) );
		// Uses a 90-degree vertical field of view, with the aspect ratio taken from the current
		// viewport.
		device.Transform.Projection	= Microsoft.DirectX.Matrix.PerspectiveFovLH(
			(float)System.Math.PI/2, (float)viewport.Width/viewport.Height, viewport.MinZ, viewport.MaxZ );

		// Linear fog runs from the eye out to zMax and ends in black, the same colour as the
		// clear, so the far end of the tunnel fades out.
		device.RenderState.FogEnable		= true;
		device.RenderState.FogVertexMode	= Microsoft.DirectX.Direct3D.FogMode.Linear;
		device.RenderState.FogStart			= 0f;
		device.RenderState.FogEnd			= zMax;
		device.RenderState.FogColor			= System.Drawing.Color.Black;

		device.RenderState.Lighting			= true;
		// Three white directional lights all point down and forward, one straight ahead and two
		// tilted toward -x and +x.
		for( int i=0; i<3; ++i ){
			device.Lights[i].Type		= Microsoft.DirectX.Direct3D.LightType.Directional;
			device.Lights[i].Diffuse	= System.Drawing.Color.White;
			device.Lights[i].Enabled	= true;
		}
		device.Lights[0].Direction	= new Microsoft.DirectX.Vector3( 0,-1,1 );
		device.Lights[1].Direction	= new Microsoft.DirectX.Vector3( -1,-1,1 );
		device.Lights[2].Direction	= new Microsoft.DirectX.Vector3( 1,-1,1 );

		device.BeginScene();
		device.Clear( Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer | Microsoft.DirectX.Direct3D.ClearFlags.Target,
			System.Drawing.Color.Black, 1.0f, 0 );
		device.SetStreamSource( 0, vertexBuffer, 0 );
		device.VertexFormat		= Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored.Format;
		// One strip per pair of rings, each (detail+1)*2 vertices long, where k=detail repeats k=0
		// to close the loop; 64 rings give 63 strips.
		for( int i=0; i<detail-1; ++i ){
			// Strip i starts at vertex 130*i and draws 130-2 = 128 triangles.
			device.DrawPrimitives( Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip, (detail+1)*2*i, (detail+1)*2-2 );
		}
		device.EndScene();
		device.Present();
	}
	private void	toolBar_ButtonClick( object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e )
	{
		// Goods opens its dialog and returns before the weight check, so no day passes.
		if( toolBar.Buttons.IndexOf(e.Button) == (int)enumButton.goods ){
			// 装備・整理
			using( FormGoods formGoods = new FormGoods() ){ formGoods.ShowDialog(); }
			return;
		}
		// While the party is over the weight limit, moving and searching are blocked and the day
		// does not advance.
		if( Game.checkWeightOver( Character.data[Game.player] ) ){
			return;
		}

		Dungeon		dungeon		= Dungeon.data[Dungeon.getID(Character.data[Game.player].point)];
		switch( (enumButton)toolBar.Buttons.IndexOf(e.Button) ){
		case enumButton.prev:
			// From floor 1, going back offers a return to the surface. Yes sets depth 0, disposes
			// this view and shows the map. Every answer returns before the day advances.
			if( Character.data[Game.player].depth == 1 ){
				// 地上への帰還
				if( System.Windows.Forms.MessageBox.Show( "地上へ戻りますか？", Text,
					System.Windows.Forms.MessageBoxButtons.YesNoCancel ) == System.Windows.Forms.DialogResult.Yes ){
					Character.data[Game.player].depth = 0;
					Dispose();
					FormBase.control3DDungeon	= null;
					Game.form.Controls.Add(FormBase.control3DMap = new Control3DMap());
				}
				return;
			}
			--Character.data[Game.player].depth;
			break;
		case enumButton.next:
			++Character.data[Game.player].depth;
			break;
		case enumButton.serch:
			{
				// The chance of success in percent is the summed wisdom ability of the living
				// characters who share the player's leader. For example, three members at 20 each
				// give 60%, and a total of 100 or more always succeeds.
				float	wisdom	=  0;
				for(int id=0; id<Character.data.len; ++id ){
					Character	chara	= Character.data[ id ];
					if( chara      == null					// データが無効
					 || chara.leader  != Character.data[Game.player].leader	// 冒険者ではないキャラクター
					 || chara.checkLive() == false ){	// 生存していないキャラクター
						continue;
					}
					wisdom += chara.skills[Skill.enumType.wisdom].ability;
				}
				
				if( App.rand.NextDouble()*100 < wisdom ){
					// While this floor's stairs are unfound, a success reveals them by raising
					// clear to the current depth. On the deepest floor the message says so
					// instead.
					if( dungeon.clear < Character.data[Game.player].depth ){
						// 解放
						if( dungeon.floor.Length-1 <= Character.data[Game.player].depth ){
							System.Windows.Forms.MessageBox.Show( "ここが最下層のようです。", "探索",
								System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
						} else {
							System.Windows.Forms.MessageBox.Show( "次のフロアへの階段が見つかりました！", "探索",
								System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
						}
						dungeon.clear = Character.data[Game.player].depth;
					} else {
						// 遺留品
						Goods.Collection	goods	= new Goods.Collection( 256 );
						int		gold	= 0;
						string	msg		= "";
						string	title	= "";
						// Random.Next excludes the upper bound, so num is 1 to depth-1. Next(1,1)
						// returns 1, so on floor 1 num is always 1.
						int		num		= App.rand.Next( 1, Character.data[Game.player].depth );
						// Two outcomes with equal chance: an ore vein (0) or a wiped-out party
						// (1).
						int	type		= App.rand.Next(2);
						if( type == 0 ){
							// 採掘
							Goods.enumMaterial	material = Goods.enumMaterial.iron;
							// Mithril has a 1 in 16 chance; otherwise the ore is iron.
							if( App.rand.Next(16) == 0 ){
								material = Goods.enumMaterial.mithril;
							}
							msg		= Goods.materials[ (int)material ].name + " の鉱脈を見つけました！";
							title	= "鉱石";
							for( int i=0; i<num; ++i ){
								// A negative slot means the collection is full, and that item is
								// dropped.
								int		pos	= goods.getEmptyID();
								if( 0 <= pos ){
									goods[ pos ] = new Mine( material, (float)App.rand.NextDouble()*10,
										(float)App.rand.NextDouble() * 100 );
								}
							}
						} else {
							// 全滅したパーティー
							for(int i=0; i<num; ++i ){
								int		pos		= goods.getEmptyID();
								if( 0 <= pos ){
									goods[ pos ] = Goods.createArmRand();
								}
								// Each of the num rolls adds between 1 and 99999 gold.
								gold	+= App.rand.Next( 1,100000 );
							}
							msg			= "全滅したパーティーの残骸を見つけました…\n";
							if( 0 < gold ){
								msg		= msg + Util.lToString(gold) + "G を発見しました。";
							}
							title		= "遺留品";
							Character.data[Game.player].money	+= gold;
						}
						System.Windows.Forms.MessageBox.Show( msg, title,
							System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
						// The found goods and the player's goods are shown together in a modal
						// trade dialog.
						new FormTrade( goods, Character.data[Game.player].goods,
							"遺留品", "所持品", "全滅したパーティーの残骸" ).ShowDialog();
					}
				} else {
					System.Windows.Forms.MessageBox.Show( "何も見つかりませんでした…", "探索",
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
				}
			}
			break;
		}
		Game.advanceDay();
		// A death that day closed this view: the game is over or goes on with the heir.
		if( IsDisposed ) return;
		// Each action generates a new random tunnel shape and redraws it at once.
		updateWall();
		render();

		// 戦闘イベントが発生した場合にイベントを呼び出す。
		if( Game.checkBattle() ){
			// A battle replaces this control with the battle view.
			Dispose();
			FormBase.control3DDungeon	= null;
			Game.form.Controls.Add(FormBase.control3DBattle = new Control3DBattle());
		}
	}
	private void	updateWall()
	{
		// The tunnel's X and Y radii are each drawn from [4, 12), and z stays at 1.
		scale	= new Microsoft.DirectX.Vector3( 4f + (float)App.rand.NextDouble()*8,
			4f + (float)App.rand.NextDouble()*8, 1f );
		// Shake lies in [0.125, 0.25), so each point's radius is scaled by a factor s in [1,
		// 1+shake). For example, point k=16 gives rot = π/2, which places the point at (scale.X*s,
		// 0, z).
		float	shake	= (0.5f + (float)App.rand.NextDouble()*0.5f) * 0.25f;
		for( int i=0; i<detail; ++i ){
			for( int k=0; k<detail; ++k ){
				float	rot	= (float)System.Math.PI*2 * k / detail;
				float	s	= 1 + (float)App.rand.NextDouble() * shake;
				position[ i, k ]	= new Microsoft.DirectX.Vector3(
					scale.X * (float)System.Math.Sin( rot ) * s,
					scale.Y * (float)System.Math.Cos( rot ) * s,
					i / 64f * zMax );
			}
		}
		for( int i=0; i<detail-1; ++i ){
			for( int k=0; k<detail; ++k ){
				// The normal is the cross product of an edge along the tunnel and an edge around
				// the ring; (k+1)%detail wraps the last point back to the first.
				normal[i,k] = Microsoft.DirectX.Vector3.Cross(
					position[i,k] - position[i+1,k],
					position[i,(k+1)%detail] - position[i+1,k] );
				normal[i,k].Normalize();
			}
		}

		// Calling the Created handler directly pushes the new positions and normals into the
		// existing buffer.
		vertexBuffer_Created( vertexBuffer, null );
	}
	/// <summary>
	/// Strip i-1 alternates points from ring i and ring i-1, and k runs to detail inclusive so that
	/// k%detail repeats point 0 and closes the loop. For example, i=1, k=0 writes entries 0 and 1,
	/// and i=2, k=0 starts at entry 130. Every vertex gets the current floor's colour.
	/// </summary>
	private void	vertexBuffer_Created( object sender, System.EventArgs e )
	{
		Microsoft.DirectX.Direct3D.VertexBuffer	buffer		= (Microsoft.DirectX.Direct3D.VertexBuffer)sender;
		System.Drawing.Color	color	=
			Dungeon.data[Dungeon.getID(Character.data[Game.player].point)].floor[Character.data[Game.player].depth].color;
		Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored[] array =
			(Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalColored[])vertexBuffer.Lock( 0, 0 );

		for( int i=1; i<detail; ++i ){
			for( int k=0; k<=detail; ++k ){
				array[(i-1)*(detail+1)*2 + k*2 ].Position		= position[i,k%detail];
				array[(i-1)*(detail+1)*2 + k*2 + 1].Position	= position[i-1,k%detail];
				array[(i-1)*(detail+1)*2 + k*2 ].Normal			= normal[i,k%detail];
				array[(i-1)*(detail+1)*2 + k*2 + 1].Normal		= normal[i-1,k%detail];
				array[(i-1)*(detail+1)*2 + k*2 ].Color			= array[(i-1)*(detail+1)*2 + k*2 + 1].Color = color.ToArgb();
			}
		}

		buffer.Unlock();
	}
}
