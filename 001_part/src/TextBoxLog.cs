using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// The log text is static and saved with the game, so it survives reloads and new text boxes.
/// </summary>
public class TextBoxLog : TextBox
{
	public static string log = "";

	public TextBoxLog()
	{
		Location = new Point(512, 480);
		Size = new Size(496, 244);
		Multiline = true;
		ReadOnly = true;
		ForeColor = Color.White;
		BackColor = Color.Black;
		ScrollBars = ScrollBars.Vertical;
		Text = log;
	}

	/// <summary>
	/// Adds text without a line break and scrolls to the end.
	/// </summary>
	public static void write(string _str)
	{
		log += _str;
		// Before the views are built (a game being opened or reborn), the text waits in log.
		if (FormBase.textBoxLog == null) return;
		FormBase.textBoxLog.Text = log;
		FormBase.textBoxLog.SelectionStart = FormBase.textBoxLog.Text.Length;
		FormBase.textBoxLog.ScrollToCaret();
	}

	public static void writeLine(string _str)
	{
		// The line break goes before the text, so writing to an empty log starts with a blank
		// line.
		write("\r\n" + _str);
	}
}
