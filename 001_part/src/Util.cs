/// <summary>
/// Turns numbers into display text. percentToRank grades a percentage: 0 gives "-", negatives get a
/// leading "-", and the grades are S from 90, A from 80, B from 60, C from 40, D from 20 and E
/// above 0, so -85 gives "-A". lToString groups digits by 万, 億 and 兆 and pads lower groups to four
/// digits, so 123456789 gives 1億2345万6789; values under 10000 are right-aligned to width 4.
/// rateToAdjective maps a magnitude to an intensity word, which is empty for 0 and for 0.25 up to
/// 0.5.
/// </summary>
public class Util
{
	public static string percentToRank(float _percent)
	{
		float p = _percent;
		if (p == 0) {
			return "-";
		}
		string buffer = "";
		if (p < 0) {
			buffer = "-";
			p *= -1;
		}
		if (90 <= p) {
			buffer += "S";
		} else if (80 <= p) {
			buffer += "A";
		} else if (60 <= p) {
			buffer += "B";
		} else if (40 <= p) {
			buffer += "C";
		} else if (20 <= p) {
			buffer += "D";
		} else if (0 < p) {
			buffer += "E";
		}
		return buffer;
	}
	public static string lToString(long _l)
	{
		string str = "";
		if (_l < 0)
		{
			str += "-";
			_l *= -1;
		}

		if (1000000000000 <= _l){
			str += string.Format("{0}兆", _l / 1000000000000);
			str += string.Format("{0:d4}億", _l / 100000000 % 10000);
			str += string.Format("{0:d4}万", _l / 10000 % 10000);
			str += string.Format("{0:d4}", _l % 10000);
		} else if (100000000 <= _l) {
			str += string.Format("{0}億", _l / 100000000);
			str += string.Format("{0:d4}万", _l / 10000 % 10000);
			str += string.Format("{0:d4}", _l % 10000);
		} else if (10000 <= _l){
			str += string.Format("{0}万", _l / 10000 % 10000);
			str += string.Format("{0:d4}", _l % 10000);
		} else {
			str += string.Format("{0,4}", _l % 10000);
		}

		return str;
	}
	public static string rateToAdjective(float _f)
	{
		if (_f < 0) {
			_f *= -1;
		}
		if (_f == 0) {
			return "";
		} else if (_f < 0.1f) {
			return "僅かに";
		} else if (_f < 0.25f) {
			return "少し";
		} else if (_f < 0.5f) {
			return "";
		} else if (_f < 0.75) {
			return "かなり";
		} else {
			return "急激に";
		}
	}
}
