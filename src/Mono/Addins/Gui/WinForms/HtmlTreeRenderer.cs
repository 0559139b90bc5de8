/*
 * Cell renderer deriving from arq that draws cell text as HTML: the GDI and GDI+ text paths both
 * call DrawHtmlText and differ only in the flag passed, and both highlighting overrides draw
 * nothing.
 */
namespace Mono.Addins.Gui.WinForms
{
	using System;
	using System.Drawing;
	using Grouping.cd;
	using App.Settings2;

	public class HtmlTreeRenderer : arq
	{
		const int TextMargin = 3;

		bool IsFirstColumn ()
		{
			return acQ != null && acQ.Index == 0;
		}

		protected override void DrawTextGdi (Graphics g, Rectangle r, string txt)
		{
			DrawHtmlText (g, r, txt, false);
		}

		protected override void DrawGdiTextHighlighting (Graphics g, Rectangle r, string txt)
		{
		}

		protected override void DrawTextGdiPlus (Graphics g, Rectangle r, string txt)
		{
			DrawHtmlText (g, r, txt, true);
		}

		protected override void DrawGdiPlusTextHighlighting (Graphics g, Rectangle r, string txt)
		{
		}

		void DrawHtmlText (Graphics graphics, Rectangle bounds, string text, bool useGdiPlus)
		{
			if (acs && acT && IsFirstColumn () && !acu.FullRowSelect)
			{
				n ();
			}
           
            using(var painter = new HtmlTextPainter ()) 
            {
                painter.A (acr.FontFamily.Name);
                painter.A ((double)acr.SizeInPoints);
                painter.A (useGdiPlus);
				painter.A (new SizeF (0, 0));
				// Trailing newlines, tabs and spaces are trimmed, and the span's pre-line style
				// keeps the remaining line breaks.
				painter.A (string.Format ("<span>{0}</span>", text.TrimEnd ('\n', '\t', ' ')), CssHelper.A("span { white-space: pre-line }", true));
                painter.A (graphics);
                // X is 3 pixels inside bounds, and Y places the height from painter.f() midway in
                // bounds; a bounds height of 20 and a height of 14 give Y + 3.
                painter.A (new PointF (bounds.Location.X + TextMargin, bounds.Location.Y + (bounds.Size.Height - painter.f ().Height) / 2));
                painter.A (graphics);
                painter.a (graphics);
            }
        }
	}
}
