using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

/// <summary>
/// マップ制御クラス。
/// </summary>
public class Map {
	// 列挙子。
	public enum enumSquare {
		// 読み込み、基本地形。
		none = -1,
		sea,
		plain,
		mountain,
		mine,
		road,
		city,
		dungeon,

		/// <summary>
		/// len counts the real terrain types. The squares array has to have exactly this many
		/// entries, in enum order.
		/// </summary>
		len																																																	// いくつの地形があるか。
	}

	/// <summary>
	/// 各マップチップの情報を記述するクラス。
	/// </summary>
	public class Square{
		public string name;
		/// <summary>
		/// This is the character written to the map file for this terrain. Each id must be unique
		/// so getType can map it back.
		/// </summary>
		public char id;
		public Color color;
		public float encounter;
		public Square(string _name, char _id, Color _color, float _encounter) {
			name = _name;
			id = _id;
			color = _color;
			encounter = _encounter;
		}
	}

	/// <summary>
	/// 色々なマップチップの情報を記述するコレクションクラスのクラス。
	/// </summary>
	public class SquareCollection {
		public Square[] data;
		public SquareCollection(Square[] _data) {
			data = _data;
		}
		public Square this[int index] {
			get {
				return data[index];
			}
		}
		public Square this[enumSquare index] {
			get {
				return data[(int)index];
			}
		}
	}

	// 定数。
	public const string ext = "ffm";
	public const string defaultName = "default." + ext;

	// 静的フィールド。
	public static string directory = Application.StartupPath + @"\..\data\map\";
	public static string name = "";
	public static string fullName = "";
	private static string filter = string.Format("save files (*.{0})|*.{0}|All files (*.*)|*.*", ext);
	public static SquareCollection squares = new SquareCollection(new Square[(int)enumSquare.len] {
		new Square("海", 'S', Color.FromArgb(32, 128, 128), 0),
		new Square("平地", 'P', Color.FromArgb(192, 255, 64), 0.25f),
		new Square("山", 'M', Color.FromArgb(96, 192, 64), 0.5f),
		new Square("鉱山", 'N', Color.FromArgb(192, 192, 192), 0.25f),
		new Square("道", 'R', Color.FromArgb(192, 160, 64), 0.1f),
		new Square("都市", 'C', Color.FromArgb(255, 255, 255), 0),
		new Square("ダンジョン", 'D', Color.FromArgb(0, 0, 0), 0.25f)
	});
	public static Size size;
	public static enumSquare[,] map;

	/// <summary>
	/// 文字に対応する地形を返す。
	/// </summary>
	public static enumSquare getType(char _c) {
		// 配列要素数。
		for(int i = 0; i < (int)enumSquare.len; i++) {
			if(_c == squares[(enumSquare)i].id) {																																			// 海 - ダンジョンまで調べる。
				return (enumSquare)i;																																										// 見つかったら返す。
			}
		}
		// An id that is not recognised becomes none (-1). Indexing squares with none would go out
		// of range.
		return enumSquare.none;																																												// 見つからないときは none を返す。
	}

	/// <summary>
	/// 指定した地形の数をカウントする。
	/// </summary>
	public static int getSquareNum(enumSquare _type) {
		int num = 0;
		for(int y = 0; y < size.Height; y++) {
			for(int x = 0; x < size.Width; x++) {
				if(map[x,y] == _type) {
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// コンストラクタ。
	/// </summary>
	public Map() {
	}

	/// <summary>
	/// マップを開く。
	/// </summary>
	public static bool open(string _fileName) {
		try {
			using(BinaryReader br = new BinaryReader(new FileStream(_fileName, FileMode.Open))) {
				// The file format is two Int32 values, width then height, followed by one char per
				// cell in row-major order (y outer, x inner).
				// Read into locals, so a file that fails partway leaves the current map as it was.
				Size _size = new Size(br.ReadInt32(), br.ReadInt32());
				enumSquare[,] _map = new enumSquare[_size.Width,_size.Height];
				for(int y = 0; y < _size.Height; y++) {
					for(int x = 0; x < _size.Width; x++) {
						_map[x,y] = getType(br.ReadChar());
					}
				}
				size = _size;
				map = _map;
			}
		} catch {
			MessageBox.Show(_fileName + " の読み込みに失敗しました！", "マップ読み込みエラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
		fullName = _fileName;
		name = _fileName.Remove(0, _fileName.LastIndexOf(@"\") + 1);
		// If a file loads but has fewer than four cities, the new map stays in memory and this
		// still returns false.
		return check();
	}
	/// <summary>
	/// ファイルを指定してマップを開く。
	/// </summary>
	public static bool open() {
		OpenFileDialog dialog = new OpenFileDialog();																													// 開くダイアログのインスタンス作成。
		// フィルタリング。
		dialog.InitialDirectory = directory;
		dialog.Filter = filter;
		if(dialog.ShowDialog() == DialogResult.OK) {																													// OK か Cancel を選択。
			if(Map.open(dialog.FileName)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// マップを保存する。
	/// </summary>
	public static bool save(string _fileName) {
		// Maps with fewer than four cities, or with a none square that has no id, are never written.
		if(!check() || 0 < getSquareNum(enumSquare.none)) {
			return false;
		}
		try {
			// This changes the process's current directory, which affects any relative paths used
			// afterwards.
			if(Directory.Exists(directory)) {
				Directory.SetCurrentDirectory(directory);
			}
			using(BinaryWriter bw = new BinaryWriter(new FileStream(_fileName, FileMode.Create))) {
				bw.Write(Map.size.Width);
				bw.Write(Map.size.Height);
				for(int y = 0; y < Map.size.Height; y++) {
					for(int x = 0; x < Map.size.Width; x++) {
						bw.Write(squares[Map.map[x,y]].id);
					}
				}
			}
			fullName = _fileName;
			name = _fileName.Remove(0, _fileName.LastIndexOf(@"\") + 1);
			return true;
		} catch {
			return false;
		}
	}
	/// <summary>
	/// ファイルを指定してマップを保存する。
	/// </summary>
	public static bool save() {
		if(Directory.Exists(directory)) {
			Directory.SetCurrentDirectory(directory);
		}
		SaveFileDialog dialog = new SaveFileDialog();																													// 保存ダイアログのインスタンス作成。
		// フィルタリング。
		dialog.InitialDirectory = directory;
		dialog.Filter = filter;
		if(name != "") {
			dialog.FileName = name;																																										// デフォルトファイル名をセット。
		} else {
			dialog.FileName = defaultName;
		}
		if(dialog.ShowDialog() == DialogResult.OK) {																													// OK か Cancel を選択。
			if(Map.save(dialog.FileName)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 入城できる都市が４つあるかを調べる。
	/// </summary>
	private static bool check() {
		int num = 0;																																																	// 都市の数。
		for(int y = 0; y < size.Height; y++) {
			for(int x = 0; x < size.Width; x++) {
				if(map[x,y] == enumSquare.city) {
					num++;
				}
			}
		}
		int shouldBe = 4;																																															// 本来あるべき数。
		if(num < shouldBe) {
			MessageBox.Show("人間、ホビット、ドワーフ、エルフの都市を作成する為に、最低 " + shouldBe + " 都市を配置して下さい。", "マップ作成エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
		return true;
	}

	/// <summary>
	/// マップ外を海で包む。
	/// </summary>
	public static void encircleSea() {
		// マップを拡大する。
		Point adjust = new Point(32,16);																																							// 調節点座標。
		Size oldSize = size;																																													// 古いサイズを保存する。
		enumSquare[,] oldMap = map;																																										// 古い Map を保存する。
		size = new Size(size.Width + adjust.X * 2, size.Height + adjust.Y * 2);																				// サイズを拡大する。
		// New cells default to enum 0, which is sea. That is what surrounds the old map after the
		// copy.
		map = new enumSquare[size.Width,size.Height];																																	// サイズに合わせて確保しなおす。
		// 古いマップに上書きする。
		for(int y = 0; y < oldSize.Height; y++) {
			for(int x = 0; x < oldSize.Width; x++) {
				map[adjust.X + x, adjust.Y + y] = oldMap[x,y];
			}
		}
	}
}
