/*
 * Lists the trainings offered to the player and lets a double-click or the context menu run the
 * selected one, then refreshes the list. update builds list from the tribe of the city where the
 * player stands and adds rows in the same order, so a row index is also a list index.
 * checkCanTraning gates both ways of training and returns an empty string when training is
 * allowed.
 */
using System.Windows.Forms;

public class TabPageTraning : System.Windows.Forms.TabPage {
	private Traning.Data[] list;
	private int listLen;
	private enum enumColumn {
		name, price, muscle, study, charm, fight, archery, magery, smith,
		len
	};
	public ListView listView;
	public StatusBar statusBar;
	
	/// <summary>
	/// Fractions of getFullPower(): training is refused once wound reaches a quarter of it or life
	/// drops below a quarter.
	/// </summary>
	private float limitLife = .25f;
	private float limitWound = .25f;
	
	public TabPageTraning()
	{
		this.Text = "訓練場";
		this.Controls.Add( this.listView = new ListView() );
		listView.Dock = DockStyle.Fill;
		//リストビュー初期化
		{
			listView.View = View.Details;
			listView.GridLines = true;
			listView.MultiSelect = false;
			listView.FullRowSelect = true;
			listView.HideSelection = false;
			listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			listView.Columns.Add( "訓練", 96, HorizontalAlignment.Left );
			listView.Columns.Add( "費用", 80, HorizontalAlignment.Right );
			listView.Columns.Add( "筋力", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "学問", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "魅力", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "戦術", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "弓術", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "魔法", 36, HorizontalAlignment.Center );
			listView.Columns.Add( "鍛冶", 36, HorizontalAlignment.Center );
		}
		listView.DoubleClick += new System.EventHandler( traning );
		
		listView.ContextMenu = new ContextMenu();
		listView.ContextMenu.Popup += new System.EventHandler( popup );
		
		this.Controls.Add( this.statusBar = new StatusBar() );
		statusBar.Text = "受ける訓練をダブルクリックして下さい。";
	}
	//--- データ更新
	public void update()
	{
		Character.enumTribe userTribe = City.data[City.getID(Character.data[Game.player].point)].tribe;
		
		list = new Traning.Data[Traning.data.len];
		listLen = 0;
		// Muscle, study and fight are always offered. Archery is left out for dwarves, and the
		// last slot is magery for elves and smith for everyone else, so a dwarf city lists 4 rows
		// and an elf city 5.
		list[listLen++] = Traning.data[Traning.Type.muscle];
		list[listLen++] = Traning.data[Traning.Type.study];
		list[listLen++] = Traning.data[Traning.Type.fight];
		if( userTribe != Character.enumTribe.dwarf ) list[listLen++] = Traning.data[Traning.Type.archery];
		if( userTribe == Character.enumTribe.elf ) list[listLen++] = Traning.data[Traning.Type.magery];
		else list[listLen++] = Traning.data[Traning.Type.smith];
		
		listView.BeginUpdate();
		listView.Items.Clear();
		for( int i=0; i<listLen; ++i ) {
			Traning.Data t = list[i];
			this.listView.Items.Add( new ListViewItem( new string[] {
				t.name, Util.lToString(t.price)+"G",
				Util.percentToRank(t.muscle), Util.percentToRank(t.skills[0]), Util.percentToRank(t.skills[1]),
				Util.percentToRank(t.skills[2]), Util.percentToRank(t.skills[3]), Util.percentToRank(t.skills[4]),
				Util.percentToRank(t.skills[5])
			} ) );
		}
		listView.EndUpdate();
	}
	
	//--- 訓練場が訓練可能か
	private string checkCanTraning()
	{
		Character chara = Character.data[Game.player];
		
		if( chara.command ) return "今日は行動済です！";
		// With full power 100, wound 25 already blocks (<=), while life of exactly 25 still passes
		// (<). The checks run in this order, so the first failing reason is the one shown.
		if( chara.getFullPower()*limitWound <= chara.wound ) return "怪我で訓練が出来る状態ではありません！";
		if( chara.life < chara.getFullPower()*limitLife ) return "過労で訓練が出来る状態ではありません！";
		if( listView.SelectedIndices.Count <= 0 ) return "メニューをリストから選択して下さい！";
		
		return "";
	}
	
	//--- 訓練を受ける
	private void traning( object sender, System.EventArgs e )
	{
		string message = checkCanTraning();
		if( message != "" ) {
			MessageBox.Show( message, "訓練", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return;
		}
		// The status text reads the selection before update() runs, because update clears the
		// items and the selection with them.
		Traning.doTraning( Character.data[Game.player], list[listView.SelectedIndices[0]] );
		Game.doCommand();
		statusBar.Text = list[listView.SelectedIndices[0]].name + "の訓練を受けました。";
		
		update();
	}
	
	//--- 右クリックメニュー
	private void popup( object sender, System.EventArgs e )
	{
		Menu.MenuItemCollection items = ((System.Windows.Forms.ContextMenu)sender).MenuItems;
		
		items.Clear();
		// The menu is rebuilt on every popup so its Enabled state reflects the current checks; the
		// item calls the same handler as a double-click.
		items.Add( "訓練を受ける", new System.EventHandler( traning ) );
		if( checkCanTraning() != "" ) items[items.Count-1].Enabled = false;
	}
}
