// Stand-in for the CSS lengths of the HTML renderer the program embedded (not served by any
// registry): a number with a unit, px, em or %.
using System.Globalization;
using System.Text.RegularExpressions;

namespace App.Settings2
{
	internal enum CssUnit
	{
		None, Pixels, Ems, Percent
	}

	internal class CssLength
	{
		readonly double number;
		readonly CssUnit unit;

		public CssLength (string text)
		{
			Match m = Regex.Match (text ?? string.Empty, @"^\s*(-?[\d.]+)\s*(px|em|%)?\s*$");
			if (m.Success) {
				number = double.Parse (m.Groups [1].Value, CultureInfo.InvariantCulture);
				unit = m.Groups [2].Value == "em" ? CssUnit.Ems : m.Groups [2].Value == "%" ? CssUnit.Percent : CssUnit.Pixels;
			}
		}

		public double GetNumber () { return number; }
		public CssUnit GetUnit () { return unit; }
	}

	internal static class WidthResolver
	{
		/// <summary>A length in px; a percentage is of the given width, an em of the font size.</summary>
		public static double ParseLength (string length, double width, ElementBox box, bool fontAdjust)
		{
			var css = new CssLength (length);
			switch (css.GetUnit ()) {
			case CssUnit.Percent: return width * css.GetNumber () / 100;
			case CssUnit.Ems: return css.GetNumber () * box.Bc ().Size;
			default: return css.GetNumber ();
			}
		}
	}
}
