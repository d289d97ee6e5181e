/*
 * Loads the male and female name lists into the static data array and hands out random names from
 * them. The constructor must run before either getRandName overload, since both index data
 * directly. createNameData is a separate helper that splits a combined source list into the two
 * files the constructor reads.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// 名前データ
/// </summary>
public class NameData {
	/*
	 * static
	 */

					// 名前データ
	public static string[][]	data;
						
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public NameData()
	{
		// Sized by Character.sexType.len and indexed by sexType values, with one array per sex.
		data = new string[(int)Character.sexType.len][];

		// 名前データ読み込みディレクトリへ移動
		System.IO.Directory.SetCurrentDirectory(App.nameDirectory);

		// 男性
		{
			// ファイル終わりまでループして行数を取得
			StreamReader reader = new StreamReader("male.txt");
			int lines = 0;
			string line;
			// Counting stops at the first empty line, and the second pass reads exactly that many
			// lines, so anything after a blank line is never loaded.
			while ((line = reader.ReadLine()) != null && line != "") {
				lines++;
			}
			reader.Close();

			// 名前配列を用意
			data[(int)Character.sexType.male] = new string[lines];

			// 名前読み込み
			reader = new StreamReader("male.txt");
			for (int i = 0; i < data[(int)Character.sexType.male].Length; i++) {
				data[(int)Character.sexType.male][i] = reader.ReadLine();
			}
			reader.Close();
		}

		// 女性
		{
			// ファイル終わりまでループして行数を取得
			StreamReader reader = new StreamReader("female.txt");
			int lines = 0;
			string line;
			while ((line = reader.ReadLine()) != null && line != "") {
				lines++;
			}
			reader.Close();

			// 名前配列を用意
			data[(int)Character.sexType.female] = new string[lines];

			// 名前読み込み
			reader = new StreamReader("female.txt");
			for (int i = 0; i < data[(int)Character.sexType.female].Length; i++) {
				data[(int)Character.sexType.female][i] = reader.ReadLine();
			}
			reader.Close();
		}
	}

	/*
	 * static function
	 */

	/// <summary>
	/// 名前データ生成ユーティリティ関数
	/// </summary>
	public static void createNameData()
	{
		// 元データ読み込み
		StreamReader nameIn = new StreamReader(
			Application.StartupPath + @"\..\..\name.txt", Encoding.Default);

		// 男名前のファイル出力
		StreamWriter nameMaleOut = new StreamWriter(
			Application.StartupPath + @"\..\..\name\male.txt");

		// 女名前のファイル出力
		StreamWriter nameFemaleOut = new StreamWriter(
			Application.StartupPath + @"\..\..\name\female.txt");

		// 元データを一行ずつ読み込む
		string str;
		while ((str = nameIn.ReadLine()) != null) {

			// 空の行はスルー
			if (str == "") continue;

			// セパレータ「／」が含まれていなければスルー
			if (str.IndexOf("／") < 0) continue;

			// 性別の判定
			if (str.IndexOf("♂") >= 0 || str.IndexOf("♀") >= 0) {

				// 記号に応じてファイルを吐き出し
				// 「／」で分割し、名前と読みを分けて、名前だけ吐き出す

				// 男名前の出力
				if ( 0 <= str.IndexOf("♂") ) {
					string[] name = new string[2];

					// Splitting with a limit of 2 keeps only the text before the first ／, and a
					// line holding both ♂ and ♀ is written to both files.
					name = str.Split("／".ToCharArray(), 2);
					nameMaleOut.WriteLine(name[0]);
				}
				// 女名前の出力
				if ( 0 <= str.IndexOf("♀") ) {
					string[] name = new string[2];

					name = str.Split("／".ToCharArray(), 2);
					nameFemaleOut.WriteLine(name[0]);
				}
			}
		}

		// ファイル閉じる
		nameIn.Close();
		// The writers are closed so their buffered lines reach the files before the completion
		// message is shown.
		nameMaleOut.Close();
		nameFemaleOut.Close();

		// 処理完了のお知らせ
		MessageBox.Show("名前データ作成完了！", "createNameData");
	}

	/// <summary>
	/// ランダムな名前の取得
	/// </summary>
	/// <returns>名前</returns>
	public static string getRandName()
	{
		// 名前データの数の中から生成
		int n = App.rand.Next(data[0].Length + data[1].Length);

		// nが男名前配列のサイズより小さかった場合は男名前、大きかった場合は女名前
		if (n < data[0].Length) {
			// n is drawn over both lists combined, so each name is equally likely: with 300
			// entries at index 0 and 200 at index 1, n = 350 returns data[1][50].
			return data[0][n];
		}
		else {
			return data[1][n - data[0].Length];
		}
	}

	/// <summary>
	/// 性別を指定してランダムな名前の取得
	/// </summary>
	/// <param name="_sex">性別</param>
	/// <returns>名前</returns>
	public static string getRandName(Character.sexType _sex)
	{
		return data[(int)_sex]
			[App.rand.Next(data[(int)_sex].Length)];
	}
}
