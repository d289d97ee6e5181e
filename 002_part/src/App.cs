/*
 * Holds the program's shared constants, a shared random generator, the data folder paths and the
 * Direct3D device factory. createDevice fills windowed present parameters with a 16-bit depth
 * buffer. It then tries hardware vertex processing on adapter 0 and falls back to software vertex
 * processing. If both attempts throw, it shows a warning and returns null, so callers receive no
 * device.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

/// <summary>
/// アプリケーション共通の定数と処理。
/// </summary>
public class App {
	// 定数。
	public const string title = "Freedom Fantasy";
	public const string productKey = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";				// プロダクトキー。
	public const string monetaryUnit = "G";																// 通貨単位。
	public const int memberMax = 8;																				// メンバー最大数。

	// プロパティ。
	public static Random rand = new Random();
	public static bool registered = false;																	// ゲームメニューを有効にするためのフラグ。
	/// <summary>
	/// Evaluated from the working directory when App is first used, unlike the folders below, which
	/// use the executable's folder.
	/// </summary>
	public static string productKeyPath = Directory.GetCurrentDirectory() + "\\productKey";			// productKeyファイルのフルパス。
	/// <summary>
	/// Each folder steps up one level from the executable's folder into data; FormMapEdit loads its
	/// window icon from icoDirectory.
	/// </summary>
	public static string xFileDirectory = Application.StartupPath + @"\..\data/x/";
	public static string nameDirectory = Application.StartupPath + @"\..\data/name/";
	public static string icoDirectory = Application.StartupPath + @"\..\data/ico/";

	/// <summary>
	/// Direct3D デバイスを初期化する。
	/// </summary>
	/// <param name="_renderWindow">初期化するDirect3Dデバイスに対応するコントロール。</param>
	/// <returns>初期化済み Direct3D デバイス。</returns>
	public static Device createDevice(Control _renderWindow) {
		// Device オブジェクトを作成する前に設定しなければならないパラメータを構造体にセットする。
		PresentParameters pp = new PresentParameters();
		pp.Windowed																																														= true;						// ウィンドウモード。
		pp.SwapEffect																																													= SwapEffect.Discard;	// SwapEffectでは、最も効率のよい動作を行うDiscardを使用。
		pp.EnableAutoDepthStencil																																							= true;						// Device が自動的に管理するサーフェイスを通知。
		pp.AutoDepthStencilFormat																																							= DepthFormat.D16;				// Z 軸バッファーを使用したい場合にはフォーマットをセット。
		// Stays null unless one of the two constructors below succeeds.
		Device device = null;
		// Direct3DデバイスをHALに対して作成し、ハードウェアによる頂点演算を行うモードで初期化する。
		try {
			// Adapter 0 is the default display adapter.
			device = new Device(0, DeviceType.Hardware, _renderWindow, CreateFlags.HardwareVertexProcessing, pp);
		// ハードウェア対応処理へ失敗した場合、ソフトウェアによる頂点演算モードで初期化する。
		} catch {
			try {
				device = new Device(0, DeviceType.Hardware, _renderWindow, CreateFlags.SoftwareVertexProcessing, pp);
			} catch {
				// Reached only when both creation attempts threw, so null is returned.
				MessageBox.Show("Direct3D の初期化に失敗しました！", title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		return device;
	}
}
