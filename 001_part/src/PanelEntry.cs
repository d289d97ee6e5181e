/*
 * Character-entry panel made of a tab control with five editor pages, OK and Cancel buttons, and a
 * two-panel status bar. These are held in static fields so the static update method can reach
 * them. update sets the edited character's life and wound from the condition page's sliders and
 * refreshes only the visible tab. It then shows the point total against pointMax and enables OK
 * only when the character is alive, not a monster and within the limit. OK places the player in a
 * random city of its own tribe, starts the game and turns the unspent points into money.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class PanelEntry : Panel
{
	public enum tabPageType{
		status,
		physical,
		skill,
		equip,
		condition,
		len
	}

	private enum toolBarButtonType{
		ok,
		cancel,

		len
	}

	public static TabControl tabControl;
	private static Button okButton;
	private static StatusBar statusBar;
	/// <summary>
	/// A negative value means no limit: update shows ∞ and skips the over-limit check.
	/// </summary>
	public static int pointMax = 2000000;
	/// <summary>
	/// Index into Character.data of the character being edited, copied from Game.player when the
	/// panel is built.
	/// </summary>
	public static int id;
	
	public PanelEntry()
	{
		{
			id = Game.player;
			this.Text = "エントリー";
			this.Size = new Size( 640, 480 );
			BorderStyle = BorderStyle.Fixed3D;
		}

		{
			TabControl c = tabControl = new TabControl();
			this.Controls.Add( c );
			c.Dock = DockStyle.Top;
			c.Height = 416;

			// ページ
			{
				// The page order must match tabPageType, because both update and the selection
				// handler cast TabPages[SelectedIndex] according to that enum.
				c.TabPages.AddRange( new TabPage[]{
					new TabPageEntrySocial(),
					new TabPageEntryPhysical(),
					new TabPageEntrySkill(),
					new TabPageEntryEquip(),
					new TabPageEntryCondition()
				} );
			}

			// コールバック
			{
				// 選択変更
				c.SelectedIndexChanged += new EventHandler( tabControl_SelectedIndexChanged );
			}
		}

		// ボタン
		{
			Button okButton = PanelEntry.okButton = new Button();
			this.Controls.Add( okButton );
			okButton.Text = "OK";
			okButton.Location = new Point( 472, 60 + 360 );
			okButton.Click += new EventHandler( okButton_Click );

			Button cancelButton = new Button();
			this.Controls.Add( cancelButton );
			cancelButton.Text = "キャンセル";
			cancelButton.Location = new Point( 552, 60 + 360 );
			cancelButton.Click += new EventHandler( cancelButton_Click );
		}

		// ステータスバー
		{
			StatusBar s = statusBar = new StatusBar();
			this.Controls.Add( s );
			s.Panels.Add( "" );		// all
			s.Panels.Add( "" );		// selected
			s.Panels[ 0 ].AutoSize = StatusBarPanelAutoSize.Contents;
			s.Panels[ 1 ].AutoSize = StatusBarPanelAutoSize.Spring;
			s.ShowPanels = true;
			s.SizingGrip = false;
		}
	}

	// 更新
	public static void update()
	{
		// Returns early when FormBase holds no entry panel, as is the case after OK has cleared
		// it.
		if( FormBase.panelEntry == null ){
			return;
		}

		Character c = Character.data[ id ];

		// 体力、傷は最大に補正
		{
			float fullPower = c.getFullPower();
			if( fullPower < c.life )
			{
				c.life = fullPower;
			}

			{
				TrackBar t = TabPageEntryCondition.trackBar[ 0 ];
				// Life becomes a fraction of full power, replacing the value clamped just above.
				// For example, slider 50 of 100 with full power 80 gives 40.
				c.life = fullPower * t.Value / ( float )t.Maximum;
			}
			{
				TrackBar t = TabPageEntryCondition.trackBar[ 2 ];
				// Wound follows the third slider in the same way.
				c.wound = fullPower * t.Value / ( float )t.Maximum;
			}
		}

		// ページ更新
		{
			TabControl t = tabControl;
			switch( ( tabPageType )t.SelectedIndex ){
				case tabPageType.status:	( ( TabPageEntrySocial )t.TabPages[ t.SelectedIndex ] ).update(); break;
				case tabPageType.physical:	( ( TabPageEntryPhysical )t.TabPages[ t.SelectedIndex ] ).update(); break;
				case tabPageType.skill:		( ( TabPageEntrySkill )t.TabPages[ t.SelectedIndex ] ).update(); break;
				case tabPageType.equip:		( ( TabPageEntryEquip )t.TabPages[ t.SelectedIndex ] ).update(); break;
				case tabPageType.condition:	( ( TabPageEntryCondition )t.TabPages[ t.SelectedIndex ] ).update(); break;
			}
		}

		// ステータスバー
		float point = c.getPoint();
		{
			// The point total is truncated to a long before it is formatted.
			string text = "ポイント: " + Util.lToString( ( long )point ) + " / ";
			if( 0 <= pointMax ){
				text += Util.lToString( PanelEntry.pointMax );
			}else{
				text += "∞";
			}
			statusBar.Panels[ 0 ].Text = text;
		}
		{
			string text = "";
			
			// The checks run in priority order. Only the first failing message is shown, and any
			// message disables OK.
			if( !c.checkLive() )
			{
				text = "死んでいます...";
			}
			else if( c.checkMonster() ){
				text = "モンスターでのプレイは未対応です。";
			}else if( 0 <= pointMax && pointMax < point )
			{
				text = "ポイント制限を越えています。パラメータを下げて下さい。";
			}

			if( text != "" ){
				okButton.Enabled = false;
			}else{
				text = "この状態でキャラクターを作成出来ます。残りポイントは所持金になります。";
				okButton.Enabled = true;
			}
			statusBar.Panels[ 1 ].Text = text;
		}
	}

	// ページ切り替え
	private void tabControl_SelectedIndexChanged( object sender, EventArgs e )
	{
		TabControl t = ( TabControl )sender;
		switch( ( tabPageType )t.SelectedIndex )
		{
			case tabPageType.status:
				( ( TabPageEntrySocial )t.TabPages[ t.SelectedIndex ] ).update();
			break;
			case tabPageType.physical:
				( ( TabPageEntryPhysical )t.TabPages[ t.SelectedIndex ] ).update();
			break;
			case tabPageType.skill:
				( ( TabPageEntrySkill )t.TabPages[ t.SelectedIndex ] ).update();
			break;
			case tabPageType.equip:
				( ( TabPageEntryEquip )t.TabPages[ t.SelectedIndex ] ).update();
			break;
			case tabPageType.condition:
				( ( TabPageEntryCondition )t.TabPages[ t.SelectedIndex ] ).update();
			break;
		}
	}

	// OK
	private void okButton_Click( object sender, EventArgs e )
	{
		if( MessageBox.Show( "このキャラクターで開始しますか？", "キャラクター決定確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation ) != DialogResult.Yes ){
			return;
		}

		{
			City[] newPoint = new City[ City.data.len ];
			int num = 0;

			for( int i = 0; i < City.data.len; i ++ ){
				if( City.data[ i ] != null )
				{
					if( City.data[ i ].tribe == Character.data[ Game.player ].tribe )
					{
						newPoint[ num ] = City.data[ i ];
						num += 1;
					}
				}
			}
			// Picks uniformly among the num cities whose tribe matches the player's.
			City city = newPoint[ App.rand.Next( num ) ];
			// The current position and the target position both become the city's position.
			Character.data[ Game.player ].point = Character.data[ Game.player ].targetPoint = city.point;
		}
        File.name = "";
        FormBase.update();

		TextBoxLog.log = Game.getCalendarText();

		this.Dispose();
		FormBase.panelEntry = null;
		Game.start();

		// Unspent points become money. For example, pointMax 2,000,000 with 1,500,000 points used
		// adds 500,000.
		Character.data[ id ].money += pointMax - ( int )Character.data[ id ].getPoint();
	}

	private void cancelButton_Click( object sender, EventArgs e )
	{
		Game.close();
	}
}
