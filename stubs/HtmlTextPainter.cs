// Stand-in for the HTML renderer the program embedded (not served by any registry): it is not a
// renderer. It lays out the text of its markup with its line breaks (<br>, and "\n" under
// "white-space: pre-line"), <b> in bold and <span style="color: X"> in colour, wraps words at the
// maximum width and paints them. No other tags or CSS.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace App.Settings2
{
	public class HtmlTextPainter : IDisposable
	{
		class Word
		{
			public string Text;
			public bool Bold;
			public Color Color;
			public bool Break;
			public RectangleF Bounds;
		}

		string family = SystemFonts.DefaultFont.FontFamily.Name;
		double size = SystemFonts.DefaultFont.SizeInPoints;
		bool gdiPlus;
		SizeF maxSize;
		PointF location;
		SizeF actualSize;
		readonly List<Word> words = new List<Word> ();
		Font regular, bold;

		/// <summary>
		/// A painter with the markup laid out in the font, at most maxWidth wide.
		/// </summary>
		public static HtmlTextPainter Layout (Graphics g, Font font, float maxWidth, string html, string css, PointF location)
		{
			var painter = new HtmlTextPainter ();
			painter.A (font.FontFamily.Name);
			painter.A ((double) font.SizeInPoints);
			painter.A (false);
			painter.A (new SizeF (maxWidth, 0));
			painter.A (html, css);
			painter.A (location);
			painter.A (g);
			return painter;
		}

		/// <summary>The font family.</summary>
		public void A (string fontFamily)
		{
			family = fontFamily;
		}

		/// <summary>The font size in points.</summary>
		public void A (double fontSize)
		{
			size = fontSize;
		}

		/// <summary>Draws with GDI+ (Graphics.DrawString) instead of GDI (TextRenderer).</summary>
		public void A (bool useGdiPlus)
		{
			gdiPlus = useGdiPlus;
		}

		/// <summary>The largest size; a zero width does not wrap.</summary>
		public void A (SizeF max)
		{
			maxSize = max;
		}

		/// <summary>Where the text is painted.</summary>
		public void A (PointF point)
		{
			location = point;
		}

		/// <summary>The markup and its style sheet (see CssHelper).</summary>
		public void A (string html, string css)
		{
			words.Clear ();
			bool preLine = css != null && Regex.IsMatch (css, @"white-space\s*:\s*pre-line");
			var boldStack = new Stack<bool> ();
			var colorStack = new Stack<Color> ();
			bool isBold = false;
			Color color = Color.Black;
			foreach (Match m in Regex.Matches (html ?? string.Empty, @"<(/?)(\w+)([^>]*)>|([^<]+)")) {
				if (m.Groups [4].Success) {
					string text = WebUtility.HtmlDecode (m.Groups [4].Value);
					string[] lines = preLine ? text.Split ('\n') : new [] { text.Replace ('\n', ' ') };
					for (int i = 0; i < lines.Length; i++) {
						if (i > 0)
							words.Add (new Word { Break = true });
						foreach (Match w in Regex.Matches (lines [i], @"\S+\s*|\s+"))
							words.Add (new Word { Text = w.Value, Bold = isBold, Color = color });
					}
					continue;
				}
				string tag = m.Groups [2].Value.ToLowerInvariant ();
				bool closing = m.Groups [1].Value == "/";
				if (tag == "br")
					words.Add (new Word { Break = true });
				else if (tag == "b" || tag == "strong") {
					if (closing)
						isBold = boldStack.Count > 0 ? boldStack.Pop () : false;
					else {
						boldStack.Push (isBold);
						isBold = true;
					}
				} else if (tag == "span" || tag == "font") {
					if (closing)
						color = colorStack.Count > 0 ? colorStack.Pop () : Color.Black;
					else {
						colorStack.Push (color);
						Match c = Regex.Match (m.Groups [3].Value, @"color\s*[:=]\s*[""']?\s*([#\w]+)");
						if (c.Success)
							color = ColorTranslator.FromHtml (c.Groups [1].Value);
					}
				}
			}
		}

		/// <summary>Lays the text out.</summary>
		public void A (Graphics g)
		{
			CreateFonts ();
			float x = 0, y = 0, lineHeight = regular.GetHeight (g), width = 0;
			foreach (Word w in words) {
				if (w.Break) {
					x = 0;
					y += lineHeight;
					continue;
				}
				SizeF s = Measure (g, w.Text, w.Bold ? bold : regular);
				if (x > 0 && maxSize.Width > 0 && x + Measure (g, w.Text.TrimEnd (), w.Bold ? bold : regular).Width > maxSize.Width) {
					x = 0;
					y += lineHeight;
				}
				w.Bounds = new RectangleF (location.X + x, location.Y + y, s.Width, lineHeight);
				x += s.Width;
				width = Math.Max (width, x);
			}
			actualSize = new SizeF (width, words.Count == 0 ? 0 : y + lineHeight);
		}

		/// <summary>The size of the laid out text.</summary>
		public SizeF f ()
		{
			return actualSize;
		}

		/// <summary>Paints the laid out text.</summary>
		public void a (Graphics g)
		{
			CreateFonts ();
			foreach (Word w in words) {
				if (w.Break)
					continue;
				Font font = w.Bold ? bold : regular;
				if (gdiPlus) {
					using (var brush = new SolidBrush (w.Color))
						g.DrawString (w.Text, font, brush, w.Bounds.Location, StringFormat.GenericTypographic);
				} else
					TextRenderer.DrawText (g, w.Text, font, Point.Round (w.Bounds.Location), w.Color, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
			}
		}

		/// <summary>
		/// The size of the text with its trailing spaces, which the measuring calls leave out.
		/// </summary>
		SizeF Measure (Graphics g, string text, Font font)
		{
			string trimmed = text.TrimEnd ();
			SizeF size = MeasureText (g, trimmed.Length == 0 ? "x" : trimmed, font);
			float space = MeasureText (g, "x x", font).Width - MeasureText (g, "xx", font).Width;
			float width = (trimmed.Length == 0 ? 0 : size.Width) + (text.Length - trimmed.Length) * space;
			return new SizeF (width, size.Height);
		}

		SizeF MeasureText (Graphics g, string text, Font font)
		{
			if (gdiPlus)
				return g.MeasureString (text, font, PointF.Empty, StringFormat.GenericTypographic);
			return TextRenderer.MeasureText (g, text, font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
		}

		void CreateFonts ()
		{
			if (regular == null) {
				regular = new Font (family, (float) size);
				bold = new Font (regular, FontStyle.Bold);
			}
		}

		public void Dispose ()
		{
			if (regular != null) {
				regular.Dispose ();
				bold.Dispose ();
			}
		}
	}
}
