/*
 * Provides the body page of character entry: tribe, sex, birth date, age, build sliders, hair,
 * beard and colours for Character.data[PanelEntry.id]. The constructor lays out the controls with
 * a running x/y cursor and attaches the handlers. update copies the character's values into the
 * controls and labels. Each handler writes one control's value back to the character; all except
 * hair, beard and the colours then call PanelEntry.update. Changing the tribe after the first
 * selection replaces the character with a freshly randomised one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class TabPageEntryPhysical : TabPage
{
	// トラックバー
	private enum enumTrackBar
	{
		age,
		month,
		day,

		height,
		muscle,
		fat,

		len
	}

	private Label[] label;
	private TrackBar[] trackBar;

	private ComboBox comboBoxTribe;
	private RadioButton radioButtonMale;
	private RadioButton radioButtonFemale;

	private ComboBox comboBoxHair;
	private ComboBox comboBoxMustache;
	private Button buttonSkinColor;
	private Button buttonHairColor;

	/// <summary>
	/// Stays none until the first tribe selection is handled; that first selection keeps the
	/// character, and every later one rebuilds it.
	/// </summary>
	private Character.enumTribe lastTribe = Character.enumTribe.none;

	public TabPageEntryPhysical()
	{
		// 設定
		int x = 8;
		// ix is the left margin and iy the running top of the next row; each section adds its own
		// height to iy.
		int ix = x;
		int iy = x;

		// 初期化
		this.Text = "身体";

		// 選択
		{
			// 種族
			Label labelTribe = new Label();
			this.Controls.Add( labelTribe );
			labelTribe.AutoSize = true;
			labelTribe.Text = "種族";
			labelTribe.Location = new Point( ix, iy + 16 );

			{
				ComboBox c = this.comboBoxTribe = new ComboBox();
				this.Controls.Add( c );
				c.Location = new Point( ix + 32, iy + 16 );
				{
					// Every enumTribe value fills the list in order, so SelectedIndex
					// casts directly to enumTribe.
					for( int i = 0; i < (int)Character.enumTribe.len; i ++ ){
						c.Items.Add( Character.getTribeName( ( Character.enumTribe )i ) );
					}
				}
			}

			// 性別
			GroupBox groupBox = new GroupBox();
			this.Controls.Add( groupBox );
			groupBox.Location = new Point( ix + 160, iy );
			groupBox.Text = "性別";
			groupBox.Height = 48;

			// 男
			RadioButton r = this.radioButtonMale = new RadioButton();
			groupBox.Controls.Add( r );
			r.Text = "男";
			r.Width = 48;
			r.Location = new Point( 16, 16 );

			// 女
			RadioButton rf = this.radioButtonFemale = new RadioButton();
			groupBox.Controls.Add( rf );
			rf.Text = "女";
			rf.Width = 48;
			rf.Location = new Point( 80, 16 );

			// The sex group box is 48 high, so the slider rows start below it.
			iy += 48;
		}

		// トラックバー
		this.trackBar = new TrackBar[ ( int )enumTrackBar.len ];
		{
			this.label = new Label[ trackBar.Length ];
			for( int i = 0; i < trackBar.Length; i ++ ){
				// ラベル
				Label l = this.label[ i ] = new Label();
				this.Controls.Add( l );
				l.Location = new Point( ix, iy );
				l.Width = 40;
				// Labels hold two text lines (name and value split by \n in update), hence the
				// height of 32.
				l.Height = 32;
				l.TextAlign = ContentAlignment.MiddleCenter;

				// トラックバー
				TrackBar t = this.trackBar[ i ] = new TrackBar();
				this.Controls.Add( t );
				t.Location = new Point( ix + 40, iy );
				t.Width = 544;
				// 0..100 is only the initial range. update resets the age, month, day and height
				// ranges, while muscle and fat keep 0..100.
				t.SetRange( 0, 100 );
				t.Value = 0;

				// Rows are stacked by the trackbar's own default height.
				iy += t.Height;
			}
		}

		// 髪形、髭、肌色、髪色
		iy += x;
		{
			// 髪形
			{
				// ラベル
				Label labelHair = new Label();
				this.Controls.Add( labelHair );
				labelHair.Text = "髪型";
				labelHair.Width = 32;
				labelHair.Location = new Point( ix, iy );
				labelHair.TextAlign = ContentAlignment.MiddleCenter;

				// コンボボックス
				ComboBox c = this.comboBoxHair = new ComboBox();
				this.Controls.Add( c );
				c.Location = new Point( ix + 32, iy );
				{
					c.Items.AddRange( new object[] {
						"スキンヘッド",
						"短い",
						"普通",
						"長い",
					} );
				}
			}

			// ひげ
			{
				// ラベル
				Label label = new Label();
				this.Controls.Add( label );
				label.Text = "ひげ";
				label.Width = 32;
				label.Location = new Point( ix + 160, iy );
				label.TextAlign = ContentAlignment.MiddleCenter;

				// コンボボックス
				ComboBox c = this.comboBoxMustache = new ComboBox();
				this.Controls.Add( c );
				c.Location = new Point( ix + 160 + 32, iy );
				{
					c.Items.AddRange( new object[] {
						"無し",
						"短い",
						"普通",
						"長い",
					} );
				}
			}

			// 段下げ
			iy += 32;

			// 肌色
			{
				// ラベル
				Label label = new Label();
				this.Controls.Add( label );
				label.Location = new Point( ix, iy );
				label.Width = 32;
				label.TextAlign = ContentAlignment.MiddleCenter;
				label.Text = "肌色";
				label.TextAlign = ContentAlignment.MiddleCenter;

				// ボタン
				Button b = this.buttonSkinColor = new Button();
				this.Controls.Add( b );
				b.Location = new Point( ix + 32, iy );
			}

			// 髪色
			{
				// ラベル
				Label label = new Label();
				this.Controls.Add( label );
				label.Location = new Point( ix + 160, iy );
				label.Width = 32;
				label.TextAlign = ContentAlignment.MiddleCenter;
				label.Text = "髪色";

				// ボタン
				Button b = this.buttonHairColor = new Button();
				this.Controls.Add( b );
				b.Location = new Point( ix + 160 + 32, iy );
			}

			iy += 32;
		}

		// コールバック
		{
			// 種族
			comboBoxTribe.SelectedIndexChanged += new EventHandler( comboBoxTribe_SelectedIndexChanged );

			// 性別
			radioButtonMale.CheckedChanged += new EventHandler( radioButtonSex_CheckedChanged );

			// 年齢
			trackBar[ (int )enumTrackBar.age ].ValueChanged += new EventHandler( trackBar_age_ValueChanged );

			// 誕生月
			trackBar[ (int )enumTrackBar.month ].ValueChanged += new EventHandler( trackBar_month_ValueChanged );

			// 誕生日
			trackBar[ (int )enumTrackBar.day ].ValueChanged += new EventHandler( trackBar_day_ValueChanged );

			// 身長
			trackBar[ (int )enumTrackBar.height ].ValueChanged += new EventHandler( trackBar_height_ValueChanged );

			// 筋力
			trackBar[ (int )enumTrackBar.muscle ].ValueChanged += new EventHandler( trackBar_muscle_ValueChanged );

			// 脂肪
			trackBar[ (int )enumTrackBar.fat ].ValueChanged += new EventHandler( trackBar_fat_ValueChanged );

			// 髪型
			comboBoxHair.SelectedIndexChanged += new EventHandler( comboBoxHair_SelectedIndexChanged );

			// 髭
			comboBoxMustache.SelectedIndexChanged += new EventHandler( comboBoxMustache_SelectedIndexChanged );

			// 肌色
			buttonSkinColor.Click += new EventHandler( buttonSkinColor_Click );

			// 髪色
			buttonHairColor.Click += new EventHandler( buttonHairColor_Click );
		}
	}

	// 更新
	public void update()
	{
		// PanelEntry.id selects the character being entered, and every handler below writes to the
		// same slot.
		Character c = Character.data[ PanelEntry.id ];

		// コンボボックス
		{
			// Assigning SelectedIndex, like TrackBar.Value below, raises its changed event only
			// when the value actually differs, so reloading unchanged values does not rerun the
			// handlers.
			comboBoxTribe.SelectedIndex = ( int )c.tribe;
		}

		// ラジオボタン
		{
			switch( c.sex )
			{
				case Character.sexType.male:
				{
					radioButtonMale.Checked = true;
					break;
				}
				case Character.sexType.female:
				{
					radioButtonFemale.Checked = true;
					break;
				}
			}
		}

		// 範囲
		{
			trackBar[ ( int )enumTrackBar.age ].SetRange( 0, 100 );
			trackBar[ ( int )enumTrackBar.month ].SetRange( 1, 12 );
			// The day range depends on the birth month, indexing Game.dayMax by month number 1 to
			// 12 directly.
			trackBar[ ( int )enumTrackBar.day ].SetRange( 1, Game.dayMax[ c.month ] );

			// Height is a rate from 85 to 120, not centimetres; the label shows getHeight in cm
			// instead.
			trackBar[ ( int )enumTrackBar.height ].SetRange( 85, 120 );
		}

		// 値
		{
			// Values are set after the ranges, since TrackBar.Value throws
			// ArgumentOutOfRangeException for a value outside the current range.
			trackBar[ ( int )enumTrackBar.age ].Value = c.age;
			trackBar[ ( int )enumTrackBar.month ].Value = c.month;
			trackBar[ ( int )enumTrackBar.day ].Value = c.day;
			trackBar[ ( int )enumTrackBar.height ].Value = ( int )c.heightRate;
			trackBar[ ( int )enumTrackBar.muscle ].Value = ( int )c.muscle;
			trackBar[ ( int )enumTrackBar.fat ].Value = ( int )c.fat;
		}

		// ラベル
		{
			label[ ( int )enumTrackBar.age ].Text = "年齢\n" + c.age + "歳";
			label[ ( int )enumTrackBar.month ].Text = "生月\n" + c.month + "月";
			label[ ( int )enumTrackBar.day ].Text = "生日\n" + c.day + "日";
			label[ ( int )enumTrackBar.height ].Text = "身長\n" + (int)c.getHeight() + "cm";
			label[ ( int )enumTrackBar.muscle ].Text = "筋肉\n" + (int)c.muscle;
			label[ ( int )enumTrackBar.fat ].Text = "脂肪\n" + (int)c.fat;
		}

		// 髪型
		comboBoxHair.SelectedIndex = ( int )c.hair + 1;

		// 髭
		comboBoxMustache.SelectedIndex = ( int )c.mustache + 1;

		// 肌色
		buttonSkinColor.BackColor = c.skinColor;

		// 髪色
		buttonHairColor.BackColor = c.hairColor;
	}

	// 種族
	private void comboBoxTribe_SelectedIndexChanged( object sender, EventArgs e )
	{
		ComboBox c = ( ComboBox )sender;
		// SelectedIndex is -1 when the selection is cleared, and nothing changes then.
		if( c.SelectedIndex < 0 )
		{
			return;
		}
		if( lastTribe != Character.enumTribe.none )
		{
			// The slot is cleared and refilled with a new Character, and Control3DCharacter.id is
			// pointed at it before setRand randomises it for the selected tribe.
			Character.clear( PanelEntry.id );
			Character character = Character.data[ PanelEntry.id ] = new Character( PanelEntry.id );
			Control3DCharacter.id = PanelEntry.id;

			character.setRand( ( Character.enumTribe )c.SelectedIndex );
		}

		PanelEntry.update();
		// lastTribe is set after the rebuild, so the first selection only records the tribe.
		lastTribe = ( Character.enumTribe )c.SelectedIndex;
	}

	// 性別
	private void radioButtonSex_CheckedChanged( object sender, EventArgs e )
	{
		Character c = Character.data[ PanelEntry.id ];

		// Only the male button raises this event, but both buttons sit in one group box, so
		// checking female unchecks male and still arrives here.
		if( radioButtonMale.Checked )
		{
			c.sex = Character.sexType.male;
		}
		else
		{
			c.sex = Character.sexType.female;
		}
		// life is reset to getFullPower after every sex change.
		c.life = c.getFullPower();

		PanelEntry.update();
	}

	// 年齢
	private void trackBar_age_ValueChanged( object sender, EventArgs e )
	{
		Character.data[ PanelEntry.id ].age = ( ( TrackBar )sender ).Value;

		PanelEntry.update();
	}

	// 誕生月
	private void trackBar_month_ValueChanged( object sender, EventArgs e )
	{
		Character c = Character.data[ PanelEntry.id ];
		c.month = ( ( TrackBar )sender ).Value;

		// Clamp the day when the new month is shorter: day 31 moved to a 30-day month becomes 30.
		// Otherwise update would set the day slider beyond its new range.
		if( Game.dayMax[ c.month ] < c.day )
		{
			c.day = Game.dayMax[ c.month ];
		}

		PanelEntry.update();
	}

	// 誕生日
	private void trackBar_day_ValueChanged( object sender, EventArgs e )
	{
		Character.data[ PanelEntry.id ].day = ( ( TrackBar )sender ).Value;

		PanelEntry.update();
	}

	// 身長
	private void trackBar_height_ValueChanged( object sender, EventArgs e )
	{
		Character.data[ PanelEntry.id ].heightRate = ( ( TrackBar )sender ).Value;

		PanelEntry.update();
	}

	// 筋力
	private void trackBar_muscle_ValueChanged( object sender, EventArgs e )
	{
		Character.data[ PanelEntry.id ].muscle = ( ( TrackBar )sender ).Value;

		PanelEntry.update();
	}

	// 脂肪
	private void trackBar_fat_ValueChanged( object sender, EventArgs e )
	{
		Character.data[ PanelEntry.id ].fat = ( ( TrackBar )sender ).Value;

		PanelEntry.update();
	}

	// 髪形
	private void comboBoxHair_SelectedIndexChanged( object sender, EventArgs e )
	{
		ComboBox c = ( ComboBox )sender;
		// The list index is the enum value plus one, so enum value -1 is the first entry; update
		// adds the one back when loading.
		Character.data[ PanelEntry.id ].hair = ( Character.enumHair )( c.SelectedIndex - 1 );
	}

	// 髭
	private void comboBoxMustache_SelectedIndexChanged( object sender, EventArgs e )
	{
		ComboBox c = ( ComboBox )sender;
		// Same offset as hair: index 0 is enum value -1.
		Character.data[ PanelEntry.id ].mustache = ( Character.enumMustache )( c.SelectedIndex - 1 );
	}

	// 肌色
	private void buttonSkinColor_Click( object sender, EventArgs e )
	{
		ColorDialog c = new ColorDialog();
		
		if( c.ShowDialog() == DialogResult.OK ){
			// The chosen colour goes to both the button face and the character. Cancelling leaves
			// both unchanged, and no page refresh follows.
			buttonSkinColor.BackColor = Character.data[ PanelEntry.id ].skinColor = c.Color;
		}
	}

	// 髪色
	private void buttonHairColor_Click( object sender, EventArgs e )
	{
		ColorDialog c = new ColorDialog();
		
		if( c.ShowDialog() == DialogResult.OK ){
			buttonHairColor.BackColor = Character.data[ PanelEntry.id ].hairColor = c.Color;
		}
	}
}
