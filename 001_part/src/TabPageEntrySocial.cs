/*
 * Provides the status page of character entry: name, fame and money for
 * Character.data[PanelEntry.id]. The constructor builds the controls and calls update at once, so
 * the entry character must already exist. Handlers write changes back, and the slider handlers
 * call PanelEntry.update.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// 身分タブ
/// </summary>
public class TabPageEntrySocial : TabPage {
	private enum enumTrackBar {fame, money, len};
	private TextBox textBoxName;
	private TrackBar[] trackBar = new TrackBar[(int)enumTrackBar.len];
	private Label[] label = new Label[(int)enumTrackBar.len];
	public TabPageEntrySocial() {
		int offset = 16;
		int x = offset;
		int y = offset;
		Text = "身分";

		Label labelName = new Label();
		Controls.Add(labelName);
		labelName.Width = 32;
		labelName.TextAlign = ContentAlignment.MiddleCenter;
		labelName.Text = "名前";
		labelName.Location = new Point(x, y);

		TextBox name = textBoxName = new TextBox();
		Controls.Add(name);
		name.Width = 128;
		name.Location = new Point(x + labelName.Width, y);
		name.TextChanged += new EventHandler(textBoxName_TextChanged);
		y += 32;

		int trackBarWidth  = 544;
		int trackBarHeight = 48;
		int labelWidth     = 48;
		int labelHeight    = 48;
		for (int i = 0; i < trackBar.Length; i++) {
			Controls.Add(trackBar[i] = new TrackBar());
			trackBar[i].Width    = trackBarWidth;
			trackBar[i].Location = new Point(x + labelWidth, y);
			trackBar[i].SetRange(0, 100);
			Controls.Add(label[i] = new Label());
			label[i].Location = new Point(x, y);
			label[i].Width        = labelWidth;
			label[i].Height       = labelHeight;
			label[i].TextAlign    = ContentAlignment.MiddleRight;

			y += trackBarHeight;
		}
		trackBar[(int)enumTrackBar.fame].ValueChanged += new EventHandler(trackBarFame_ValueChanged);
		trackBar[(int)enumTrackBar.money].ValueChanged += new EventHandler(trackBarMoney_ValueChanged);
		update();
	}
	public void update() {
		Character member = Character.data[PanelEntry.id];

		textBoxName.Text             = member.name;

		// Fame maps straight onto the 0..100 slider, so it must lie in that range for the
		// assignment to succeed.
		trackBar[(int)enumTrackBar.fame].Value = (int)member.fame;
		label[(int)enumTrackBar.fame].Text     = "名声\n" + (int)member.fame;
		// Money is capped at 1,000,000 and cut to whole units of 10,000, written back into the
		// character, because the slider's 0..100 range counts in 10,000s. For example, 1,234,567
		// becomes 1,000,000 (slider 100), and 56,789 becomes 50,000 (slider 5).
		if (1000000 < member.money) {
			member.money = 1000000;
		}
		member.money = (member.money / 10000) * 10000;
		trackBar[(int)enumTrackBar.money].Value = (int)(member.money / 10000);
		label[(int)enumTrackBar.money].Text     = "所持金\n" + (member.money / 10000) + "万G";
	}

	private void textBoxName_TextChanged(object sender, EventArgs e) {
		TextBox textBox = (TextBox)sender;
		Character member = Character.data[PanelEntry.id];
		// The name is stored on every keystroke without refreshing the other pages.
		member.name = textBox.Text;
	}
	private void trackBarFame_ValueChanged(object sender, EventArgs e) {
		TrackBar trackBar = (TrackBar)sender;
		Character member   = Character.data[PanelEntry.id];
		member.fame        = trackBar.Value;
		PanelEntry.update();
	}
	private void trackBarMoney_ValueChanged(object sender, EventArgs e) {
		TrackBar trackBar = (TrackBar)sender;
		Character member   = Character.data[PanelEntry.id];
		// This is the inverse of update's scale: slider 5 stores 50,000.
		member.money       = trackBar.Value * 10000;
		PanelEntry.update();
	}
}
