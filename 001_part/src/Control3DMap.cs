/*
 * Shows the overworld as a lit, fogged 3D terrain mesh with one grid point per map square, lets
 * the player pick a destination by double-clicking, and moves the party one square per step. The
 * constructor derives jittered heights into gridPoints, which the vertex buffer fill, mouse
 * picking and camera all share. Each render builds a picking ray from the mouse, and
 * getCursorPoint tests that ray against the mesh. Each update advances the step timer and eases
 * the camera distance. Once zoomIn is set and the camera is close, update disposes this control
 * and opens the battle, dungeon or city view.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;

public class Control3DMap:Control3D {
	/// <summary>
	/// Values match the toolbar button indices, so the clicked button's index is cast straight to
	/// this type.
	/// </summary>
	private enum enumButton{goods,mine,len}
	/// <summary>
	/// Zoom distance the camera eases toward; the mouse wheel changes it within 2..8, while
	/// outCameraFar is the distance actually used each frame.
	/// </summary>
	private float cameraFar=5f;
	private const float cameraFarMin=2f;
	private const float cameraFarMax=8f;
	private float fps;
	private float frame;
	/// <summary>
	/// Step countdown, set to waitMax when a step starts and lowered by waitSpeed each update; with
	/// 60 and 2 a step lasts 30 updates, and the player moves once it drops below zero.
	/// </summary>
	private float wait;
	private float waitMax=60f;
	private float waitSpeed;
	private float waitSpeedMax=2f;
	private ToolBar toolBar;
	private StatusBar statusBar;
	/// <summary>
	/// Once set, the camera closes in and update replaces this control with another view; battle
	/// picks the battle view as that target.
	/// </summary>
	private bool zoomIn;
	private bool battle;
	private VertexBuffer vertexBuffer;
	private VertexBuffer vertexBufferCursor;
	private Vector3 cameraPos;
	private Vector3 cameraTarget;
	/// <summary>
	/// Smoothed look-at point that moves 10% of the way toward cameraTarget each frame.
	/// </summary>
	private Vector3 outCameraTarget;
	private float outCameraFar;
	/// <summary>
	/// Near-plane point under the mouse, and the point where the line from the eye through it meets
	/// y=0; render sets both, and getCursorPoint uses them as its picking ray.
	/// </summary>
	private Vector3 cursorPosition;
	private Vector3 cursorTarget;
	private Size mapSize;
	private Vector3[,]gridPoints;
	public Control3DMap() {
		mapSize=Map.size;
		gridPoints=new Vector3[mapSize.Width,mapSize.Height];
		for(int i=0;i<mapSize.Height;i++) {
			for(int j=0;j<mapSize.Width;j++) {
				// Square (j,i) sits at x=j, z=-i, so map rows run toward negative z.
				gridPoints[j,i]=new Vector3(j,0f,-i);
			}
		}
		// Border squares stay flat and unshifted; only interior points get height and offset.
		for(int i=1;i<mapSize.Height-1;i++) {
			for(int j=1;j<mapSize.Width-1;j++) {
				// Height for square kinds not listed below.
				float delta=0.25f;
				switch(Map.map[j,i]) {
					case Map.enumSquare.sea:delta=0f;break;
					case Map.enumSquare.plain:delta=0.1f;break;
					case Map.enumSquare.mountain:delta=0.5f;break;
					case Map.enumSquare.mine:delta=0.75f;break;
					case Map.enumSquare.road:delta=0.1f;break;
					case Map.enumSquare.city:delta=0.1f;break;
					case Map.enumSquare.dungeon:delta=0f;break;
				}
				// Height ranges from 0 to 2*delta because cos(j-i) spans -1..1, so for a mountain
				// (0.5) it falls between 0 and 1.0.
				gridPoints[j,i].Y=delta+(float)Math.Cos(j-i)*delta;
				delta=0.25f;
				// Interior points shift by up to 0.25 in x and z following sin and cos of j+i;
				// e.g. at (1,1), sin 2≈0.91 moves x to about 1.23.
				gridPoints[j,i].X+=(float)Math.Sin(j+i)*delta;
				gridPoints[j,i].Z+=(float)Math.Cos(j+i)*delta;
			}
		}
		Size=new Size(640,480);
		Text="ワールド";
		MouseWheel+=new MouseEventHandler(Control3DMap_MouseWheel);
		DoubleClick+=new System.EventHandler(view_DoubleClick);
		Controls.Add(toolBar=new ToolBar());{
			toolBar.Buttons.AddRange(new ToolBarButton[]{new ToolBarButton("道具"),new ToolBarButton("採鉱")});
			toolBar.Buttons[0].ToolTipText="所持品を装備、整理します。";
			toolBar.Buttons[1].ToolTipText="武具の材料であるインゴットの元となる鉱石を採鉱します。\n量はメンバーの腕力とリーダーの知識が影響します。\n質はリーダーの知識が影響します。";
			toolBar.ButtonClick+=new ToolBarButtonClickEventHandler(toolBar_ButtonClick);
			toolBar.BorderStyle=BorderStyle.Fixed3D;
		}
		Controls.Add(statusBar=new StatusBar());
		statusBar.SizingGrip=false;
		viewport=new Viewport();
		viewport.MinZ=0.1f;
		viewport.MaxZ=100f;
		// Six vertices per square, two triangles each; the Created handler is called once by hand
		// to fill the buffer, and again whenever the event fires.
		vertexBuffer=new VertexBuffer(typeof(CustomVertex.PositionNormalColored),mapSize.Width*mapSize.Height*6,device,0,CustomVertex.PositionNormalColored.Format,Pool.Default);
		vertexBuffer.Created+=new EventHandler(vertexBuffer_Created);
		vertexBuffer_Created(vertexBuffer,null);
		vertexBufferCursor=new VertexBuffer(typeof(CustomVertex.PositionColored),4,device,0,CustomVertex.PositionColored.Format,Pool.Default);
		vertexBufferCursor.Created+=new EventHandler(vertexBufferCursor_Created);
		vertexBufferCursor_Created(vertexBufferCursor,null);
		// Setting the target to the current point means no move is pending when the view opens.
		Character.data[Game.player].targetPoint=Character.data[Game.player].point;
		// Starting at distance 0 makes the camera ease out from the player's square.
		outCameraFar=0f;
		outCameraTarget=new Vector3(Character.data[Game.player].point.X,0f,-Character.data[Game.player].point.Y);
	}

	/// <summary>
	/// Casts the ray from cursorPosition toward cursorTarget and, for each interior square, tests
	/// four triangles joining its grid point to the midpoints of the edges toward its four
	/// neighbours, a diamond around the square. Rows are scanned in order and the first hit wins.
	/// (0,0), a border square, means no hit, and callers reject coordinates below 1.
	/// </summary>
	private Point getCursorPoint() {
		Vector3 p=cursorPosition;
		Vector3 q=cursorTarget-cursorPosition;
		IntersectInformation intersect=new IntersectInformation();
		for(int j=1;j<Map.size.Height-1;j++) {
			for(int i=1;i<Map.size.Width-1;i++) {
				if(Geometry.IntersectTri(
					Vector3.Lerp(gridPoints[i,j-1],gridPoints[i,j],0.5f),gridPoints[i,j],Vector3.Lerp(gridPoints[i-1,j],gridPoints[i,j],0.5f),
					p,q,out intersect)
				||Geometry.IntersectTri(
					Vector3.Lerp(gridPoints[i,j-1],gridPoints[i,j],0.5f),Vector3.Lerp(gridPoints[i+1,j],gridPoints[i,j],0.5f),gridPoints[i,j],
					p,q,out intersect)
				||Geometry.IntersectTri(
					Vector3.Lerp(gridPoints[i-1,j],gridPoints[i,j],0.5f),gridPoints[i,j],Vector3.Lerp(gridPoints[i,j+1],gridPoints[i,j],0.5f),
					p,q,out intersect)
				||Geometry.IntersectTri(
					gridPoints[i,j],Vector3.Lerp(gridPoints[i+1,j],gridPoints[i,j],0.5f),Vector3.Lerp(gridPoints[i,j+1],gridPoints[i,j],0.5f),
					p,q,out intersect)
				) {
					return new Point(i,j);
				}
			}
		}
		return new Point(0,0);
	}

	/// <summary>
	/// Runs once per tick: advances the current step, moves the player and followers, handles what
	/// the new square triggers, eases the camera distance, and switches views when zooming in has
	/// finished.
	/// </summary>
	public void update() {
		// With fps fixed at 60, 60f/fps is 1, so wait drops by exactly waitSpeed per call.
		fps=60f;
		Point pNext=Character.data[Game.player].getNextPoint();
		// The player is moving while the next point differs from the current one.
		if(Character.data[Game.player].point!=pNext) {
			wait-=waitSpeed*(60f/fps);
			if(wait<0f) {
				wait=waitSpeed=0f;
				// Followers whose leader is the player are moved to the same square, so the party
				// always stands on one point.
				Point p=Character.data[Game.player].point=Character.data[Game.player].getNextPoint();
				for(int j=0;j<Character.data.len;j++) {
					Character ch=Character.data[j];
					if(ch!=null&&ch.leader==Game.player)ch.point=Character.data[Game.player].point;
				}
				// City and dungeon squares end the trip at once, without advancing the day.
				switch(Map.map[p.X,p.Y]) {
					case Map.enumSquare.city:
					case Map.enumSquare.dungeon:zoomIn=true;return;
					default:
						Game.advanceDay();
						// A death that day closed this view: the game is over or goes on with the heir.
						if(IsDisposed)return;
						if(Game.checkBattle()) {
							Character.data[Game.player].targetPoint=Character.data[Game.player].point;
							battle=true;
							zoomIn=true;
							return;
						}
						// If the destination is still ahead the next step's countdown starts;
						// otherwise waitSpeed stays 0, which the toolbar reads as not moving.
						if(Character.data[Game.player].point!=Character.data[Game.player].targetPoint) {
							wait=waitMax;
							waitSpeed=waitSpeedMax;
						}
						FormBase.update();break;
				}
			}
		}else {wait=waitSpeed=0f;}
		if(zoomIn) {
			// Zooming in shrinks the distance by 5% per tick; otherwise it closes 5% of the gap to
			// cameraFar, e.g. from 0 toward 5 it goes 0.25, then 0.4875.
			outCameraFar*=0.95f;
		}else {
			outCameraFar=cameraFar-(cameraFar-outCameraFar)*0.95f;
		}
		// From a distance of 5 it takes 32 ticks to fall below 1; a pending battle is chosen
		// before the square's own view.
		if(zoomIn&&outCameraFar<1f) {
			Dispose();
			FormBase.control3DMap=null;
			if(battle) {
				Game.form.Controls.Add(FormBase.control3DBattle=new Control3DBattle());
			}else if(0<=Dungeon.getID(Character.data[Game.player].point)) {
				// A dungeon entered from the map starts at depth 1 if none is recorded.
				if(Character.data[Game.player].depth==0)Character.data[Game.player].depth=1;
				Game.form.Controls.Add(FormBase.control3DDungeon=new Control3DDungeon());
			}else if(0<=City.getID(Character.data[Game.player].point)) {
				Game.form.Controls.Add(FormBase.panelCity=new PanelCity());
			}
		}
		frame++;
	}
	/// <summary>
	/// Draws one frame and also refreshes the picking ray that getCursorPoint reads and the status
	/// bar text.
	/// </summary>
	public void render() {
		if(!Created)return;
		Color cursorColor;
		// rate swings between 0 and 1 every 60 frames: frame 15 gives 1, colour (255,128,64);
		// frame 45 gives 0, black.
		float rate=0.5f+0.5f*(float)Math.Sin(frame*Math.PI*2/60);
		cursorColor=Color.FromArgb((int)(255*rate),(int)(128*rate),(int)(64*rate));
		VertexBuffer buffer=vertexBufferCursor;
		CustomVertex.PositionColored[]v=(CustomVertex.PositionColored[])buffer.Lock(0,0);
		for (int i=0;i<4;i++) {
			v[i].Color=cursorColor.ToArgb();
		}
		buffer.Unlock();
		Point point;
		if(Character.data[Game.player]!=null) {
			point=Character.data[Game.player].point;
			Point nextPoint=Character.data[Game.player].getNextPoint();
			// Progress through the step is (waitMax-wait)/waitMax: wait 60 gives the current
			// square, 30 halfway; when not moving, update holds wait at 0 and the next point
			// equals the current one.
			cameraTarget=Vector3.Lerp(gridPoints[point.X,point.Y],gridPoints[nextPoint.X,nextPoint.Y],(waitMax-wait)/waitMax);
			outCameraTarget=Vector3.Lerp(cameraTarget,outCameraTarget,0.9f);
		}
		// The eye sits outCameraFar above and outCameraFar behind the target, looking down at 45
		// degrees.
		cameraPos=new Vector3(outCameraTarget.X,outCameraTarget.Y+outCameraFar,outCameraTarget.Z-outCameraFar);
		device.Transform.World=Matrix.Identity;
		device.Transform.View=Matrix.LookAtLH(cameraPos,outCameraTarget,new Vector3(0f,1f,0f));
		viewport.X=ClientRectangle.X;
		viewport.Y=ClientRectangle.Y;
		viewport.Width=ClientRectangle.Width;
		viewport.Height=ClientRectangle.Height;
		device.Transform.Projection=Matrix.PerspectiveFovLH((float)Math.PI/2,(float)viewport.Width/viewport.Height,viewport.MinZ,viewport.MaxZ);
		// Unprojecting the mouse at depth 0 gives the near-plane point under it; the line from the
		// eye through it is cut with the plane y=0 to get the ray's end.
		cursorPosition=Vector3.Unproject(
			new Vector3(PointToClient(Cursor.Position).X,PointToClient(Cursor.Position).Y,0f),
			viewport,
			device.Transform.Projection,
			device.Transform.View,
			device.Transform.World
		);
		cursorTarget=Plane.IntersectLine(
			Plane.FromPointNormal(new Vector3(0f,0f,0f),new Vector3(0f,1f,0)),
			cameraPos,
			cursorPosition
		);
		Point pCur=getCursorPoint();
		device.Lights[0].Type=LightType.Directional;
		device.Lights[0].Diffuse=Color.White;
		device.Lights[0].Ambient=Color.White;
		device.Lights[0].Direction=new Vector3(1,-1,0);
		device.Lights[0].Enabled=true;
		device.RenderState.ZBufferEnable=true;
		device.RenderState.Lighting=true;
		device.RenderState.Ambient=Color.White;
		device.RenderState.AlphaBlendEnable=true;
		device.RenderState.SourceBlend=Blend.SourceAlpha;
		device.RenderState.DestinationBlend=Blend.InvSourceAlpha;
		// Clears to the fog colour already on the device, which after the first frame is the one
		// set below, so the background matches distant fog.
		device.Clear(ClearFlags.Target|ClearFlags.ZBuffer,device.RenderState.FogColor,1f,0);
		device.BeginScene();
		device.RenderState.FogVertexMode=FogMode.Exp2;
		device.RenderState.FogDensity=0.1f;
		device.RenderState.FogEnable=true;
		device.RenderState.FogColor=System.Drawing.Color.FromArgb(192,192,255);
		device.SetStreamSource(0,vertexBuffer,0);
		device.VertexFormat=CustomVertex.PositionNormalColored.Format;
		for(int i=0;i<mapSize.Height;i++) {
			for(int j=0;j<mapSize.Width;j++) {
				// Each square's two triangles start at vertex (i*width+j)*6.
				device.DrawPrimitives(PrimitiveType.TriangleList,(i*mapSize.Width+j)*6,2);
			}
		}
		device.RenderState.FogEnable=false;
		device.RenderState.CullMode=Cull.None;
		device.RenderState.Lighting=false;
		device.RenderState.AlphaBlendEnable=true;
		device.RenderState.SourceBlend=Blend.SourceAlpha;
		device.RenderState.DestinationBlend=Blend.InvSourceAlpha;
		// The marker spins once every 120 frames at the player's interpolated position.
		device.Transform.World=Matrix.RotationY(frame/120f*(float)Math.PI*2);
		device.Transform.World*=Matrix.Translation(cameraTarget);
		device.SetStreamSource(0,vertexBufferCursor,0);
		device.VertexFormat=CustomVertex.PositionColored.Format;
		device.DrawPrimitives(PrimitiveType.TriangleList,0,1);
		if(!zoomIn) {
			// While idle the outline marks the square under the mouse; while moving it marks the
			// destination.
			if(Character.data[Game.player].point==Character.data[Game.player].targetPoint) {
				point=pCur;
			}else {
				point=Character.data[Game.player].targetPoint;
			}
			// Zero coordinates mean getCursorPoint found nothing.
			if(0<point.X&&0<point.Y) {
				device.Transform.World=Matrix.RotationY(frame/120f*(float)Math.PI*2)*Matrix.Translation(gridPoints[point.X,point.Y]);
				device.SetStreamSource(0,vertexBufferCursor,0);
				device.VertexFormat=CustomVertex.PositionColored.Format;
				// Three segments over vertices 0 to 3, where vertex 3 repeats vertex 0, outline
				// the marker triangle.
				device.DrawPrimitives(PrimitiveType.LineStrip,0,3);
			}
			if(Character.data[Game.player].point==Character.data[Game.player].targetPoint) {
				sprite.Begin(SpriteFlags.AlphaBlend);
				string s="";
				if(0<pCur.X&&0<pCur.Y) {
					if(Map.map[pCur.X,pCur.Y]==Map.enumSquare.city) {
						int id=City.getID(new Point(pCur.X,pCur.Y));
						if(0<=id)s=" "+City.data[id].name+" ("+Character.getTribeName(City.data[id].tribe)+")";
					}else if(Map.map[pCur.X,pCur.Y]==Map.enumSquare.dungeon) {
						int id=Dungeon.getID(new Point(pCur.X,pCur.Y));
						if(0<=id) {
							Dungeon dungeon=Dungeon.data[id];
							s=dungeon.name;
							s+=" (";
							// The floor count is shown once clear reaches the last floor index,
							// otherwise a question mark.
							if(dungeon.floor.Length-1<=dungeon.clear) {s+=dungeon.clear;}else {s+="？";}
							s+="階層)";
						}
					}else {
						s=Map.squares[Map.map[pCur.X,pCur.Y]].name;
					}
				}
				// The label sits 16 pixels above the mouse, with a black copy one pixel down and
				// right as a shadow.
				Point p=PointToClient(Cursor.Position);p.Y-=16;
				font.DrawText(sprite,s,p.X+1,p.Y+1,Color.Black);
				font.DrawText(sprite,s,p.X,p.Y,Color.White);
				sprite.End();
			}
		}
		device.EndScene();
		device.Present();
		if(Character.data[Game.player].point==Character.data[Game.player].targetPoint) {
			statusBar.Text="目的地をダブルクリックして下さい。";
		}else {
			statusBar.Text="移動中です…";
		}
	}
	/// <summary>
	/// Ignored mid-step. Only interior, non-sea squares are accepted, and none while the player is
	/// over the weight limit. The player's own square enters a city or dungeon there or offers a
	/// day's rest; any other square becomes the destination and starts the first step.
	/// </summary>
	private void view_DoubleClick(object sender,System.EventArgs e) {
		if(0f<wait)return;
		Point pCur=getCursorPoint();
		if(pCur.X<1||Map.size.Width-1<=pCur.X||pCur.Y<1||Map.size.Height-1<=pCur.Y)return;
		if(Map.map[pCur.X,pCur.Y]==Map.enumSquare.sea)return;
		if(Game.checkWeightOver(Character.data[Game.player]))return;
		if(Character.data[Game.player].point==pCur) {
			if(0<=City.getID(pCur)||0<=Dungeon.getID(pCur)) {
				zoomIn=true;
			}else {
				if(
				MessageBox.Show("一日ここで休息しますか？","休息",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question)==DialogResult.Yes
				) {
					Game.advanceDay();
					FormBase.update();
					MessageBox.Show("一日休息しました。","休息",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
				}
			}
		}else {
			Character.data[Game.player].targetPoint=pCur;
			wait=waitMax;
			waitSpeed=waitSpeedMax;
			statusBar.Text="移動中です...";
		}
	}
	private void Control3DMap_MouseWheel(object sender,MouseEventArgs e) {
		if(0f<wait)return;
		// One notch forward (Delta 120) brings the camera 1 unit closer; the result is clamped to
		// 2..8.
		cameraFar-=e.Delta/120f;
		if(cameraFar<2f) {
			cameraFar=2f;
		}
		if(8f<cameraFar) {
			cameraFar=8f;
		}
	}
	/// <summary>
	/// Fills the terrain buffer in three passes: flat cells coloured by square, then shared corners
	/// moved to gridPoints, then smoothed normals.
	/// </summary>
	private void vertexBuffer_Created(object sender,System.EventArgs e) {
		VertexBuffer buffer=(VertexBuffer)sender;
		CustomVertex.PositionNormalColored[]v=(CustomVertex.PositionNormalColored[])buffer.Lock(0,0);
		int h=mapSize.Height,w=mapSize.Width;
		for(int i=0;i<h;i++) {
			for(int j=0;j<w;j++) {
				// In grid terms cell (j,i) holds triangles (j,i),(j+1,i),(j,i+1) and
				// (j+1,i),(j+1,i+1),(j,i+1), so vertex 0 is the square's own grid point.
				int n=(i*w+j)*6;
				v[n].Position=new Vector3(j,0f,-i);
				v[n+1].Position=new Vector3(j+1,0f,-i);
				v[n+2].Position=new Vector3(j,0f,-i-1);
				v[n+3].Position=new Vector3(j+1,0f,-i);
				v[n+4].Position=new Vector3(j+1,0f,-i-1);
				v[n+5].Position=new Vector3(j,0f,-i-1);
				for (int k=0;k<6;k++) {
					v[n+k].Color=Map.squares[Map.map[j,i]].color.ToArgb();
					v[n+k].Normal=new Vector3(0,1,0);
				}
			}
		}
		for(int i=1;i<h-1;i++) {
			for(int j=1;j<w-1;j++) {
				// Vertex 0 carries this square's colour and becomes the template for every vertex
				// at this grid point.
				CustomVertex.PositionNormalColored vCenter=v[(i*w+j)*6];
				if(Map.map[j,i]==Map.enumSquare.plain) {
					if(Map.map[j-1,i-1]==Map.enumSquare.sea
					||Map.map[j,i-1]==Map.enumSquare.sea
					||Map.map[j+1,i-1]==Map.enumSquare.sea
					||Map.map[j-1,i]==Map.enumSquare.sea
					||Map.map[j+1,i]==Map.enumSquare.sea
					||Map.map[j-1,i+1]==Map.enumSquare.sea
					||Map.map[j,i+1]==Map.enumSquare.sea
					||Map.map[j+1,i+1]==Map.enumSquare.sea
					) {
						vCenter.Color=Color.FromArgb(255,255,128).ToArgb();
						// A plain next to the sea is flattened to sea level and recoloured as
						// shore. This also changes gridPoints, so picking and the camera follow the
						// flattened height.
						gridPoints[j,i].Y=0f;
					}
				}
				vCenter.Position=gridPoints[j,i];
				// The grid point is a corner of four cells: vertex 0 of its own cell, 1 and 3 of
				// the cell to the left, 2 and 5 of the cell above, and 4 of the cell above-left;
				// all six get the same data so the mesh stays joined and colours blend between
				// squares.
				v[(i*w+j)*6]=v[(i*w+(j-1))*6+1]=v[(i*w+(j-1))*6+3]=v[((i-1)*w+j)*6+2]=v[((i-1)*w+j)*6+5]=v[((i-1)*w+(j-1))*6+4]=vCenter;
			}
		}
		Vector3[,,]vNormal=new Vector3[w,h,2];
		for(int i=0;i<h;i++) {
			for(int j=0;j<w;j++) {
				int n=i*w+j;
				Vector3[]triA=new Vector3[]{
					new Vector3(v[n*6].X,v[n*6].Y,v[n*6].Z),
					new Vector3(v[n*6+1].X,v[n*6+1].Y,v[n*6+1].Z),
					new Vector3(v[n*6+2].X,v[n*6+2].Y,v[n*6+2].Z),
					new Vector3(v[n*6+3].X,v[n*6+3].Y,v[n*6+3].Z),
					new Vector3(v[n*6+4].X,v[n*6+4].Y,v[n*6+4].Z),
					new Vector3(v[n*6+5].X,v[n*6+5].Y,v[n*6+5].Z)
				};
				// Face normal from two triangle edges; a flat cell gives (1,0,0)×(0,0,-1)=(0,1,0),
				// pointing up.
				vNormal[j,i,0]=Vector3.Cross(triA[1]-triA[0],triA[2]-triA[0]);
				vNormal[j,i,0].Normalize();
				vNormal[j,i,1]=Vector3.Cross(triA[4]-triA[3],triA[5]-triA[3]);
				vNormal[j,i,1].Normalize();
			}
		}
		// Border cells are skipped and keep the upward normal from the first pass.
		for(int i=1;i<h-1;i++) {
			for(int j=1;j<w-1;j++) {
				int n=i*w+j;
				// Each corner averages the six face normals meeting there, without renormalizing;
				// the other three corners follow the same pattern.
				Vector3 normal=vNormal[j-1,i-1,1]+vNormal[j,i-1,0]+vNormal[j,i-1,1]+vNormal[j-1,i,0]+vNormal[j-1,i,1]+vNormal[j,i,0];
				normal.Scale(1f/6);
				v[n*6].Normal=normal;
				normal=vNormal[j,i-1,1]+vNormal[j+1,i-1,0]+vNormal[j+1,i-1,1]+vNormal[j,i,0]+vNormal[j,i,1]+vNormal[j+1,i,0];
				normal.Scale(1f/6);
				v[n*6+1].Normal=v[n*6+3].Normal=normal;
				normal=vNormal[j-1,i,1]+vNormal[j,i,0]+vNormal[j,i,1]+vNormal[j-1,i+1,0]+vNormal[j-1,i+1,1]+vNormal[j,i+1,0];
				normal.Scale(1f/6);
				v[n*6+2].Normal=v[n*6+5].Normal=normal;
				normal=vNormal[j,i,1]+vNormal[j+1,i,0]+vNormal[j+1,i,1]+vNormal[j,i+1,0]+vNormal[j,i+1,1]+vNormal[j+1,i+1,0];
				normal.Scale(1f/6);
				v[n*6+4].Normal=normal;
			}
		}
		buffer.Unlock();
	}
	/// <summary>
	/// Builds the marker: a triangle one unit wide pointing down to the origin, with vertex 3
	/// repeating vertex 0 so a line strip closes; render replaces the blue colour every frame.
	/// </summary>
	private void vertexBufferCursor_Created(object sender,System.EventArgs e) {
		VertexBuffer buffer=(VertexBuffer)sender;
		CustomVertex.PositionColored[] v=(CustomVertex.PositionColored[])buffer.Lock(0, 0);
		v[0].Position=new Vector3(-0.5f,1f,0f);
		v[1].Position=new Vector3(0.5f,1f,0f);
		v[2].Position=new Vector3(0f,0f,0f);
		v[3].Position=new Vector3(-0.5f,1f,0f);
		for(int i=0;i<4;i++) {
			v[i].Color=Color.FromArgb(0,0,255).ToArgb();
		}
		buffer.Unlock();
	}
	private void toolBar_ButtonClick(object sender,System.Windows.Forms.ToolBarButtonClickEventArgs e) {
		ToolBar bar=(ToolBar)sender;
		// A nonzero waitSpeed means a step is in progress, and both actions are refused then.
		if(waitSpeed!=0f) {
			MessageBox.Show("移動中です！",bar.Buttons[bar.Buttons.IndexOf(e.Button)].Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return;
		}
		switch((enumButton)bar.Buttons.IndexOf(e.Button)) {
			case enumButton.goods:
				using(FormGoods formGoods = new FormGoods()) { formGoods.ShowDialog(); }
				break;
			case enumButton.mine:{
				Point p=Character.data[Game.player].point;
				string err="";
				// Mining needs a mine square and a free goods slot, meaning count below len.
				if(Map.map[p.X,p.Y]!=Map.enumSquare.mine)err="ここは鉱山ではありません！";
				else if(Character.data[Game.player].goods.len<=Character.data[Game.player].goods.count)err="所持品が一杯です！";
				if(err!="") {
					MessageBox.Show(err,bar.Buttons[bar.Buttons.IndexOf(e.Button)].Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);
					break;
				}
				// One chance in 100 of mithril, otherwise iron.
				Goods.enumMaterial material=App.rand.Next(100)==0?Goods.enumMaterial.mithril:Goods.enumMaterial.iron;
				float pwSum=0f;
				// Sums the power of every character sharing the player's leader.
				for(int i=0;i<Character.data.len;i++) {
					Character ch=Character.data[i];
					if(ch!=null&&ch.leader==Character.data[Game.player].leader)pwSum+=ch.getPower();
				}
				// Amount is pwSum times the mean of a random 0..1 and wisdom/100, times 0.1; e.g.
				// power 100, roll 0.5, wisdom 50 gives 100*1.0/2*0.1=5.
				float l=pwSum*((float)App.rand.NextDouble()+Character.data[Game.player].skills[Skill.enumType.wisdom].ability/100f)/2*0.1f;
				int id=Character.data[Game.player].goods.getEmptyID();
				if(0<=id) {
					// Quality is the mean of wisdom and a random 0..100 value; wisdom 50 with a
					// roll of 0.5 gives 50.
					Mine m=new Mine(material,l,(Character.data[Game.player].skills[Skill.enumType.wisdom].ability+100*(float)App.rand.NextDouble())/2);
					Character.data[Game.player].goods[id]=m;
					FormBase.update();
					// Weight is shown as its whole part plus one, e.g. 2.3 gives 3.
					string s=m.getName()+" "+(int)(m.getWeight()+1f)+"kg を採掘";
					TextBoxLog.writeLine(s+"した。");
					MessageBox.Show(s+"しました。",bar.Buttons[bar.Buttons.IndexOf(e.Button)].Text,MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				// A battle only sets the flags, and update performs the switch; the day still
				// advances either way.
				if(Game.checkBattle()) {
					battle=true;
					zoomIn=true;
				}
				Game.advanceDay();
				FormBase.update();
				break;
			}
		}
	}
}
