// Test helper: starts the game as Game.Main does and plays it through its own menus and panels.
using System;
using System.Reflection;
using System.Windows.Forms;

public static class Play {
	/// <summary>The dialogs answered Yes or OK, but the register dialog and file dialogs cancelled.</summary>
	public static DialogResult yes(Form _form) {
		if (_form is FormRegister || _form.GetType().Name == "DialogForm") {
			return DialogResult.Cancel;
		}
		FieldInfo buttons = _form.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance);
		MessageBoxButtons kind = buttons != null ? (MessageBoxButtons)buttons.GetValue(_form) : MessageBoxButtons.OK;
		return kind == MessageBoxButtons.YesNo || kind == MessageBoxButtons.YesNoCancel ? DialogResult.Yes : DialogResult.OK;
	}

	/// <summary>Game.Main up to its loop: the key check, the names, the map and the main window.</summary>
	public static void start() {
		App.xFileDirectory = Data.directory + "x/";
		App.nameDirectory = Data.directory + "name/";
		App.icoDirectory = Data.directory + "ico/";
		Map.directory = Data.directory + "map/";
		App.registered = false;
		if (Game.form != null) {
			Game.close();
			Game.form.Dispose();
		}
		Modal.reset(yes);
		File.checkPrductKey();
		new NameData();
		Map.open(Map.directory + "default.ffm");
		Map.encircleSea();
		Game.form = new FormBase();
		Game.form.Show();
		FormBase.update();
		Modal.pump();
	}

	public static MenuItem menu(FormBase.enumMenu _menu, int _item) {
		return Modal.popup(Game.form.Menu.MenuItems[(int)_menu])[_item];
	}

	/// <summary>File > 新規作成, then the entry panel's OK with the character it offers, made a human fighter.</summary>
	public static Character newGame() {
		start();
		menu(FormBase.enumMenu.file, (int)FormBase.menuFileType.newGame).PerformClick();
		Character player = Character.data[Game.player];
		player.tribe = Character.enumTribe.human;
		player.money = 0;
		player.fame = 0;
		player.age = 40;
		player.muscle = 40;
		player.heightRate = 100;
		for (int i = 0; i < player.skills.len; i++) {
			player.skills[i].ability = player.skills[i].potential = 20;
		}
		// The drawn gear's price counts toward the budget, and a rare rich draw passes it.
		player.weapon = null;
		player.shield = null;
		Array.Clear(player.equips, 0, player.equips.Length);
		player.life = player.getFullPower();
		PanelEntry.update();
		Button ok = Modal.button(FormBase.panelEntry, "OK");
		if (!ok.Enabled) { throw new Exception(Modal.find<StatusBar>(FormBase.panelEntry, b => true).Panels[1].Text + " " + player.getPoint()); }
		ok.PerformClick();
		Modal.pump();
		return player;
	}

	/// <summary>One turn of Game.Main's loop.</summary>
	public static void frame() {
		if (FormBase.control3DMap != null) { FormBase.control3DMap.update(); }
		else if (FormBase.control3DDungeon != null) { FormBase.control3DDungeon.update(); }
		else if (FormBase.control3DBattle != null) { FormBase.control3DBattle.update(); }
		if (FormBase.control3DCharacter != null) { FormBase.control3DCharacter.update(); }
		if (FormBase.control3DMap != null) { FormBase.control3DMap.render(); }
		else if (FormBase.control3DDungeon != null) { FormBase.control3DDungeon.render(); }
		else if (FormBase.control3DBattle != null) { FormBase.control3DBattle.render(); }
		if (FormBase.control3DCharacter != null) { FormBase.control3DCharacter.render(); }
		Application.DoEvents();
	}

	public static object call(object _target, string _method, params object[] _args) {
		Type type = _target as Type ?? _target.GetType();
		return type.GetMethod(_method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Invoke(_target is Type ? null : _target, _args);
	}

	public static T field<T>(object _target, string _name) {
		Type type = _target as Type ?? _target.GetType();
		return (T)type.GetField(_name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(_target is Type ? null : _target);
	}

	/// <summary>Clicks a tool bar's button, as the user does.</summary>
	public static void click(ToolBar _toolBar, int _button) {
		call(_toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(_toolBar.Buttons[_button]));
	}

	/// <summary>Opens the city's tab page of type T, as a click on its tab does.</summary>
	public static T page<T>() where T : TabPage {
		foreach (TabPage tab in FormBase.panelCity.tabControl.TabPages) {
			if (tab is T) {
				FormBase.panelCity.tabControl.SelectedTab = tab;
				Modal.pump();
				return (T)tab;
			}
		}
		return null;
	}

	public static ListView select(ListView _list, int _row) {
		_list.Items[_row].Selected = true;
		return _list;
	}

	/// <summary>Right-clicks a row and returns the commands its menu offers.</summary>
	public static Menu.MenuItemCollection commands(ListView _list, int _row) {
		select(_list, _row);
		call(_list.ContextMenu, "OnPopup", EventArgs.Empty);
		return _list.ContextMenu.MenuItems;
	}

	/// <summary>Right-clicks a character's row.</summary>
	public static Menu.MenuItemCollection commands(ListViewCharacter _list, Character _character) {
		return commands(_list, Array.IndexOf(_list.list, _character.id, 0, _list.listCount));
	}

	/// <summary>The first square of _type inside the map's border.</summary>
	public static System.Drawing.Point square(Map.enumSquare _type) {
		for (int y = 1; y < Map.size.Height - 1; y++) {
			for (int x = 1; x < Map.size.Width - 1; x++) {
				if (Map.map[x, y] == _type) {
					return new System.Drawing.Point(x, y);
				}
			}
		}
		throw new Exception("no " + _type);
	}

	/// <summary>Runs _action with every draw of App.rand at _sample, then gives the game its Random back.</summary>
	public static void withRand(double _sample, Action _action) {
		Random rand = App.rand;
		App.rand = new Fixed(_sample);
		try {
			_action();
		} finally {
			App.rand = rand;
		}
	}

	/// <summary>A Random whose every draw is _sample, so a day's chances come out as the test needs.</summary>
	public class Fixed : Random {
		private readonly double sample;
		public Fixed(double _sample) { sample = _sample; }
		protected override double Sample() { return sample; }
	}
}
