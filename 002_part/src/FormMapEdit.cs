/*
 * Runs a Direct3D terrain editor window; Main shows it and repeatedly calls render then DoEvents
 * until the window is destroyed, so drawing happens once per loop pass rather than in paint
 * events. The constructor loads the default map or falls back to a blank 16×16 map, then builds
 * the menus and status bar, creates the device and calls device_DeviceReset. device_DeviceReset
 * builds vertex buffers sized from Map.size. Each render projects the mouse onto the ground plane
 * to find the cell under it, paints the selected terrain there while the left button is held, and
 * draws the map, grid and cursor. Map data lives in Map's static fields, so any handler that
 * changes Map.size or Map.map must call device_DeviceReset before the next frame.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class FormMapEdit:Form {
	private const string			title = "Map Edit";
	private const int				version = 20101111;

	/// <summary>
	/// Order must match the top-level menu array built in the constructor; len sizes that array and
	/// square locates the terrain menu.
	/// </summary>
	private enum menuType:int {
		file,
		square,
		help,
		len
	}
	/// <summary>
	/// Indices of the status bar panels; len is how many panels the constructor creates.
	/// </summary>
	private enum enumPanel:int {message, palette, cursor, len}

	/// <summary>
	/// Counted once per rendered frame and drives the cursor's pulsing colour.
	/// </summary>
	private static float frame;																							// フレーム数。

	private Control view;																										// 表示するコントロール。
	private StatusBar statusBar;																						// ステータスバー。
	private Device device;																									// Direct3D の Device オブジェクト。
	private Sprite sprite;																									// スプライトテキスト。
	private Microsoft.DirectX.Direct3D.Font font;														// フォント。

	private VertexBuffer vertexBufferMap;																		// マップのバッファ。

	private VertexBuffer vertexBufferGrid;																	// グリッドのバッファ。
	private VertexBuffer vertexBufferCursor;																// カーソルのバッファ。
	private Vector3 cameraPos;																							// カメラ座標。
	/// <summary>
	/// Smoothed values actually fed to the view matrix; they ease toward cameraPos and cameraTarget
	/// each frame.
	/// </summary>
	private Vector3 cameraPosOut;																						// 最終的なカメラ座標。
	private Vector3 cameraTarget;																						// カメラのターゲット座標。
	private Vector3 cameraTargetOut;																				// 最終的なターゲット座標。
	/// <summary>
	/// Kept between 0 and 1 by the wheel handler; render turns it into a height of 10 to 20 and a
	/// back offset of 5 to 10 from the target.
	/// </summary>
	private float cameraFar = 0.5f;																					// カメラの遠近値。
	private Viewport viewport = new Viewport();															// ビューポート。
	private Vector3 cursorPosition;																					// カーソルの座標。
	private Vector3 cursorTarget;																						// カーソルが指しているマップ座標。
	private static bool mouseDown;																					// マウスが押されているならtrue。
	private static bool pause;																							// 非表示になるとtrueになりレンダリングを停止する。
	private static bool modify;																							// マップが編集されたらtrueになる。
	/// <summary>
	/// Starts as sea, the zero enum value, and doubles as the index of its item in the terrain
	/// menus.
	/// </summary>
	private static Map.enumSquare selected;																	// 選択されている地形。

	/// <summary>
	/// ウィンドウキャプションを更新する。
	/// </summary>
	private void update() {
		// タイトル。
		if(Map.name != "") {
			// An empty Map.name means the map was never opened or saved under a file name.
			Text = Map.name;
		} else {
			Text = "無題";
		}

		Text += " - " + title;
	}

	// フォームのコンストラクタ。
	public FormMapEdit() {
		// マップの読み込み、初期化。
		if(!Map.open(Map.directory + Map.defaultName)) {
			// Map.open also returns false when the file loaded but has fewer than four cities, so
			// that map is replaced here too; the new array is all sea because sea is the zero enum
			// value.
			Map.size = new Size(16, 16);
			Map.map = new Map.enumSquare[Map.size.Width, Map.size.Height];
		}

		// カメラの注視点。
		cameraTarget = new Vector3(Map.size.Width / 2.0f, 0, -Map.size.Height / 2.0f);

		// Icon。
		Icon = new Icon(App.icoDirectory + title + ".ico");

		// 読み込み時、閉じる時にイベント発生。
		Load += new EventHandler(FormMapEdit_Load);
		Closing += new System.ComponentModel.CancelEventHandler(FormMapEdit_Closing);

		// ホイール毎にイベント発生。
		MouseWheel += new MouseEventHandler(FormMapEdit_MouseWheel);

		// メニュー。
		Menu = new MainMenu(new MenuItem[(int)menuType.len] {
			new MenuItem("ファイル(&F)", new MenuItem[5] {
				new MenuItem("新規(&N)", new EventHandler(fileNew), Shortcut.CtrlN),
				new MenuItem("開く(&O)...", new EventHandler(fileOpen), Shortcut.CtrlO),
				new MenuItem("保存(&S)...", new EventHandler(fileSave), Shortcut.CtrlS),
				new MenuItem("名前を付けて保存(&A)...", new EventHandler(fileSaveAs)),
				new MenuItem("終了(&X)", new EventHandler(fileExit))
			}),
			new MenuItem("地形選択"),
			new MenuItem("ヘルプ(&H)", new MenuItem[1] {
				new MenuItem("バージョン情報(&A)", new EventHandler(helpVersion))
			})
		});
		// The terrain menu is created empty above and filled here so item order follows the enum.
		updateSquareMenu(Menu.MenuItems[(int)menuType.square].MenuItems);																// 地形設定のメニューを更新する。

		// 表示コントロール。
		Controls.Add(view = new Control());																															// コントロールを追加する。
		view.Dock = DockStyle.Fill;																																			// 表示コントロールは、表示ウィンドウ一杯で配置する。
		view.MouseDown += new MouseEventHandler(view_MouseDown);																				// マウスが押された時にイベントが発生する。
		view.MouseUp += new MouseEventHandler(view_MouseUp);																						// マウスが離された時にイベントが発生する。
		// Starts empty and is rebuilt each time it pops up.
		view.ContextMenu = new ContextMenu();																														// ポップアップメニューの宣言。
		view.ContextMenu.Popup += new EventHandler(ContextMenu_Popup);																	// ポップアップメニューが呼ばれるときに地形設定のメニューを更新する。

		// ステータスバー。
		statusBar = new StatusBar();
		statusBar.ShowPanels = true;
		for(int n = 0; n < (int)enumPanel.len; n++) {
			statusBar.Panels.Add(new StatusBarPanel());
			// Placeholder text; every panel is overwritten by the lines below or by render.
			statusBar.Panels[n].Text = n.ToString();																																	// 新規パネルは最初に"2"などで番号が表示される。
			statusBar.Panels[n].AutoSize = StatusBarPanelAutoSize.Spring;
		}
		Controls.Add(statusBar);
		statusBar.Panels[(int)enumPanel.message].Text = "左クリック:配置  右クリック:地形選択、移動  ホイール:遠近";
		statusBar.Panels[(int)enumPanel.palette].Text = Map.squares[selected].name + " が選択されています。";

		// Direct3D デバイス。
		device = App.createDevice(view);
		device.DeviceReset += new EventHandler(device_DeviceReset);

		// 共通初期化。
		device_DeviceReset(this, null);
		update();																																									// このフォームのタイトルを更新する。
	}

	/// <summary>
	/// Direct3D デバイスを初期化する。
	/// </summary>
	private void device_DeviceReset(object sender, EventArgs e) {
		// The buffers of the map shown before are released first.
		if(sprite != null) {
			// A non-null sprite marks that all five resources from an earlier call exist.
			sprite.Dispose();
			font.Dispose();
			vertexBufferMap.Dispose();
			vertexBufferGrid.Dispose();
			vertexBufferCursor.Dispose();
		}
		sprite = new Sprite(device);
		font = new Microsoft.DirectX.Direct3D.Font(device, this.Font);																			// コントロールのフォントを使用する。

		// マップのバッファ生成と初期化。
		vertexBufferMap = new VertexBuffer(typeof(CustomVertex.PositionColored), Map.size.Height * Map.size.Width * 4, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		CustomVertex.PositionColored[] vertexMap = (CustomVertex.PositionColored[])vertexBufferMap.Lock(0, LockFlags.None);
		int v;
		for(int y = 0; y < Map.size.Height; y++) {
			for(int x = 0; x < Map.size.Width; x++) {
				// Cell (x, y) owns vertices v to v+3 in top-left, top-right, bottom-left,
				// bottom-right order so a two-triangle strip covers it; for a 16-wide map, cell
				// (2, 1) gives v = (16 + 2) * 4 = 72. Map rows run along negative Z.
				v = (y * Map.size.Width + x) * 4;
				vertexMap[v].Position = new Vector3(x,0,-y);
				vertexMap[v + 1].Position = new Vector3(x + 1,0,-y);
				vertexMap[v + 2].Position = new Vector3(x,0,-y - 1);
				vertexMap[v + 3].Position = new Vector3(x + 1,0,-y - 1);
				for(int n = 0; n < 4; n++) {
					vertexMap[v + n].Color = Map.squares[Map.map[x,y]].color.ToArgb();																// 地形によって色情報を変える。
				}
			}
		}
		vertexBufferMap.Unlock();

		// グリッドのバッファ生成と初期化。
		vertexBufferGrid = new VertexBuffer(typeof(CustomVertex.PositionColored), (Map.size.Height + 1 + (Map.size.Width + 1)) * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		CustomVertex.PositionColored[] vertexGrid = (CustomVertex.PositionColored[])vertexBufferGrid.Lock(0, LockFlags.None);
		for(int y = 0; y <= Map.size.Height; y++) {
			v = y * 2;
			vertexGrid[v].Position = new Vector3(0,0,-y);
			vertexGrid[v + 1].Position = new Vector3(Map.size.Width,0,-y);
		}
		for(int x = 0; x <= Map.size.Width; x++) {
			// Vertical lines are stored after all horizontal ones; for a height of 16 the first
			// vertical line starts at index 34.
			v = (Map.size.Height + 1) * 2 + x * 2;
			vertexGrid[v].Position = new Vector3(x,0,0);
			vertexGrid[v + 1].Position = new Vector3(x,0,-Map.size.Height);
		}
		for(int i = 0; i < vertexGrid.Length; i++) {
			vertexGrid[i].Color = Color.Gray.ToArgb();
		}
		vertexBufferGrid.Unlock();

		// カーソルのバッファ生成と初期化。
		vertexBufferCursor = new VertexBuffer(typeof(CustomVertex.PositionColored), 5, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		CustomVertex.PositionColored[] vertexCursor = (CustomVertex.PositionColored[])vertexBufferCursor.Lock(0, LockFlags.None);
		// The fifth vertex repeats the first so a four-segment line strip closes the unit square;
		// render moves it onto the cell under the mouse.
		vertexCursor[0].Position = vertexCursor[4].Position = new Vector3(0, 0, 0);
		vertexCursor[1].Position = new Vector3(1, 0, 0);
		vertexCursor[2].Position = new Vector3(1, 0, -1);
		vertexCursor[3].Position = new Vector3(0, 0, -1);
		for(int i = 0; i < vertexCursor.Length; i++) {
			vertexCursor[i].Color = Color.Orange.ToArgb();
		}
		vertexBufferCursor.Unlock();
	}

	/// <summary>
	/// 描画処理。
	/// </summary>
	public void render() {
		// Skips all drawing while minimized or hidden, as set in OnResize.
		if(device == null || pause) {
			return;
		}
		frame++;

		// ワールド行列、ビュー行列、射影行列をセットする。
		device.Transform.World = Matrix.Identity;

		// ビュー行列。
		cameraPos = new Vector3(cameraTarget.X, cameraTarget.Y + 10 + cameraFar * 10, cameraTarget.Z - (5 + cameraFar * 5));
		// Each frame keeps 95% of the previous smoothed value and moves 5% toward the goal; the
		// smoothed values start at the origin, so the first frames glide in.
		cameraPosOut = Vector3.Lerp(cameraPos, cameraPosOut, 0.95f);																// 文字通り線形補完を行うとともに、
		cameraTargetOut = Vector3.Lerp(cameraTarget, cameraTargetOut, 0.95f);															// カメラの動きに滑らかさを加える。
		device.Transform.View = Matrix.LookAtLH(cameraPosOut, cameraTargetOut, new Vector3(0,1,0));

		// ビューポート。
		viewport.X = view.Location.X;
		viewport.Y = view.Location.Y;
		viewport.Width = view.Size.Width;
		viewport.Height = view.Size.Height;
		// These viewport depths are reused below as the projection's near and far distances.
		viewport.MinZ = 1;
		viewport.MaxZ = 100;

		// 射影行列。
		device.Transform.Projection = Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(90), (float)viewport.Width / viewport.Height, viewport.MinZ, viewport.MaxZ);

		// カーソルの座標。
		Point p = view.PointToClient(Cursor.Position);
		// Unprojecting at depth 0 gives the point under the mouse on the near plane; the line from
		// the camera through it is then met with the ground.
		cursorPosition = Vector3.Unproject(new Vector3(p.X, p.Y, 0), viewport, device.Transform.Projection, device.Transform.View, device.Transform.World);

		// マップ処理。
		cursorTarget = Plane.IntersectLine(Plane.FromPointNormal(new Vector3(0,0,0), new Vector3(0,1,0)), cameraPosOut, cursorPosition);
		// X is truncated and Z negated to get column and row; for a hit at (3.7, 0, -2.4),
		// (int)-2.4 is -2, so m = (3, 2).
		Point m = new Point((int)cursorTarget.X, -(int)cursorTarget.Z);
		// These bounds keep m inside Map.map, so the array accesses below cannot go out of range.
		if(0 <= cursorTarget.X && cursorTarget.X < Map.size.Width && -Map.size.Height < cursorTarget.Z && cursorTarget.Z <= 0) {			// カーソルがマップにあったらチェックする。
			// 配置。
			if(mouseDown && selected != Map.map[m.X,m.Y]) {
				Map.map[m.X,m.Y] = selected;																																			// 配置。
				modify = true;
				CustomVertex.PositionColored[] vertexMap = (CustomVertex.PositionColored[])vertexBufferMap.Lock(0, LockFlags.None);
				// Same index formula as device_DeviceReset, so only this cell's four vertices are
				// recoloured.
				int v = (m.Y * Map.size.Width + m.X) * 4;
				for(int n = 0; n < 4; n++) {
					vertexMap[v + n].Color = Map.squares[Map.map[m.X,m.Y]].color.ToArgb();																// 地形によって色情報を変える。
				}
				vertexBufferMap.Unlock();
			}

			// カーソルの色。
			float s = 0.5f + 0.5f * (float)Math.Sin(frame / 60 * Math.PI * 2);
			Color a = Map.squares[selected].color;
			Color b = Color.FromArgb((int)(a.R * s), (int)(a.G * s), (int)(a.B * s));
			CustomVertex.PositionColored[] vertexCursor = (CustomVertex.PositionColored[])vertexBufferCursor.Lock(0, LockFlags.None);
			for(int i = 0; i < vertexCursor.Length; i++) {
				vertexCursor[i].Color = b.ToArgb();
			}
			vertexBufferCursor.Unlock();
		}

		// 描画開始。
		device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(128, 128, 255), 1.0f, 0);
		device.BeginScene();
		// With lighting off, vertex colours are shown as stored; with the depth test off, draw
		// order decides overlap, so the grid is drawn over the map and the cursor last.
		device.RenderState.ZBufferEnable = device.RenderState.Lighting = false;

		// 描画処理。
		device.Transform.World = Matrix.Identity;
		device.SetStreamSource(0, vertexBufferMap, 0);
		device.VertexFormat = CustomVertex.PositionColored.Format;
		int first;
		for(int y = 0; y < Map.size.Height; y++) {
			for(int x = 0; x < Map.size.Width; x++) {
				first = (y * Map.size.Width + x) * 4;
				// Each cell has its own four vertices, so cells are drawn as separate two-triangle
				// strips.
				device.DrawPrimitives(PrimitiveType.TriangleStrip,first,2);
			}
		}
		device.SetStreamSource(0, vertexBufferGrid, 0);
		device.VertexFormat = CustomVertex.PositionColored.Format;
		// The primitive count is the number of lines, half the grid buffer's vertex count.
		device.DrawPrimitives(PrimitiveType.LineList,0,Map.size.Height + 1 + (Map.size.Width + 1));

		// カーソル。
		if(0 <= cursorTarget.X && cursorTarget.X < Map.size.Width && -Map.size.Height < cursorTarget.Z && cursorTarget.Z <= 0) {
			statusBar.Panels[(int)enumPanel.cursor].Text = m.X + ", " + m.Y + " " + Map.squares[Map.map[m.X,m.Y]].name;			// マップ上の座標と地形名を表示する。
			// Moves the unit-square outline to the cell's top-left corner.
			device.Transform.World = Matrix.Translation(new Vector3(m.X,0,-m.Y));
			device.SetStreamSource(0, vertexBufferCursor, 0);
			device.VertexFormat = CustomVertex.PositionColored.Format;
			device.DrawPrimitives(PrimitiveType.LineStrip,0,4);
		} else {
			statusBar.Panels[(int)enumPanel.cursor].Text = "";
		}

		// 描画終了。
		device.EndScene();
		device.Present();
	}


	[STAThread]
	static void Main() {
		// コンストラクタを呼び出し。
		using(FormMapEdit f = new FormMapEdit()) {

			f.Show();																																													// フォームのウインドウを表示する。
			// Created turns false once the window is destroyed after closing.
			while(f.Created) {																																								// ウィンドウが破棄されたら終了する。

				f.render();																																											// 描画処理。
				// Handles input and menu messages between frames; events therefore see
				// cursorTarget from the latest render.
				Application.DoEvents();																																					// OS のメッセージを取得する。
			}
		}
	}

	// フォームの読み込み時に実行されるメソッド。
	private void FormMapEdit_Load(object sender, EventArgs e) {
		Size = new Size(1024, 768);
	}
	/// <summary>
	/// Rebuilds the given terrain menu for both the main menu and the context menu; items are added
	/// in enum order so (int)selected indexes the matching item, and this list must change along
	/// with the enum.
	/// </summary>
	private void updateSquareMenu(Menu.MenuItemCollection _mi) {
		_mi.Clear();																																											// メニューをクリアして更新する（変更があっても対応できるように）。
		_mi.Add(Map.squares[Map.enumSquare.sea].name, new EventHandler(squareSea_Click));
		_mi.Add(Map.squares[Map.enumSquare.plain].name, new EventHandler(squarePlain_Click));
		_mi.Add(Map.squares[Map.enumSquare.mountain].name, new EventHandler(squareMountain_Click));
		_mi.Add(Map.squares[Map.enumSquare.mine].name, new EventHandler(squareMine_Click));
		_mi.Add(Map.squares[Map.enumSquare.road].name, new EventHandler(squareRoad_Click));
		_mi.Add(Map.squares[Map.enumSquare.city].name, new EventHandler(squareCity_Click));
		_mi.Add(Map.squares[Map.enumSquare.dungeon].name, new EventHandler(squareDungeon_Click));
		_mi[(int)selected].Checked = true;
	}

	/// <summary>
	/// マップを閉じる前に実行されるメソッド。
	/// 保存がキャンセルされたらtrueを返す。
	/// </summary>
	private bool cancelCheck() {
		// Returns true to abort closing, new or similar actions. Choosing Yes opens a save dialog;
		// a successful save breaks out and returns false, while a cancelled dialog or failed save
		// returns true. Choosing No returns false without saving.
		if(modify) {
			switch(MessageBox.Show(Map.name + " への変更を保存しますか？", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning)) {
			case DialogResult.Yes:
				SaveFileDialog dialog = new SaveFileDialog();																												// 保存ダイアログのインスタンス作成。
				if(dialog.ShowDialog() == DialogResult.OK) {																													// OK か Cancel を選択。
					if(Map.save(dialog.FileName)) {
						break;
					}
				}
				return true;
			case DialogResult.Cancel:
				return true;
			}
		}
		return false;
	}

	// フォームを閉じる直前に実行されるメソッド。
	private void FormMapEdit_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e) {
		// Setting Cancel keeps the window open.
		e.Cancel = cancelCheck();																																							// 保存するならfalse。
	}

	// フォームのリサイズ時に実行されるメソッド。
	protected override void OnResize(System.EventArgs e) {
		// Refreshed on every resize so render stops while minimized or hidden.
		pause = WindowState == FormWindowState.Minimized || !Visible;																							// 最小化または非表示の場合は Pause を真にする。
		view.Size = ClientSize;																																										// レンダリング領域のサイズ。
	}

	/// <summary>
	/// 表示コントロールの MouseDown イベントが発生したら実行されるメソッド。
	/// </summary>
	private void view_MouseDown(object sender, MouseEventArgs e) {
		switch(e.Button) {
		case MouseButtons.Left:
			mouseDown = true;
			break;
		case MouseButtons.Right:
			// Uses the cell hit in the last rendered frame; the camera then eases toward it over
			// later frames.
			if(0 <= cursorTarget.X && cursorTarget.X < Map.size.Width && 0 <= -cursorTarget.Z && -cursorTarget.Z < Map.size.Height) {
				cameraTarget = cursorTarget;																																					// カメラのターゲットをカーソルが指している場所へ移動。
			}
			break;
		}
	}

	/// <summary>
	/// 表示コントロールの MouseUp イベントが発生したら実行されるメソッド。
	/// </summary>
	private void view_MouseUp(object sender, MouseEventArgs e) {
		switch(e.Button) {
		case MouseButtons.Left:
			mouseDown = false;
			break;
		}
	}

	/// <summary>
	/// ホイールが操作された時に実行されるメソッド。
	/// </summary>
	private void FormMapEdit_MouseWheel(object sender,MouseEventArgs e) {
		// One wheel notch reports a Delta of 120 and changes cameraFar by 0.1; rolling forward
		// lowers it and brings the camera closer, and ten notches cover the whole range.
		cameraFar -= e.Delta / 120.0f * 0.1f;
		if(cameraFar < 0) {
			cameraFar = 0;
		}
		if(1 < cameraFar) {
			cameraFar = 1;
		}
	}

	/// <summary>
	/// 新規作成メソッド。
	/// </summary>
	private void fileNew(object sender, EventArgs e) {
		// Aborts if the user cancels the save prompt for unsaved changes.
		if(cancelCheck()) {																																												// "新規"処理前に保存するか選ばせる。
			return;
		}

		// サイズに応じて、頂点情報を更新する。
		if(new FormMapSetup().ShowDialog() == DialogResult.OK) {																									// OKの場合、マップを新規作成する。
			Map.name = "";
			update();																																														// タイトル更新。
			modify = false;
		}
		// Runs whether or not the dialog returned OK, so the buffers always match the current
		// Map.size and Map.map.
		device_DeviceReset(this, null);																																						// マップのサイズが変わったのでバッファを再度生成して初期化する。
		cameraTarget = new Vector3(Map.size.Width / 2.0f, 0, -Map.size.Height / 2.0f);												// カメラの座標を元に戻す。
	}

	/// <summary>
	/// 開くメソッド。
	/// </summary>
	private void fileOpen(object sender, EventArgs e) {
		if(Map.open()) {
			modify = false;
			update();
			statusBar.Panels[(int)enumPanel.message].Text = Map.name + " を開きました。";
		}
		// Also runs when opening failed. Map.open keeps the old map if reading throws. If the city
		// check fails, the newly read map is already in place.
		device_DeviceReset(sender, e);																																						// バッファ初期化。
	}

	/// <summary>
	/// 保存メソッド。
	/// </summary>
	private void fileSave(object sender, EventArgs e) {
		// Does nothing until the map has a file name; Map.save also refuses maps with too few
		// cities or any none square.
		if(Map.fullName != "" && Map.save(Map.fullName)) {
			modify = false;
			statusBar.Panels[(int)enumPanel.message].Text = Map.name + " を保存しました。";
		}
	}

	/// <summary>
	/// 名前をつけて保存メソッド。
	/// </summary>
	private void fileSaveAs(object sender, EventArgs e) {
		if(Map.save()) {
			modify = false;
			update();
			statusBar.Panels[(int)enumPanel.message].Text = Map.name + " を保存しました。";
		}
	}

	/// <summary>
	/// 終了メソッド。
	/// </summary>
	private void fileExit(object sender, EventArgs e) {
		// Closing the form raises Closing, so unsaved changes still get the save prompt.
		Close();
	}
	private void select(Map.enumSquare _selected) {
		selected = _selected;
		statusBar.Panels[(int)enumPanel.palette].Text = Map.squares[selected].name + " が選択されました。";
		// メニューのチェック。
		Menu.MenuItemCollection mi = Menu.MenuItems[(int)menuType.square].MenuItems;
		// Only the main menu's checks are updated here; the context menu picks up the selection
		// when it is rebuilt on popup.
		for(int n = 0; n < mi.Count; n++) {
			mi[n].Checked = false;
		}
		mi[(int)_selected].Checked = true;
	}

	/// <summary>
	/// 海が選択されたときに実行されるメソッド。
	/// </summary>
	private void squareSea_Click(object sender, EventArgs e) {
		// Each terrain handler forwards its enum value to select.
		select(Map.enumSquare.sea);
	}

	/// <summary>
	/// 平地が選択されたときに実行されるメソッド。
	/// </summary>
	private void squarePlain_Click(object sender, EventArgs e) {
		select(Map.enumSquare.plain);
	}

	/// <summary>
	/// 山が選択されたときに実行されるメソッド。
	/// </summary>
	private void squareMountain_Click(object sender, EventArgs e) {
		select(Map.enumSquare.mountain);
	}

	/// <summary>
	/// 鉱山が選択されたときに実行されるメソッド。
	/// </summary>
	private void squareMine_Click(object sender, EventArgs e) {
		select(Map.enumSquare.mine);
	}

	/// <summary>
	/// 道が選択されたときに実行されるメソッド。
	/// </summary>
	private void squareRoad_Click(object sender, EventArgs e) {
		select(Map.enumSquare.road);
	}

	/// <summary>
	/// 都市が選択されたときに実行されるメソッド。
	/// </summary>
	private void squareCity_Click(object sender, EventArgs e) {
		select(Map.enumSquare.city);
	}

	/// <summary>
	/// ダンジョンが選択されたときに実行されるメソッド。
	/// </summary>
	private void squareDungeon_Click(object sender, EventArgs e) {
		select(Map.enumSquare.dungeon);
	}

	/// <summary>
	/// バージョン情報メソッド。
	/// </summary>
	private void helpVersion(object sender, EventArgs e) {
		MessageBox.Show("Map Edit\n\n"
		 + "Version: " + version + "\n\n"
		 + "Copyright (C) Sybelor privevan",
		 Text + " のバージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
	}

	private void ContextMenu_Popup(object sender,System.EventArgs e) {
		// The sender is the context menu itself; rebuilding it here makes its check mark follow
		// selected.
		updateSquareMenu((sender as ContextMenu).MenuItems);
	}
}
