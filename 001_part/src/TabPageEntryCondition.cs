/*
 * Shows the life, mental and wound of the character selected by PanelEntry.id as three 0–100 track
 * bars with percent labels, and writes slider moves back to that character. update reads the
 * character and sets the bars; each handler converts its bar value back and then calls
 * PanelEntry.update().
 */
using System.Windows.Forms;
using System.Drawing;

class TabPageEntryCondition : TabPage {
	public enum enumTrackBar { life, mental, wound, len };
	/// <summary>
	/// Static, so every page instance shares one array, which holds the bars of the last page
	/// built. The handlers hooked at the end of the constructor index it in enum order: life,
	/// mental, wound.
	/// </summary>
	public static TrackBar[] trackBar = new TrackBar[(int)enumTrackBar.len];
	private Label[] trackBarLabel = new Label[(int)enumTrackBar.len];
	
	public TabPageEntryCondition()
	{
		this.Text = "状態";
		
		int x = 0, y = 16;
		for( int i=0; i<(int)enumTrackBar.len; ++i ) {
			this.Controls.Add( trackBarLabel[i] = new Label() );
			trackBarLabel[i].Size = new Size( 32, 32 );
			trackBarLabel[i].Location = new Point( x, y );
			this.Controls.Add( trackBar[i] = new TrackBar() );
			trackBar[i].Location = new Point( x+32, y );
			trackBar[i].Width = 512+32;
			trackBar[i].SetRange( 0, 100 );
			
			y += 48;
		}
		
		trackBar[0].ValueChanged += new System.EventHandler( trackBarLife_ValueChanged );
		trackBar[1].ValueChanged += new System.EventHandler( trackBarMental_ValueChanged );
		trackBar[2].ValueChanged += new System.EventHandler( trackBarWound_ValueChanged );
		update();
	}
	// Set while update() shows the character, so the handlers don't write the rounded values back.
	private bool updating = false;
	public void update()
	{
		Character chara = Character.data[PanelEntry.id];
		updating = true;
		
		float charaFullPower = chara.getFullPower();
		// Life and wound are shown as a truncated percent of getFullPower(), and mental as its raw
		// value; for example, life 30 with full power 120 gives 25. Each value must stay within
		// 0–100, or the TrackBar.Value setter throws.
		trackBar[(int)enumTrackBar.life].Value	= (int)(chara.life/charaFullPower*100f);
		trackBar[(int)enumTrackBar.mental].Value	= (int)chara.mental;
		trackBar[(int)enumTrackBar.wound].Value	= (int)(chara.wound/charaFullPower*100f);
		trackBarLabel[(int)enumTrackBar.life].Text	= "体力\n"+trackBar[(int)enumTrackBar.life].Value+"%";
		trackBarLabel[(int)enumTrackBar.mental].Text	= "精神\n"+trackBar[(int)enumTrackBar.mental].Value+"%";
		trackBarLabel[(int)enumTrackBar.wound].Text	= "怪我\n"+trackBar[(int)enumTrackBar.wound].Value+"%";
		updating = false;
	}
	private void trackBarLife_ValueChanged( object sender, System.EventArgs e ) {
		if( updating ) return;
		TrackBar trackBar = (TrackBar)sender;
		Character chara = Character.data[PanelEntry.id];
		// This inverts update: bar 25 with full power 120 sets life to 30. Because the bar moves
		// in 1% steps, a drag discards any finer value.
		chara.life = chara.getFullPower()*trackBar.Value/100f;
		PanelEntry.update();
	}
	private void trackBarMental_ValueChanged( object sender, System.EventArgs e ) {
		if( updating ) return;
		TrackBar trackBar = (TrackBar)sender;
		Character chara = Character.data[PanelEntry.id];
		chara.mental = trackBar.Value;
		PanelEntry.update();
	}
	private void trackBarWound_ValueChanged( object sender, System.EventArgs e ) {
		if( updating ) return;
		TrackBar trackBar = (TrackBar)sender;
		Character chara = Character.data[PanelEntry.id];
		chara.wound = chara.getFullPower()*trackBar.Value/100f;
		PanelEntry.update();
	}
}
