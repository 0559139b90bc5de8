// Stand-in for the painting helpers of the HTML renderer the program embedded (not served by any
// registry): the drawing surface as an interface, brushes, and the few helpers the boxes call.
using System.Drawing;
using System.Windows.Forms;

namespace App.Settings2
{
	/// <summary>The surface boxes paint on.</summary>
	internal interface IPaintContext
	{
		BorderEdges GetSolidBrush (string color);
		Pen GetPen (string color);
		void FillRectangle (BorderEdges brush, double x, double y, double width, double height);
		void DrawRectangle (Pen pen, double x, double y, double width, double height);
		void DrawImage (ImageSource image, BoundsRect target);
		void DrawImage (ImageSource image, BoundsRect target, BoundsRect source);
		void PopClip ();
		AvailableSpace MeasureString (string text, Font font);
	}

	/// <summary>A brush.</summary>
	internal class BorderEdges
	{
		public BorderEdges (Brush brush)
		{
			Brush = brush;
		}

		public Brush Brush { get; private set; }
	}

	internal enum BorderSide
	{
		Top, Left, Right, Bottom
	}

	internal static class BorderPainter
	{
		/// <summary>Fills the strip of one side as wide as the box's border there.</summary>
		public static void DrawBorder (BorderSide side, IPaintContext g, ElementBox box, BorderEdges brush, BoundsRect rect)
		{
			switch (side) {
			case BorderSide.Top: g.FillRectangle (brush, rect.GetX (), rect.GetY (), rect.GetWidth (), box.GetBorderTopWidth ()); break;
			case BorderSide.Bottom: g.FillRectangle (brush, rect.GetX (), rect.GetY () + rect.GetHeight () - box.GetBorderBottomWidth (), rect.GetWidth (), box.GetBorderBottomWidth ()); break;
			case BorderSide.Left: g.FillRectangle (brush, rect.GetX (), rect.GetY (), box.GetBorderLeftWidth (), rect.GetHeight ()); break;
			case BorderSide.Right: g.FillRectangle (brush, rect.GetX () + rect.GetWidth () - box.GetBorderRightWidth (), rect.GetY (), box.GetBorderRightWidth (), rect.GetHeight ()); break;
			}
		}

		public static void DrawBoxBorders (IPaintContext g, ElementBox box, BoundsRect rect, bool isFirst, bool isLast)
		{
			DrawBorder (BorderSide.Top, g, box, g.GetSolidBrush (box.GetBorderTopColor ()), rect);
			DrawBorder (BorderSide.Bottom, g, box, g.GetSolidBrush (box.GetBorderBottomColor ()), rect);
			if (isFirst)
				DrawBorder (BorderSide.Left, g, box, g.GetSolidBrush (box.GetBorderLeftColor ()), rect);
			if (isLast)
				DrawBorder (BorderSide.Right, g, box, g.GetSolidBrush (box.GetBorderRightColor ()), rect);
		}
	}

	internal static class PaintHelper
	{
		public static bool IsColorVisible (string color)
		{
			return !string.IsNullOrEmpty (color) && color != "transparent";
		}

		/// <summary>The stand-in never clips, so it pushes no clip and returns false.</summary>
		public static bool ClipByOverflow (IPaintContext g, ElementBox box)
		{
			return false;
		}

		public static void DrawErrorIcon (IPaintContext g, HtmlContainer container, BoundsRect rect)
		{
			g.DrawRectangle (g.GetPen ("red"), rect.GetX () + 2, rect.GetY () + 2, 16, 16);
		}

		public static void DrawLoadingIcon (IPaintContext g, HtmlContainer container, BoundsRect rect)
		{
			g.DrawRectangle (g.GetPen (BackgroundColor.GetLightGray ()), rect.GetX () + 2, rect.GetY () + 2, 16, 16);
		}
	}

	internal static class BackgroundColor
	{
		public static string GetLightGray () { return "lightgray"; }
	}
}
