// Stand-in for the HTML label of the HTML renderer the program embedded (not served by any
// registry): shows its markup as HtmlTextPainter lays it out, wrapped at its width, and scrolls
// when AutoScroll is set.
using System.Drawing;
using System.Windows.Forms;

namespace App.Settings2
{
	public class HtmlLabel : ScrollableControl
	{
		public HtmlLabel ()
		{
			SetStyle (ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// The base style sheet, added before the markup's own styles.
		/// </summary>
		public string Zx { get; set; }

		public override string Text {
			get { return base.Text; }
			set {
				base.Text = value;
				if (AutoScroll)
					AutoScrollMinSize = Size.Ceiling (A ());
				Invalidate ();
			}
		}

		/// <summary>
		/// Scrolling over the laid out text; set after the text too, so the size is taken then.
		/// </summary>
		public override bool AutoScroll {
			get { return base.AutoScroll; }
			set {
				// Setting AutoScrollMinSize turns scrolling on, so it is cleared before turning off.
				if (!value)
					AutoScrollMinSize = Size.Empty;
				base.AutoScroll = value;
				if (value)
					AutoScrollMinSize = Size.Ceiling (A ());
			}
		}

		HtmlTextPainter Layout (Graphics g, PointF location)
		{
			return HtmlTextPainter.Layout (g, Font, ClientSize.Width - Padding.Horizontal - SystemInformation.VerticalScrollBarWidth, Text, Zx, location);
		}

		/// <summary>
		/// The size of the laid out text at the label's width.
		/// </summary>
		public SizeF A ()
		{
			using (Graphics g = CreateGraphics ())
			using (HtmlTextPainter painter = Layout (g, PointF.Empty))
				return painter.f ();
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			base.OnPaint (e);
			using (HtmlTextPainter painter = Layout (e.Graphics, new PointF (Padding.Left + AutoScrollPosition.X, Padding.Top + AutoScrollPosition.Y)))
				painter.a (e.Graphics);
		}
	}
}
