/*
 * A guild page that lists every job in Work.data with its salary range and requirement ranks, and
 * lets the player take one job a day. The list is built once in the constructor; update() only
 * changes the status text. A double-click or the context menu calls doWork, which checks
 * checkCanWork, pays through Work.doWork, spends the day through Game.doCommand, and refreshes the
 * page and the main form. The context menu is rebuilt each time it opens and its item is disabled
 * whenever checkCanWork returns a reason.
 */
using System;
using System.Windows.Forms;

public class TabPageGuild : TabPage
{
	/// <summary>
	/// Matches the order of the columns added in the constructor.
	/// </summary>
	private enum enumColumn
	{
		name,
		salary,
		power,
		wisdom,
		charm,
		fight,
		archery,
		magery,
		smith,
		len,
	}
	private ListView	listView;
	
	private StatusBar statusBar;
	
	public TabPageGuild()
	{
		Text = "ギルド";
		
		ListView l = listView = new ListView();
		Controls.Add(l);
		
		l.View = View.Details;
		l.GridLines = true;
		l.MultiSelect = false;
		l.FullRowSelect = true;
		l.HideSelection = false;
		l.Dock = DockStyle.Fill;
		l.HeaderStyle = ColumnHeaderStyle.Nonclickable;
		
		l.Columns.Add("概要", 40, HorizontalAlignment.Left);
		l.Columns.Add("日給", 128, HorizontalAlignment.Center);
		l.Columns.Add("腕力", 36, HorizontalAlignment.Center);
		l.Columns.Add("知識", 36, HorizontalAlignment.Center);
		l.Columns.Add("魅力", 36, HorizontalAlignment.Center);
		l.Columns.Add("戦術", 36, HorizontalAlignment.Center);
		l.Columns.Add("弓術", 36, HorizontalAlignment.Center);
		l.Columns.Add("魔法", 36, HorizontalAlignment.Center);
		l.Columns.Add("鍛冶", 36, HorizontalAlignment.Center);
		
		l.DoubleClick+=new EventHandler(doWork);
		l.ContextMenu = new ContextMenu();
		l.ContextMenu.Popup+=new EventHandler(popup);

		Controls.Add(statusBar = new StatusBar());
		statusBar.SizingGrip = false;
			
		
		
		listView.BeginUpdate();
		
		// クリア
		listView.Items.Clear();
		
		// 追加
		for(int i = 0; i < Work.data.len; i++){
			Work.Data	work = Work.data[i];
			// The maximum salary is the base plus (power + every skill requirement) / 100 times
			// Work.bonusRate, truncated. For example, base 100, power 50 and skills summing 150
			// give a total of 2.0, which adds 2 × bonusRate.
			int	maxSalary = work.baseSalary;
			float	total = 0;
			total += work.power / 100f;
			for(int j = 0; j < (int)Skill.enumType.len; j++){
				total += work.skills[j] / 100f;
			}
			maxSalary += (int)(total * Work.bonusRate);
			string	strSalary = Util.lToString(work.baseSalary) + "G ～ " + Util.lToString(maxSalary) + "G";
			
			// Row i holds job i, and doWork relies on this when it casts the selected row index to
			// a job type.
			listView.Items.Add(new ListViewItem(new string[]{
				work.name,
				strSalary,
				Util.percentToRank(work.power),
				Util.percentToRank(work.skills[0]),
				Util.percentToRank(work.skills[1]),
				Util.percentToRank(work.skills[2]),
				Util.percentToRank(work.skills[3]),
				Util.percentToRank(work.skills[4]),
				Util.percentToRank(work.skills[5]),
			}));
		}
		
		listView.EndUpdate();
		
		update();
	}
	public void update()
	{
		if(Character.data[Game.player].command){
			statusBar.Text = "今日は行動済みです。";
		}
		else{
			statusBar.Text = "受けたい仕事をダブルクリックして下さい。";
		}
	}
	/// <summary>
	/// Returns an empty string when the player can work, and otherwise the first failing reason:
	/// already acted today, a wound of at least a quarter of power (20 for power 80), no row
	/// selected, or life below half of full power.
	/// </summary>
	string	checkCanWork()
	{
		Character	c = Character.data[Game.player];
		
		if(c.command){
			return "今日は行動済です！";
		}
		
		if(c.getPower() * 0.25f <= Character.data[Game.player].wound){
			return "怪我で仕事を出来る状態ではありません！";
		}
		
		if(listView.SelectedIndices.Count <= 0){
			return "仕事を選んで下さい！";
		}
		
		if(c.life < c.getFullPower() * 0.5f){
			return "疲労で仕事が出来る状態ではありません！";
		}
		
		if(listView.SelectedIndices.Count < 1){
			return "受ける仕事を選択して下さい！";
		}
		
		return "";
	}
	void doWork(object sender, EventArgs e)
	{
		string	reason = checkCanWork();
		if(reason != ""){
			MessageBox.Show(reason, "仕事", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		
		// The selected row index is used as the job type and as the index into Work.data.
		Work.enumType	workType = (Work.enumType)listView.SelectedIndices[0];
		Work.Data	work = Work.data[(int)workType];
		
		
		
		// 給料
		int	salary = Work.doWork(workType, Character.data[Game.player]);
		
		
		
		// The list is disabled and pending window messages are processed before the day is
		// advanced.
		listView.Enabled = false;
		Application.DoEvents();
		
		Game.doCommand();
		
		update();
		
		// Set after update() so this message replaces the text update() just wrote.
		statusBar.Text = work.name + "の仕事で " + Util.lToString(salary) + "G 獲得しました。";
		
		listView.Enabled = true;
		
		FormBase.update();
	}
	void popup(object sender, EventArgs e)
	{
		// The menu is cleared and rebuilt on every popup, so its enabled state reflects the
		// current checks.
		Menu.MenuItemCollection	items = ((ContextMenu)sender).MenuItems;
		items.Clear();
		items.Add("仕事を受ける", new EventHandler(doWork));
		if(checkCanWork() != ""){
			items[items.Count - 1].Enabled = false;
		}
	}
}
