/*
 * Holds one tile map as static state and moves it to and from text files in which each line is a
 * row and each character a tile id. The static constructor builds the table of seven tile kinds.
 * getType searches that table when loading, and save reads ids back from it. open fills size and
 * map and then demands a city through check. save refuses maps without a city or with unmatched
 * tiles, and encircleSea enlarges the loaded map in place. Every member works on the same static
 * size, map and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class MapOld
{

	public const string ext = "ffm";
	public const string defaultName = "default." + ext;
	
	/// <summary>
	/// Resolves to the data\map folder beside the one that holds the executable.
	/// </summary>
	public static string directory = Application.StartupPath + @"\..\data\map\";
	/// <summary>
	/// Bare file name of the last map opened or saved; it is empty until then, and in that case the
	/// save dialog offers defaultName.
	/// </summary>
	public static string name = "";
	private static string filter = string.Format("save files (*.{0})|*.{0}|All files (*.*)|*.*", ext);

	public static SquareCollection squares;

	public enum enumSquare {
		none = -1,
		sea,
		plain,
		mountain,
		mine,
		road,
		city,
		dungeon,
		len,
	}
	static MapOld()
	{
		Square[] data = new Square[(int)enumSquare.len];
		data[(int)enumSquare.sea]      = new Square("海", 'S', Color.FromArgb(32, 128, 128), 0.00f);
		data[(int)enumSquare.plain]    = new Square("平地", 'P', Color.FromArgb(192, 255, 64), 0.25f);
		data[(int)enumSquare.mountain] = new Square("山", 'M', Color.FromArgb(96, 192, 64), 0.50f);
		data[(int)enumSquare.mine]     = new Square("鉱山", 'N', Color.FromArgb(192, 192, 192), 0.25f);
		data[(int)enumSquare.road]     = new Square("道", 'R', Color.FromArgb(192, 160, 64), 0.10f);
		data[(int)enumSquare.city]     = new Square("都市", 'C', Color.FromArgb(255, 255, 255), 0.00f);
		data[(int)enumSquare.dungeon]  = new Square("ダンジョン", 'D', Color.FromArgb(0, 0, 0), 0.25f);
		squares = new SquareCollection(data);
	}
	/// <summary>
	/// Linear search over the seven kinds; 'M' yields mountain, and a character that matches no id
	/// yields none.
	/// </summary>
	public static enumSquare getType(char _c)
	{
		for (int i=0; i<(int)enumSquare.len; i++) {
			if (_c == squares[(enumSquare)i].id) {
				return (enumSquare)i;
			}
		}
		return enumSquare.none;
	}
	public class Square
	{
		public string name;
		public char id;
		public Color color;
		public float encounter;
		public Square(string _name, char _id, Color _color, float _encounter)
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
		public SquareCollection(Square[] _data)
		{
			data = _data;
		}
		public Square this[int index] {
			get { return data[index]; }
		}
		public Square this[enumSquare index] {
			get { return data[(int)index]; }
		}
	}
	public static Size size;
	public static enumSquare[,] map;
	public static int getSquareNum(enumSquare _type)
	{
		int n = 0;
		for (int y = 0; y < size.Height; y++) {
			for (int x = 0; x < size.Width; x++) {
				if (map[x, y] == _type) {
					n++;
				}
			}
		}
		return n;
	}
	public MapOld()
	{
	}
	public static bool open(string _fileName)
	{
		// size is rebuilt from the file over four passes: the width of the first line, a count of
		// lines, a check that each row has that width, then the fill.
		Size oldSize = size;
		try {
			size = new Size(0, 0);
			using (StreamReader stream = new StreamReader(_fileName)) {
				string buffer = stream.ReadLine();
				size.Width = buffer.Length;
			}
			using (StreamReader stream = new StreamReader(_fileName)) {
				while (0 <= stream.Peek()) {
					stream.ReadLine();
					size.Height++;
				}
			}
			using (StreamReader stream = new StreamReader(_fileName)) {
				for (int y = 0; y < size.Height; y++) {
					char[] chars = stream.ReadLine().ToCharArray();
					// A ragged row stops the load here, before map is reallocated, so the previous
					// map and its size stay in place.
					if (chars.Length != size.Width) {
						MessageBox.Show("マップの並びが不正です！", _fileName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						size = oldSize;
						return false;
					}
				}
			}
			map = new enumSquare[size.Width, size.Height];
			using (StreamReader stream = new StreamReader(_fileName)) {
				for (int y = 0; y < size.Height; y++) {
					char[] chars = stream.ReadLine().ToCharArray();
					for (int x = 0; x < chars.Length; x++) {
						// Characters that match no tile id become enumSquare.none; save refuses
						// a map that holds them.
						map[x, y] = getType(chars[x]);
					}
				}
			}
		}
		catch {
			MessageBox.Show(_fileName + " の読み込みに失敗しました！", "マップ読み込みエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			size = oldSize;
			return false;
		}

		// Keeps the text after the last backslash, so maps\a.ffm gives a.ffm; a name with no
		// backslash is kept whole because LastIndexOf gives -1.
		name = _fileName.Remove(0, _fileName.LastIndexOf(@"\") + 1);
		// A file that loads but has no city still replaces map and size, yet open returns false.
		return check();
	}
	public static bool open()
	{
		OpenFileDialog dlg = new OpenFileDialog();
		dlg.InitialDirectory = directory;
		dlg.Filter = filter;
		// True only when the dialog is confirmed and the load succeeds.
		return DialogResult.OK==dlg.ShowDialog() && open(dlg.FileName) ? true : false;
	} 
	public static bool save(string _fileName)
	{
		// A map with no city, or with a none square that has no id to write, is never written.
		if (!check() || 0 < getSquareNum(enumSquare.none)) {
			return false;
		}
		try {
			// A relative _fileName is then written inside the map folder when that folder exists.
			if (System.IO.Directory.Exists(directory)) System.IO.Directory.SetCurrentDirectory(directory);
			using (StreamWriter stream = new StreamWriter(_fileName)) {
				for (int y = 0; y < size.Height; y++) {
					for (int x = 0; x < size.Width; x++) {
						stream.Write(squares[map[x, y]].id);
					}
					stream.Write("\n");
				}
			}
			name = _fileName.Remove(0, _fileName.LastIndexOf(@"\") + 1);
			return true;
		}
		catch {
			return false;
		}
	}
	public static bool save()
	{
		if (System.IO.Directory.Exists(directory)) System.IO.Directory.SetCurrentDirectory(directory);
		SaveFileDialog dlg = new SaveFileDialog();
		dlg.InitialDirectory = directory;
		dlg.Filter = filter;
		// Prefills the dialog with the last used name, or default.ffm when nothing has been opened
		// or saved.
		if (name != "") {
			dlg.FileName = name;
		} else {
			dlg.FileName = defaultName;
		}

		if (DialogResult.OK == dlg.ShowDialog() && save(dlg.FileName)) {
			return true;
		}
		return false;
	}
	private static bool check()
	{
		int n = 0;
		for (int y = 0; y < size.Height; y++) {
			for (int x = 0; x < size.Width; x++) {
				if (map[x, y] == enumSquare.city) {
					n++;
				}
			}
		}
		if (n <= 0) {
			MessageBox.Show("このマップには都市がありません！", "マップエラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return false;
		}
		return true;
	}
	public static void encircleSea()
	{
		// Pads 32 columns on the left and right and 16 rows on the top and bottom; a 10x8 map
		// becomes 74x40, with its old (0,0) at (32,16).
		Point offset = new Point(32, 16);
		Size tempSize = size;
		enumSquare[,] temp = map;
		
		size = new Size(size.Width + offset.X * 2, size.Height + offset.Y * 2);
		// The new array starts as all zeros, which is enumSquare.sea, so the border is sea.
		map = new enumSquare[size.Width, size.Height];

		for(int y = 0; y < tempSize.Height; y++) {
			for(int x = 0; x < tempSize.Width; x++) {
				map[offset.X + x, offset.Y + y] = temp[x, y];
			}
		}
	}
}
