/*
 * Exercises the map editor window on the default map of the shared data folder. It drives the
 * editor's menus, dialogs, mouse handlers and renderer, and reads its private fields by
 * reflection. xUnit builds a new instance per test, so each test gets a fresh FormMapEdit and its
 * own temporary folder, which Dispose removes. The Map statics (directory, name, size, squares)
 * are shared, so several tests set them before use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

public class MapEditTests : IDisposable {
	private readonly FormMapEdit form;
	/// <summary>
	/// The "N" format gives 32 hex digits without dashes, a folder name unique to each test.
	/// </summary>
	private readonly string temp = Path.Combine(Path.GetTempPath(), "mapedit-" + Guid.NewGuid().ToString("N"));

	public MapEditTests() {
		Directory.CreateDirectory(temp);
		App.icoDirectory = Data.directory + "ico/";
		Map.directory = Data.directory + "map/";
		// Cancels any dialog the constructor raises; tests that need answers reset this.
		Modal.reset(f => DialogResult.Cancel);
		form = new FormMapEdit();
		form.Show();
		// Lets the window messages Show queued be handled before the tests read the form.
		Modal.pump();
		// modify is static, hence the null target; clearing it means only the test's own edits
		// count as changes.
		field("modify").SetValue(null, false);
	}

	public void Dispose() {
		form.Dispose();
		Directory.Delete(temp, true);
	}

	/// <summary>
	/// Static is included because modify is static while view, device and the rest are instance
	/// fields; an unknown name returns null and fails at the caller.
	/// </summary>
	private static FieldInfo field(string _name) {
		return typeof(FormMapEdit).GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
	}

	private T get<T>(string _name) {
		return (T)field(_name).GetValue(form);
	}

	private MenuItem menu(int _top, int _item) {
		return form.Menu.MenuItems[_top].MenuItems[_item];
	}

	private static void raise(Control _control, string _event, MouseEventArgs _e) {
		// Calls the protected On method by name, raising the event as real input would.
		typeof(Control).GetMethod("On" + _event, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_control, new object[] { _e });
	}

	/// <summary>Puts the mouse at a point of the view and renders until the camera has settled.</summary>
	private Control point(int _x, int _y) {
		Control view = get<Control>("view");
		Cursor.Position = view.PointToScreen(new Point(_x, _y));
		// A fixed count of renders, not a check; the view reads the real pointer, hence
		// Cursor.Position.
		for (int i = 0; i < 400; i++) {
			form.render();
		}
		return view;
	}

	[Fact]
	public void StartOpensTheDefaultMapWithMenuAndStatusBar() {
		Assert.EndsWith("default.ffm - Map Edit", form.Text);
		Assert.Equal(new Size(40, 22), Map.size);
		Assert.Equal(new[] { "ファイル(&F)", "地形選択", "ヘルプ(&H)" }, new[] { form.Menu.MenuItems[0].Text, form.Menu.MenuItems[1].Text, form.Menu.MenuItems[2].Text });
		// One terrain item per square type, len being the count of types.
		Assert.Equal((int)Map.enumSquare.len, form.Menu.MenuItems[1].MenuItems.Count);
		Assert.Equal(3, get<StatusBar>("statusBar").Panels.Count);
	}

	[Fact]
	public void StartWithoutAReadableMapMakesA16By16Sea() {
		// Drops the default-map form; an empty folder and empty name make the load fail.
		form.Dispose();
		Map.directory = temp + "/";
		Map.name = "";
		// The editor falls back to a 16 by 16 sea, and using disposes it.
		using (FormMapEdit empty = new FormMapEdit()) {
			Assert.True(Modal.last("の読み込みに失敗しました"));
			Assert.Equal(new Size(16, 16), Map.size);
			Assert.Equal(16 * 16, Map.getSquareNum(Map.enumSquare.sea));
			Assert.Equal("無題 - Map Edit", empty.Text);
		}
	}

	[Fact]
	public void NewMapTakesTheSizeAndRefusesABadOne() {
		Modal.reset(f => {
			if (!(f is FormMapSetup)) {
				return DialogResult.OK;
			}
			// The width and height boxes are told apart by their X positions, 32 and 112.
			TextBox width = Modal.find<TextBox>(f, t => t.Location.X == 32), height = Modal.find<TextBox>(f, t => t.Location.X == 112);
			// "x" is not a number and 0 is too small, so both are refused with a message; 12 by 7
			// is accepted. seen then holds the setup form and two refusals, three in all.
			foreach (string[] size in new[] { new[] { "x", "5" }, new[] { "0", "5" }, new[] { "12", "7" } }) {
				width.Text = size[0];
				height.Text = size[1];
				Modal.button(f, "OK").PerformClick();
			}
			return DialogResult.None;
		});
		menu(0, 0).PerformClick();
		Assert.Equal(3, Modal.seen.Count);
		Assert.Contains("サイズの値が不正です！", Modal.seen[2]);
		Assert.Equal(new Size(12, 7), Map.size);
		Assert.Equal(12 * 7, Map.getSquareNum(Map.enumSquare.sea));
		Assert.Equal("無題 - Map Edit", form.Text);
	}

	[Fact]
	public void SaveAsWritesTheMapAndOpenReadsItBack() {
		string path = temp + "/copy.ffm";
		// A marker square, looked for after reopening.
		Map.map[1, 1] = Map.enumSquare.dungeon;
		// The dialog opens, and is cancelled, even where the map folder is missing.
		Map.directory = temp + "/missing/";
		// Item 3 is Save As, cancelled here by the constructor's answer, so nothing is written.
		menu(0, 3).PerformClick();
		Assert.False(System.IO.File.Exists(path));
		// The file dialog gets the path typed and confirmed; any other dialog gets OK.
		Modal.reset(f => f.GetType().Name == "DialogForm" ? Modal.file(f, path) : DialogResult.OK);
		menu(0, 3).PerformClick();
		Assert.True(System.IO.File.Exists(path));
		Assert.EndsWith("copy.ffm - Map Edit", form.Text);

		// Changed back so that opening the file is what restores dungeon.
		Map.map[1, 1] = Map.enumSquare.sea;
		menu(0, 1).PerformClick();
		Assert.Equal(Map.enumSquare.dungeon, Map.map[1, 1]);
		Assert.Equal(new Size(40, 22), Map.size);

		// A file cut short is refused and the map open stays as it was.
		byte[] bytes = System.IO.File.ReadAllBytes(path);
		// Keeps the first four bytes and cuts the rest down to five, so reading fails partway.
		System.IO.File.WriteAllBytes(path, new[] { bytes[0], bytes[1], bytes[2], bytes[3], (byte)8, (byte)0, (byte)0, (byte)0, (byte)'S' });
		menu(0, 1).PerformClick();
		Assert.True(Modal.last("の読み込みに失敗しました"));
		// After the failed read the map and its size are unchanged.
		Assert.Equal(Map.enumSquare.dungeon, Map.map[1, 1]);
		Assert.Equal(new Size(40, 22), Map.size);
	}

	[Fact]
	public void SaveRefusesAMapWithFewerThanFourCities() {
		string path = temp + "/few.ffm";
		Map.fullName = path;
		for (int y = 0; y < Map.size.Height; y++) {
			for (int x = 0; x < Map.size.Width; x++) {
				// Turns cities into plain while at least three remain; starting from 5 the count
				// goes 5, 4, 3, 2 and stops there, since 2 is below 3.
				if (Map.map[x, y] == Map.enumSquare.city && 3 <= Map.getSquareNum(Map.enumSquare.city)) {
					Map.map[x, y] = Map.enumSquare.plain;
				}
			}
		}
		// Item 2 saves to fullName, which is the temporary path.
		menu(0, 2).PerformClick();
		Assert.True(Modal.last("最低 4 都市"));
		Assert.False(System.IO.File.Exists(path));
	}

	[Fact]
	public void ChosenTerrainIsPaintedUnderTheMouse() {
		// Fills the terrain menu, which is built on popup.
		Modal.popup(form.Menu.MenuItems[1]);
		menu(1, (int)Map.enumSquare.road).PerformClick();
		Assert.True(menu(1, (int)Map.enumSquare.road).Checked);
		Assert.False(menu(1, (int)Map.enumSquare.sea).Checked);

		// Once the camera has settled, the pointer is put on the middle of square 20, 11, found
		// through the form's own viewport and transforms, so that no window size moves it to a border.
		point(0, 0);
		Device device = get<Device>("device");
		// Square x, y spans X x..x+1 and Z -y-1..-y, so square 20, 11 has its middle at 20.5,
		// -11.5; projecting it through the form's own viewport and transforms gives the pixel to
		// point at.
		Vector3 middle = Vector3.Project(new Vector3(20.5f, 0, -11.5f), get<Viewport>("viewport"), device.Transform.Projection, device.Transform.View, Matrix.Identity);
		Control view = point((int)middle.X, (int)middle.Y);
		// Status panel 2 shows the square under the cursor as "x, y name".
		Assert.Equal("20, 11 " + Map.squares[Map.map[20, 11]].name, get<StatusBar>("statusBar").Panels[2].Text);
		// Down, one render, then up paints the chosen terrain and marks the map modified.
		raise(view, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
		form.render();
		raise(view, "MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
		Assert.Equal(Map.enumSquare.road, Map.map[20, 11]);
		Assert.True((bool)field("modify").GetValue(null));

		// The right-click menu lists the terrains with the choice checked.
		ContextMenu context = view.ContextMenu;
		// Raises the context menu's popup so its terrain items are filled and checked.
		typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, new object[] { EventArgs.Empty });
		context.MenuItems[(int)Map.enumSquare.city].PerformClick();
		Assert.True(menu(1, (int)Map.enumSquare.city).Checked);
	}

	[Fact]
	public void RightClickMovesTheCameraAndTheWheelZooms() {
		// A point 100 by 60 pixels off the view's centre.
		Control view = point(get<Control>("view").Width / 2 + 100, get<Control>("view").Height / 2 + 60);
		Vector3 target = get<Vector3>("cursorTarget");
		raise(view, "MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
		Vector3 camera = get<Vector3>("cameraTarget");
		// The map covers X from 0 to the width and Z from minus the height to 0.
		bool inside = 0 <= target.X && target.X < Map.size.Width && -Map.size.Height < target.Z && target.Z <= 0;
		Assert.True(inside);
		Assert.Equal(target.X, camera.X);
		Assert.Equal(target.Z, camera.Z);

		// One notch back (-120) sets cameraFar to 0.6; ten notches forward bring it down to 0 and
		// no lower.
		raise(form, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
		Assert.Equal(0.6f, get<float>("cameraFar"), 3);
		for (int i = 0; i < 10; i++) {
			raise(form, "MouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
		}
		Assert.Equal(0f, get<float>("cameraFar"));
	}

	[Fact]
	public void VersionInformationAndExitAskToSaveAChangedMap() {
		menu(2, 0).PerformClick();
		Assert.True(Modal.last("Map Edit のバージョン情報:Map Edit"));

		field("modify").SetValue(null, true);
		// The save prompt gets Cancel from the constructor's answer, so the window stays open.
		menu(0, 4).PerformClick();
		Assert.True(Modal.last("への変更を保存しますか？"));
		Assert.True(form.Visible);

		Modal.reset(f => DialogResult.No);
		// No closes the window without saving.
		menu(0, 4).PerformClick();
		Assert.False(form.Visible);
	}
}
