/*
 * Holds one map as static state: a width-by-height grid of terrain types, each type carrying a
 * letter code, a colour and an encounter rate. Maps are read from and written to a binary file
 * made of two Int32 sizes followed by one character per square, rows in y order and x within each
 * row. Loading and saving both run a check that at least four cities are placed and report
 * problems in message boxes; the parameterless overloads add a file dialog in front of the
 * path-based ones. encircleSea enlarges the current grid with a border of sea.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using D3D = Microsoft.DirectX.Direct3D;

public class Map
{
	public const string ext = "ffm";
	public const string defaultName = "default.ffm";
	static public string directory = Application.StartupPath + @"\..\data\map\";
	static public string name = "";
	static public string fullName = "";
	/// <summary>
	/// The dialog filter's first entry lists only *.ffm files, the second lists everything.
	/// </summary>
	static string filter = string.Format( "save files (*.{0})|*.{0}|All files (*.*)|*.*", ext );

	public class Square
	{
		public string name;
		public char id;
		public Color color;
		public float encounter;

		public Square( string _name, char _id,  Color _color, float _encounter )
		{
			name = _name;
			id = _id;
			color = _color;
			encounter = _encounter;
		}
	}

	public class SquareCollection
	{
		public Square[] data;
		public SquareCollection( Square[] _data ) { data = _data; }
		public Square this[ int index ] { get { return data[ index ]; } }
		public Square this[ enumSquare index ] { get { return data[ ( int )index ]; } }
	}

	/// <summary>
	/// Entries must stay in enumSquare order, because both indexers and getType map an enum value
	/// to its position in this array.
	/// </summary>
	static public SquareCollection squares = new SquareCollection(
		new Square[] { 
	        new Square("海",'S', Color.FromArgb( 032, 128, 128 ),	0.00f ),
	        new Square("平地",'P', Color.FromArgb( 192, 255, 064 ),	0.25f ),
	        new Square("山",'M', Color.FromArgb( 096, 192,	064 ),	0.50f ),
	        new Square("鉱山",'N', Color.FromArgb( 192, 192,	192 ),	0.25f ),
	        new Square("道",'R', Color.FromArgb( 192, 160,	064 ),	0.10f ),
	        new Square("都市",'C', Color.FromArgb( 255, 255,	255 ),	0.00f ),
	        new Square("ダンジョン",'D', Color.FromArgb( 000, 000,	000 ),	0.25f )
		} );

	/// <summary>
	/// none marks a character with no matching square; using it as an index into squares throws,
	/// since it is -1.
	/// </summary>
	public enum enumSquare { none = -1, sea, plain, mountain, mine, road, city, dungeon, len };

	static public Size size;
	/// <summary>
	/// Indexed [x, y], so the first dimension is the width.
	/// </summary>
	static public enumSquare[ , ] map;

	static public enumSquare getType( char _c )
	{
		enumSquare type;
		// Linear search in table order; if two squares shared an id, the earlier one would win.
		for ( type = 0 ; ( int ) type < ( int ) enumSquare.len ; type++ )
		{
			if ( _c == squares[ type ].id ) return type;
		}
		return enumSquare.none;
	}

	static public int getSquareNum( enumSquare _type )
	{
		int num = 0;
		for ( int y = 0 ; y < size.Height ; y++ )
		{
			for ( int x = 0 ; x < size.Width ; x++ )
			{
				if ( map[ x, y ] == _type ) num++;
			}
		}
		return num;
	}

	public Map() { }

	static public bool open( string _fileName )
	{
		try
		{
			using ( BinaryReader br = new BinaryReader( new FileStream( _fileName, FileMode.Open ) ) )
			{
				Map m = new Map();
				// Width is read before height, matching the write order in save.
				size = new Size( br.ReadInt32(), br.ReadInt32() );
				map = new enumSquare[ size.Width, size.Height ];

				for ( int y = 0 ; y < size.Height ; y++ )
				{
					for ( int x = 0 ; x < size.Width ; x++ )
					{
						// ReadChar decodes with the reader's default UTF-8 encoding, matching
						// BinaryWriter.Write(char) in save; an unknown character becomes none.
						map[ x, y ] = getType( br.ReadChar() );
					}
				}
			}
		}
		catch
		{
			MessageBox.Show( _fileName + " の読み込みに失敗しました！", "マップ読み込みエラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return false;
		}

		fullName = _fileName;
		// Keeps the text after the last backslash: "C:\maps\a.ffm" gives "a.ffm", and a name with
		// no backslash is kept whole.
		name = _fileName.Remove( 0, _fileName.LastIndexOf( @"\" ) + 1 );
		// The grid stays loaded even when the city check fails; the return value reports only that
		// check.
		return check();
	}

	static public bool open()
	{
		OpenFileDialog ofd = new OpenFileDialog();
		ofd.InitialDirectory = directory;
		ofd.Filter = filter;
		if ( ofd.ShowDialog() != DialogResult.OK ) return false;
		if ( !open( ofd.FileName ) ) return false;
		return true;
	}

	static public bool save( string _fileName )
	{
		// The city check, and the check for none squares that have no id to write, run before the
		// file is opened, so an invalid map never overwrites an existing file.
		if ( !check() || 0 < getSquareNum( enumSquare.none ) ) return false;
		try
		{
			// Changes the process-wide current directory so that a relative file name resolves
			// inside the map folder.
			if ( Directory.Exists( directory ) ) Directory.SetCurrentDirectory( directory );
			using ( BinaryWriter sw = new BinaryWriter( new FileStream( _fileName, FileMode.Create ) ) )
			{
				sw.Write( size.Width );
				sw.Write( size.Height );

				for ( int y = 0 ; y < size.Height ; y++ )
				{
					for ( int x = 0 ; x < size.Width ; x++ )
					{
						// Writes each square's id character through the enum indexer.
						sw.Write( squares[ map[ x, y ] ].id );
					}
				}
			}

			fullName = _fileName;
			name = _fileName.Remove( 0, _fileName.LastIndexOf( @"\" ) + 1 );
			return true;

		}
		catch
		{
			return false;
		}
	}
	static public bool save()
	{
		if ( Directory.Exists( directory ) ) Directory.SetCurrentDirectory( directory );
		SaveFileDialog sfd = new SaveFileDialog();
		sfd.InitialDirectory = directory;
		sfd.Filter = filter;
		// The dialog proposes the last loaded or saved name, or default.ffm before any.
		if ( name != "" ) sfd.FileName = name;
		else sfd.FileName = defaultName;
		if ( sfd.ShowDialog() == DialogResult.OK )
		{
			if ( save( sfd.FileName ) ) return true;
		}

		return false;
	}

	static bool check()
	{
		int numCity = 0;
		for ( int y = 0 ; y < size.Height ; y++ )
		{
			for ( int x = 0 ; x < size.Width ; x++ )
			{
				if ( map[ x, y ] == enumSquare.city ) numCity++;
			}
		}
		// Four cities are required, one for each race named in the message.
		int needCity = 4;
		if ( numCity < needCity )
		{
			MessageBox.Show(
				"人間、ホビット、ドワーフ、エルフの都市を作成する為に、最低 " + needCity + " 都市を配置して下さい。",
				"マップ作成エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			return false;
		}
		return true;
	}

    /// <summary>マップを海で囲う</summary>
    static public void encircleSea()
    {
        // Adds 32 columns on each side and 16 rows at top and bottom.
        Point distance = new Point( 32, 16 );
        Size oldSize = size;
        enumSquare[ , ] oldMap = map;

        size = new Size( size.Width + distance.X * 2, size.Height + distance.Y * 2 );
        // A new array holds 0, which is sea, in every cell, so only the copied cells differ: a
        // 100×50 map becomes 164×82 with old (0,0) at (32,16).
        map = new enumSquare[ size.Width, size.Height ];
        for ( int y = 0 ; y < oldSize.Height ; y++ )
        {
            for ( int x = 0 ; x < oldSize.Width ; x++ )
            {
                map[ distance.X + x, distance.Y + y ] = oldMap[ x, y ];
            }
        }
    }
}
