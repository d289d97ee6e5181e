/*
 * Draws a character status panel: a slowly turning 3D model of the character whose index is in the
 * static id, with translucent stat bars, labels, profile text, equipment names and skill ranks
 * laid over it. update picks the model's animation and playback speed and advances the model and
 * any weapon effect. When the battle view is up, it takes them from the matching battle fighter;
 * otherwise it uses the character's life and speed. render sets up texture stages, light, blending
 * and a camera, draws the model and its depth-sorted extra primitives, then adds the 2D overlay
 * and presents. Both methods read the static id and myXFileCharacter, which every instance shares.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Font = Microsoft.DirectX.Direct3D.Font;
using System.Windows.Forms;

public class Control3DCharacter : Control3D{
	/// <summary>
	/// Static, so all panels show the same character; the constructor sets it to Game.player, and
	/// update falls back to Game.player when that entry becomes null.
	/// </summary>
	public static int id=0;
	public static XFileCharacter myXFileCharacter;
	/// <summary>
	/// Frame rate passed to the weapon effects' update calls; update sets it back to 60 on every
	/// call.
	/// </summary>
	private static float fps=60;
	/// <summary>
	/// Model turn angle in radians, grown by 2π/600 on each update call.
	/// </summary>
	private float rotY=0;
	/// <summary>
	/// Four pre-transformed colored vertices, rewritten and redrawn by every drawRectangle call.
	/// </summary>
	private Microsoft.DirectX.Direct3D.VertexBuffer vertexBuffer;
  /// <summary>
  /// Starts at none, so the first update that picks a real animation sees a change and calls
  /// setMotion.
  /// </summary>
  private XFileCharacter.animType anim=XFileCharacter.animType.none;
	private Primitive.Collection prims;
	private enum graphType{
		back
		,power // パワー
		,speed // 速さ
		,beat // 打撃
		,edge // 刃物
		,antibeat // 打撃に対する抵抗力
		,antiedge // 刃物に対する抵抗力
		
		,len // 数を数えるのに必要
	}
	/// <summary>
	/// Places the panel at x 640 with a 240 by 480 size, and builds a primitive collection of
	/// capacity 16 that is handed to the model and drawn again in render.
	/// </summary>
	public Control3DCharacter(){
		id=Game.player;
		Location=new Point(640,0);
		Size=new Size(240,480);
		prims=new Primitive.Collection(device,16);
		
		// This changes the process-wide working directory and leaves it changed after the
		// constructor returns, so relative file names opened later resolve against
		// App.xFileDirectory.
		System.IO.Directory.SetCurrentDirectory(App.xFileDirectory);
		myXFileCharacter =new XFileCharacter(device, null, null,-1, prims);

		vertexBuffer=new VertexBuffer(typeof (CustomVertex.TransformedColored), 4, device , 0, CustomVertex.TransformedColored.Format, Pool.Default);
	}
	/// <summary>
	/// Fills a screen-space rectangle with one ARGB color using the shared four-vertex buffer and a
	/// two-triangle strip. The vertices go top-left, top-right, bottom-left, bottom-right, which is
	/// the order a strip needs to cover the box. Depth testing is off only while drawing, so the
	/// bar lies over the model, and it is switched back on afterwards.
	/// </summary>
	private void drawRectangle(int _x, int _y, int _w, int _h
		, int _a, int _r, int _g, int _b
	){
		CustomVertex.TransformedColored[] verts=(CustomVertex.TransformedColored[])vertexBuffer.Lock(0, 0);
		verts[0].Position=new Vector4(_x     ,_y     ,0,1);
		verts[1].Position=new Vector4(_x+_w  ,_y     ,0,1);
		verts[2].Position=new Vector4(_x     ,_y+_h  ,0,1);
		verts[3].Position=new Vector4(_x+_w  ,_y+_h  ,0,1);
		for(int i=0;i<4;i++){
			verts[i].Color=Color.FromArgb(_a, _r, _g, _b).ToArgb();
		}
		vertexBuffer.Unlock();

		device.SetRenderState(RenderStates.ZEnable, false);

		device.SetStreamSource(0, vertexBuffer, 0);
		device.VertexFormat=CustomVertex.TransformedColored.Format;
		device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);


		device.SetRenderState(RenderStates.ZEnable, true);
	}
	private void drawText(string _str, int _x, int _y){
		drawText(_str, _x, _y, Color.White);
	}
	private void drawText(string _str, int _x, int _y, Color _color){
		// A black copy one pixel down and right acts as a drop shadow, which keeps the text
		// readable on any background.
		font.DrawText(sprite, _str, _x+1, _y+1, Color.Black);
		font.DrawText(sprite, _str, _x  , _y  , _color);
	}
	public void update()
	{
		// If the selected character is gone, fall back to the player; if that is also null, skip
		// the frame.
		if(Character.data[id]==null){
			id=Game.player;
		}
		if(Character.data[id]==null){
			return;
		}
		fps=60;
		myXFileCharacter.id=id;
		Character ch=Character.data[id];

		float speed=1;

		XFileCharacter tempMe=myXFileCharacter;
		XFileCharacter.animType oldAnim=anim;
		// If no fighter has this id, anim keeps its previous value and speed stays 1.
		if(FormBase.control3DBattle!=null && FormBase.control3DBattle.Created && Control3DBattle.fighters!=null){
			for(int i=0;i<Control3DBattle.fighters.Length;i++){
				if(Control3DBattle.fighters[i].id==id){
					Control3DBattle.Fighter fighter=Control3DBattle.fighters[i];
					anim=fighter.anim;
					speed=fighter.speed;
					break;
				}
			}
		}else if(!ch.checkLive()){
			anim=XFileCharacter.animType.die;
		}else if(ch.getSpeed()<25){
			anim=XFileCharacter.animType.down;
		}else{
			anim=XFileCharacter.animType.walk;
			// Speed maps to playback rate, e.g. speed 80 gives 0.8.
			speed=ch.getSpeed()/100;
		}
		// setMotion is only called when the animation changes, so a running loop is not restarted
		// every frame.
		if(anim!=oldAnim){
			tempMe.setMotion(XFileCharacter.anims[(int)anim].startTime
				,XFileCharacter.anims[(int)anim].endTime
				,XFileCharacter.anims[(int)anim].loop
				,0.25f
			);
		}
		tempMe.speed=speed;
		tempMe.update();
		// A wand takes precedence over the balrog material; any other weapon updates no effect.
		if(ch.weapon!=null){
			if(ch.weapon.model==Weapon.enumModel.wand){
				tempMe.magic.update(fps);
			}else if(ch.weapon.material==Goods.enumMaterial.balrog){
				tempMe.fire.update(fps);
			}
		}

		// 600 calls make one full turn of the model.
		rotY+=(float)Math.PI*2/600;
	}
	/// <summary>
	/// Writes one equipment line; a null slot draws nothing and leaves its line blank.
	/// </summary>
	private void drawArm(Goods _goods
		,int _x, int _y){
		if(_goods==null){
			return;
		}
		Color color=Color.White;
		// Quality below 10 is shown in red and below 20 in yellow.
		if(_goods.getQuality()<10){
			color=Color.Red;
		}else if(_goods.getQuality()<20){
			color=Color.Yellow;
		}
		string str=_goods.getName();
		// The rank suffix is added only for positive quality, so quality 0 shows just the name.
		if(0<_goods.getQuality()){
			str+=" ("+Util.percentToRank(_goods.getQuality())+")";
		}
		drawText(str,_x,_y,color);
	}
	
	public void render()
	{
		// Unlike update, render does not fall back to the player; it draws nothing for a bad id.
		if(id<0 || Character.data==null || Character.data[id]==null){
			return;
		}
		myXFileCharacter.id=id;
		Character ch=Character.data[id];
		Text=ch.name;
		// Texture color is multiplied by the lit vertex color.
		device.TextureState[0].ColorArgument1=TextureArgument.TextureColor;
		device.TextureState[0].ColorArgument2=TextureArgument.Diffuse;
		device.TextureState[0].ColorOperation=TextureOperation.Modulate;
		
		device.Lights[0].Type = LightType.Directional;
		device.Lights[0].Direction = new Vector3(0f, 0f, 1f);
		device.Lights[0].Enabled = true;
		device.Lights[0].Ambient = Color.Gray;
		device.Lights[0].Diffuse = Color.White;
		device.RenderState.AlphaBlendEnable = true;
		device.RenderState.SourceBlend      = Blend.SourceAlpha;
		device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

		Material mtrl=new Material();
		mtrl.Diffuse=Color.White;
		mtrl.Ambient=Color.White;

		device.Transform.World=Matrix.RotationY(rotY);

		// マップ座標系でどれだけ離れているか
		float distance=5;
		// ビューポートを変換する行列（見てる角度、見てる場所、上を向かせたい方向）
		Vector3 eyepos;
		Vector3 targetpos;
		// Height is divided by 100 and halved, e.g. 170 gives 0.85, so the camera looks level at
		// mid-body from 5 units back.
		eyepos=new Vector3(0,ch.getHeight()/100/2,-distance);
		targetpos=new Vector3(0,ch.getHeight()/100/2,0);
		// For a slow character, e.g. height 170, the eye rises to 170/100*2.5 = 4.25 and looks
		// down at mid-body.
		if(ch.getSpeed()<25){
			eyepos=new Vector3(0,ch.getHeight()/100*2.5f,-distance);
		}
		device.Transform.View=Matrix.LookAtLH(eyepos,targetpos,new Vector3(0,1,0));
		// クリップ空間への変換行列、射影行列
		device.Transform.Projection = Matrix.PerspectiveFovLH(
			(float)Math.PI/4
			, (float)Width/Height
			, 1.0f
			, 10.0f
		);
		// z値・ステンシルバッファ初期化
		device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Gray, 1.0f, 0);
		// エフェクトスタート
		device.BeginScene();

		// Emptied before the model draws, so entries from an earlier frame are not sorted or drawn
		// again.
		prims.clear();
		myXFileCharacter.render();

		device.RenderState.AlphaBlendEnable = true;
		device.RenderState.SourceBlend      = Blend.SourceAlpha;
		// DestinationAlpha is used only for the extra primitives; InvSourceAlpha is restored below
		// for the overlay.
		device.RenderState.DestinationBlend = Blend.DestinationAlpha;
		prims.sort();
		prims.render();
		device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

		int fontHeight=13;
		int fontOffsetY=12;
		int graphLeft=0;
		// The bar area sits 12*13+4 = 160 pixels above the bottom, e.g. at 320 for a height of
		// 480.
		int graphTop=Height-fontOffsetY*fontHeight-4;	// -4は適当

		// グラフ枠
		int graphX=graphLeft+24;
		int graphY=graphTop;
		int graphHeight=12;
		int graphWidth=64;
		// The backdrop is 64 wide and 12*13 = 156 high, covering all 13 label rows.
		drawRectangle(graphX, graphY, graphWidth,fontOffsetY*fontHeight, 128, 0, 0, 0);
		// Each stat row draws a black bar for the full value, then a colored bar for the current
		// value. Width is 64*value/100, so 50 gives 32 pixels.
		drawRectangle(graphX, graphY, (int)(graphWidth*ch.getFullPower()/100), graphHeight, 128, 0, 0, 0);
		drawRectangle(graphX, graphY, (int)(graphWidth*ch.getPower()/100), graphHeight, 128, 255, 128, 0);
		graphY+=fontOffsetY;
		drawRectangle(graphX, graphY, (int)(graphWidth*ch.getFullSpeed()/100), graphHeight, 128, 0, 0, 0);
		drawRectangle(graphX, graphY, (int)(graphWidth*ch.getSpeed()/100), graphHeight, 128, 128, 128, 255);
		// Step two rows to skip the blank label line.
		graphY+=fontOffsetY*2;

		{
			Color modelBeatColor=Color.FromArgb(255,0,255);
			// A wand turns the beat bar yellow instead of magenta.
			if(ch.weapon!=null && ch.weapon.model==Weapon.enumModel.wand){
				modelBeatColor=Color.FromArgb(255,255,0);
			}
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.getBeat()/100), graphHeight, 128
				, modelBeatColor.R
				, modelBeatColor.G
				, modelBeatColor.B
			);
		}
		graphY+=fontOffsetY;
		// 刃物
		drawRectangle(graphX, graphY, (int)(graphWidth*ch.getEdge()/100), graphHeight, 128, 255, 0, 0);
		graphY+=fontOffsetY*2;
		{
			// 打撃耐性
			float antibeat=0;
			// Sums each of the first six slots' beat resistance weighted by Equip.parts[i].rate;
			// empty slots add nothing.
			for(int i=0;i<6;i++){
				if(ch.equips[i]!=null){
					antibeat+=(ch.equips[i].getAntiBeat()*Equip.parts[i].rate);
				}
			}
			drawRectangle(graphX, graphY, (int)(graphWidth*antibeat/100), graphHeight, 128, 0, 255, 255);
			graphY+=fontOffsetY;

			// 刃物耐性
			float antiedge=0;
			// Each of the six slots with edge resistance adds 100/6, so three such slots give 50
			// and a 32-pixel bar.
			for(int i=0;i<6;i++){
				if(ch.equips[i]!=null && ch.equips[i].getAntiEdge()){
					antiedge+=(100F/6);
				}
			}
			drawRectangle(graphX, graphY, (int)(graphWidth*antiedge/100), graphHeight, 128, 0, 0, 255);
			graphY+=fontOffsetY;
		}
		{
			// 受け流
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.getParry()/100), graphHeight, 128, 255, 255, 255);
			graphY+=fontOffsetY*2;
		}
		{
			// フル 体力 精神 怪我
			double lifeRate=Environment.TickCount/1000.0*Math.PI*2;
			int lifeComponent=(int)(191+ Math.Sin(lifeRate) * 64) ;
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.getFullPower()/100), fontOffsetY, 128, 0, 0, 0);
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.life/100), fontOffsetY, lifeComponent, 0, 255  , 0);
			graphY+=fontOffsetY;
			// Mental's backdrop is full width, while life's and wound's are scaled by full power.
			drawRectangle(graphX, graphY, (int)(graphWidth                   ), fontOffsetY, 128, 0, 0, 0);
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.mental/100), fontOffsetY, lifeComponent, 0, 255  , 255);
			graphY+=fontOffsetY;
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.getFullPower()/100), fontOffsetY, 128, 0, 0, 0);
			drawRectangle(graphX, graphY, (int)(graphWidth*ch.wound/100), fontOffsetY, lifeComponent, 255, 0  , 0);
		}
	
		sprite.Begin(SpriteFlags.AlphaBlend);
		string str="";
		str=""
			+"腕力\n"
			+"敏捷\n"
			+"\n"
			+"打撃\n"
			+"殺傷\n"
			+"\n"
			+"耐打\n"
			+"耐刃\n"
			+"受流\n"
			+"\n"
			+"体力\n"
			+"精神\n"
			+"怪我";
		// The blank label lines line up with the rows the bars skip.
		drawText(str, graphLeft, graphTop);
		sprite.End();

		sprite.Begin(SpriteFlags.AlphaBlend);
		str=""
			+"名前: "+ch.name
			+"\n職業: "+Character.getTypeName(ch.getType())
			+"\n名声: "+Util.percentToRank(ch.fame)
			+"\n資金: "+ Util.lToString(ch.money)+"G"
			+"\n月給: "+ Util.lToString(ch.getSalary())+"G"
			+"\n"
			+"\n種族: "+Character.getTribeName(ch.tribe)
			+"\n性別: "+Character.getSexName(ch.sex)
			+"\n誕生: "+ch.month+"月"+ch.day+"日"
			+"\n年齢: "+ch.age+"歳"
			+"\n身長: "+(int)ch.getHeight()+"cm"
			+"\n体重: "+(int)ch.getWeight()+"kg"
			+"\n筋肉: "+Util.percentToRank(ch.muscle)
			+"\n脂肪: "+Util.percentToRank(ch.fat);
			
		{

			// 装備
			str+=""
				+"\n"
				+"\n武:"
				+"\n盾:"
				+"\n頭:"
				+"\n体:"
				+"\n腕:"
				+"\n手:"
				+"\n脚:"
				+"\n足:"
			
				// 重量
				+"\n"
				+"\n重量:";
		}
		// Equipment labels start on line index 15 of this text, after the fourteen profile lines
		// and a blank line.
		drawText(str,0,0);
		int fontLineHeight = Font.Height;
		// Fifteen lines down puts the weapon name on the 武 label line.
		int rightTop=fontLineHeight*15;
		int rightLeft=16;
		{
			drawArm(ch.weapon,rightLeft,rightTop);
			rightTop+=fontLineHeight;
			drawArm(ch.shield,rightLeft,rightTop);
			rightTop+=fontLineHeight;
			for(int i=0;i<ch.equips.Length;i++){
				drawArm(ch.equips[i],rightLeft,rightTop);
				rightTop+=fontLineHeight;
			}
			{
				// Skips the blank line to reach the 重量 line; with six equipment slots this is line
				// index 24.
				rightTop+=fontLineHeight;
				// 重量
				Color weightColor=Color.White;
				float weight=ch.getGoodsWeight();
				float power = ch.getFullPower();
				// Carried weight above full power turns the color red.
				if(power<weight){
					weightColor=Color.Red;
				}
				str=(int)weight+" / "+(int)power+"kg";
				drawText(str,rightLeft+16,rightTop,weightColor);
			}
		}
		{
			// 能力 ability
			str="";
			for(int i=0;i<6;i++){
				str+=Skill.names[i]+": "+Util.percentToRank(ch.skills[i].ability)+"\n";
			}
			// Six skill ranks are drawn in a column 48 pixels from the right edge.
			int rightLeftBase=ClientSize.Width-48;
			drawText(str, rightLeftBase, 0);
		}

		sprite.End();

		// エフェクト終了
		device.EndScene();
		// バックバッファの内容を表示
		device.Present();
	}
}
