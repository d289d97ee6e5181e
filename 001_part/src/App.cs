/*
 * Holds the state and settings shared across the program: one random generator, the registration
 * flag, and the paths to the product key file and the data folders. It also holds fixed text, the
 * party size limit and the Direct3D device setup used by render windows. Every member is static,
 * so all callers share the same values.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

public class App {

  //####################################################################################################
  //●フィールド

  //────────────────────────────────────────
  //○

  //乱数ジェネレーター
  public static Random rand = new Random();

  //----------

  //プロダクトキー登録フラグ
  public static bool registered = false;

  //プロダクトキーパス
  public static String productKeyPath = Directory.GetCurrentDirectory() + @"\productKey";

  //----------

  //Xファイルディレクトリー
  public static String xFileDirectory = Application.StartupPath + @"\..\data/x/";

  //名前データディレクトリー
  public static String nameDirectory = Application.StartupPath + @"\..\data/name/";

  //アイコンディレクトリー
  public static String icoDirectory = Application.StartupPath + @"\..\data/ico/";

  //####################################################################################################
  //●定数

  //────────────────────────────────────────
  //○

  //ゲーム名
  public const String title = "Freedom Fantasy";

  //製品コード
  public const String productKey = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";

  //通貨記号
  public const String monetaryUnit = "G";

  //メンバー最大数
  public const int memberMax = 8;

  //####################################################################################################
  //★DeviceCreate

  public static Device createDevice(Control _renderWindow) {

    //PresentParameters生成
    PresentParameters presentParameters = new PresentParameters();
    // Windowed presentation with a discarded back buffer and an automatically created 16-bit depth
    // buffer, which depth-tested 3D drawing needs.
    presentParameters.Windowed = true;
    presentParameters.SwapEffect = SwapEffect.Discard;
    presentParameters.EnableAutoDepthStencil = true;
    presentParameters.AutoDepthStencilFormat = DepthFormat.D16;

    //Deviceを作成
    Device device = null;
    try {
      // Hardware vertex processing is tried first; if the constructor throws, the same parameters
      // are retried with software vertex processing.
      device = new Device(0, DeviceType.Hardware, _renderWindow, CreateFlags.HardwareVertexProcessing, new PresentParameters[] {presentParameters});
    }catch{
      try {
        device = new Device(0, DeviceType.Hardware, _renderWindow, CreateFlags.SoftwareVertexProcessing, new PresentParameters[] {presentParameters});
      }catch{
        // When both attempts throw, only a warning is shown and device stays null, so callers must
        // check the returned device for null.
        MessageBox.Show("Direct3D の初期化に失敗しました！", title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }
    return(device);
  }
}
