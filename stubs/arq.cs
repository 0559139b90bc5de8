// Stand-in for the cell renderer of the list-view library the program embedded (not served by any
// registry): draws a cell of an owner-drawn System.Windows.Forms.ListView, its background and
// selection, then its text through the overridable DrawText methods.
using System.Drawing;
using System.Windows.Forms;

namespace Grouping.cd
{
	public class arq
	{
		/// <summary>The column of the cell being drawn.</summary>
		protected ColumnHeader acQ;

		/// <summary>The item of the cell is selected.</summary>
		protected bool acs;

		/// <summary>The renderer draws the cell's background and selection.</summary>
		protected bool acT = true;

		/// <summary>The list.</summary>
		protected ListView acu;

		/// <summary>The font of the cell.</summary>
		protected Font acr;

		Graphics graphics;
		Rectangle bounds;

		/// <summary>
		/// Draws text with GDI (TextRenderer) rather than GDI+.
		/// </summary>
		public bool UseGdiTextRendering { get; set; }

		/// <summary>
		/// Draws the cell of a DrawSubItem event.
		/// </summary>
		public void Render (DrawListViewSubItemEventArgs e)
		{
			graphics = e.Graphics;
			bounds = e.Bounds;
			acQ = e.Header;
			acu = e.Item.ListView;
			acr = e.SubItem != null ? e.SubItem.Font : e.Item.Font;
			acs = e.Item.Selected;
			if (acT) {
				using (var brush = new SolidBrush (acu.BackColor))
					graphics.FillRectangle (brush, bounds);
				if (acs && acu.FullRowSelect)
					n ();
			}
			string text = e.SubItem != null ? e.SubItem.Text : e.Item.Text;
			if (UseGdiTextRendering) {
				DrawTextGdi (graphics, bounds, text);
				if (acs)
					DrawGdiTextHighlighting (graphics, bounds, text);
			} else {
				DrawTextGdiPlus (graphics, bounds, text);
				if (acs)
					DrawGdiPlusTextHighlighting (graphics, bounds, text);
			}
		}

		/// <summary>
		/// Fills the cell with the selection colour.
		/// </summary>
		protected void n ()
		{
			using (var brush = new SolidBrush (Color.FromArgb (96, SystemColors.Highlight)))
				graphics.FillRectangle (brush, bounds);
		}

		protected virtual void DrawTextGdi (Graphics g, Rectangle r, string txt)
		{
			TextRenderer.DrawText (g, txt, acr, r, acu.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}

		protected virtual void DrawGdiTextHighlighting (Graphics g, Rectangle r, string txt)
		{
		}

		protected virtual void DrawTextGdiPlus (Graphics g, Rectangle r, string txt)
		{
			using (var brush = new SolidBrush (acu.ForeColor))
				g.DrawString (txt, acr, brush, r);
		}

		protected virtual void DrawGdiPlusTextHighlighting (Graphics g, Rectangle r, string txt)
		{
		}
	}
}
