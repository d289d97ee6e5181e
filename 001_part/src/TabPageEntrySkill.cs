/*
 * A character-creation page that sets each skill's ability and potential with two track bars per
 * skill row. The constructor lays out one row per Skill.enumType value, with a label and a bar in
 * each of two columns, and hooks a separate handler to each bar. Every handler writes its bar's
 * value into the character Character.data[PanelEntry.id] and then calls PanelEntry.update.
 * update() reads that character back, lowers any ability that exceeds its potential, limits the
 * ability bar's range to the potential, and refreshes every bar and label, so potential works as
 * the ceiling for ability.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class TabPageEntrySkill : TabPage
{
	/// <summary>
	/// The column index into the trackBar and label arrays: ability is 0 and potential is 1.
	/// </summary>
	private enum enumColumn
	{
		ability,
		potential,
		len,
	}
	/// <summary>
	/// Rows are indexed by Skill.enumType value and columns by enumColumn; there are six rows.
	/// </summary>
	TrackBar[,]	trackBar = new TrackBar[6, 2];
	Label[,]	label = new Label[6, 2];
	
	public TabPageEntrySkill()
	{
		Text = "能力";
		
		// Each skill row is 48 px below the last, starting at y 16, and each column is 320 px to
		// the right of the one before. For example, the potential column of row 2 puts its label
		// at (320, 112) and its bar at (352, 112) with width 272.
		int	x, y = 16;
		int	intervalX = 320;
		int	intervalY = 48;

		for(int i = 0; i < (int)Skill.enumType.len; i++){
			x = 0;
			// x moves to the next column in the loop's increment, so it is reset to 0 for each
			// row.
			for(int j = 0; j < (int)enumColumn.len; x += intervalX, j++){
				TrackBar	tb;
				Label	l;

				trackBar[i, j] = tb = new TrackBar();
				Controls.Add(tb);
				tb.Location = new Point(32 + x, y);
				tb.Width = intervalX - 48;
				
				label[i, j] = l = new Label();
				Controls.Add(l);
				l.Location = new Point(x, y);
				l.Size = new Size(32, 32);
				l.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
				
				switch((enumColumn)j){
				case  enumColumn.ability:
					// Both bars start at 0 to 100; update() later narrows the ability bar to the
					// stored potential.
					tb.SetRange(0, 100);
					l.Text = Skill.names[i];
					break;
				case  enumColumn.potential:
					tb.SetRange(0, 100);
					l.Text = "素質";
					break;
				}
			}
			y += intervalY;
		}
		
		// Each of the twelve bars has its own handler, and all of them follow the same pattern.
		trackBar[(int)Skill.enumType.fight, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarFightAbility_ValueChanged);
		trackBar[(int)Skill.enumType.fight, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarFightPotential_ValueChanged);
		trackBar[(int)Skill.enumType.archery, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarArcheryAbility_ValueChanged);
		trackBar[(int)Skill.enumType.archery, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarArcheryPotential_ValueChanged);
		trackBar[(int)Skill.enumType.magery, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarMageryAbility_ValueChanged);
		trackBar[(int)Skill.enumType.magery, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarMageryPotential_ValueChanged);
		trackBar[(int)Skill.enumType.charm, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarCharmAbility_ValueChanged);
		trackBar[(int)Skill.enumType.charm, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarCharmPotential_ValueChanged);
		trackBar[(int)Skill.enumType.wisdom, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarWisdomAbility_ValueChanged);
		trackBar[(int)Skill.enumType.wisdom, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarWisdomPotential_ValueChanged);
		trackBar[(int)Skill.enumType.smith, (int)enumColumn.ability].ValueChanged+=new EventHandler(trackBarBlacksmithAbility_ValueChanged);
		trackBar[(int)Skill.enumType.smith, (int)enumColumn.potential].ValueChanged+=new EventHandler(trackBarBlacksmithPotential_ValueChanged);
	}
	/// <summary>
	/// Assumes PanelEntry.id refers to a character that exists.
	/// </summary>
	public void update()
	{
		Character	c = Character.data[PanelEntry.id];
		
		for(int i = 0; i < (int)Skill.enumType.len; i++){
			// 能力値は素質以上にならない
			if(c.skills[i].potential < c.skills[i].ability){
				// This lowers the stored value, not just the display, so the character data itself
				// never keeps an ability above its potential after update.
				c.skills[i].ability = c.skills[i].potential;
			}
			
			// The range is set before Value, and since ability has just been capped at potential,
			// the value fits inside it. Assigning Value can raise ValueChanged when the number
			// differs, which runs that bar's handler and PanelEntry.update.
			trackBar[i, (int)enumColumn.ability].SetRange(0, (int)c.skills[i].potential);
			trackBar[i, (int)enumColumn.ability].Value = (int)c.skills[i].ability;
			// The potential bar keeps the 0 to 100 range set in the constructor.
			trackBar[i, (int)enumColumn.potential].Value = (int)c.skills[i].potential;
			
			// Each label shows the skill name and the value as a whole number, on two lines.
			label[i, (int)enumColumn.ability].Text = Skill.names[i] + "\n" + (int)c.skills[i].ability;
			label[i, (int)enumColumn.potential].Text = "素質" + "\n" + (int)c.skills[i].potential;
		}
	}
	/// <summary>
	/// Copies the bar's integer value straight into the character's skill, then lets the entry
	/// panel refresh.
	/// </summary>
	void trackBarFightAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.fight].ability = trackBar[(int)Skill.enumType.fight, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarFightPotential_ValueChanged(object sender, EventArgs e)
	{
		// Here potential can drop below the current ability; the ability is lowered only in
		// update().
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.fight].potential = trackBar[(int)Skill.enumType.fight, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
	void trackBarArcheryAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.archery].ability = trackBar[(int)Skill.enumType.archery, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarArcheryPotential_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.archery].potential = trackBar[(int)Skill.enumType.archery, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
	void trackBarMageryAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.magery].ability = trackBar[(int)Skill.enumType.magery, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarMageryPotential_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.magery].potential = trackBar[(int)Skill.enumType.magery, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
	void trackBarCharmAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.charm].ability = trackBar[(int)Skill.enumType.charm, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarCharmPotential_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.charm].potential = trackBar[(int)Skill.enumType.charm, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
	void trackBarWisdomAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.wisdom].ability = trackBar[(int)Skill.enumType.wisdom, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarWisdomPotential_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.wisdom].potential = trackBar[(int)Skill.enumType.wisdom, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
	void trackBarBlacksmithAbility_ValueChanged(object sender, EventArgs e)
	{
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.smith].ability = trackBar[(int)Skill.enumType.smith, (int)enumColumn.ability].Value;
		
		PanelEntry.update();
	}
	void trackBarBlacksmithPotential_ValueChanged(object sender, EventArgs e)
	{
		// The smith potential bar follows the same write-then-refresh pattern as the rows above.
		Character.data[PanelEntry.id].skills[(int)Skill.enumType.smith].potential = trackBar[(int)Skill.enumType.smith, (int)enumColumn.potential].Value;
		
		PanelEntry.update();
	}
}
