// Test helper: answers every modal dialog the programs open (message boxes, file dialogs and
// their own forms), so that no test leaves one waiting.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Modal {
	/// <summary>Caption and text of each dialog seen, in order.</summary>
	public static readonly List<string> seen = new List<string>();
	/// <summary>Answers a dialog; a handler that works the dialog itself returns None.</summary>
	public static Func<Form, DialogResult> answer = f => DialogResult.Cancel;
	private static readonly Dictionary<Form, int> open = new Dictionary<Form, int>();
	private static readonly Timer timer = new Timer();

	static Modal() {
		timer.Interval = 10;
		timer.Tick += tick;
		timer.Start();
		AppDomain.CurrentDomain.DomainUnload += (sender, e) => {
			timer.Stop();
			foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms))) {
				form.Dispose();
			}
			Application.Exit();
		};
	}

	/// <summary>Forgets the dialogs seen and answers the next ones with _answer.</summary>
	public static void reset(Func<Form, DialogResult> _answer) {
		seen.Clear();
		answer = _answer;
	}

	public static string text(Form _form) {
		FieldInfo field = _form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
		return _form.Text + ":" + (field != null ? field.GetValue(_form) : "");
	}

	/// <summary>Whether the last dialog seen contains _part.</summary>
	public static bool last(string _part) {
		return 0 < seen.Count && seen[seen.Count - 1].Contains(_part);
	}

	private static void tick(object sender, EventArgs e) {
		foreach (Form form in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms))) {
			if (!form.Modal || !form.Visible) {
				continue;
			}
			if (open.ContainsKey(form)) {
				// A dialog a handler left open too long is cancelled, so no test can hang on it.
				if (200 < ++open[form]) {
					form.DialogResult = DialogResult.Cancel;
				}
				continue;
			}
			open[form] = 0;
			// Answered after the tick, so that a dialog the answer opens gets its own ticks.
			form.BeginInvoke((MethodInvoker)delegate {
				seen.Add(text(form));
				DialogResult result = answer(form);
				if (result != DialogResult.None && !form.IsDisposed) {
					form.DialogResult = result;
				}
			});
		}
		foreach (Form form in new List<Form>(open.Keys)) {
			if (form.IsDisposed || !form.Visible) {
				open.Remove(form);
			}
		}
	}

	public static T find<T>(Control _parent, Func<T, bool> _match) where T : Control {
		foreach (Control control in _parent.Controls) {
			T found = control as T;
			if (found != null && _match(found)) {
				return found;
			}
			found = find<T>(control, _match);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static Button button(Control _parent, string _text) {
		return find<Button>(_parent, b => b.Text == _text);
	}

	/// <summary>Types a file name into an open or save dialog and confirms it.</summary>
	public static DialogResult file(Form _form, string _fileName) {
		find<ComboBox>(_form, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = _fileName;
		find<Button>(_form, b => b.Text == "Open" || b.Text == "Save").PerformClick();
		return DialogResult.None;
	}

	/// <summary>Opens a menu, as a click on it does, so that menus built on popup are filled.</summary>
	public static Menu.MenuItemCollection popup(MenuItem _menu) {
		typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_menu, new object[] { EventArgs.Empty });
		return _menu.MenuItems;
	}

	/// <summary>Lets the window messages queued so far be handled.</summary>
	public static void pump() {
		for (int i = 0; i < 5; i++) {
			Application.DoEvents();
		}
	}
}

/// <summary>The data folder beside the programs' folder, where StartupPath\..\data leads when they run.</summary>
public static class Data {
	public static readonly string directory = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(typeof(Data).Assembly.Location) + "/../data") + "/";
}
