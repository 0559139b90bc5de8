// Stand-in for the status label of the HTML renderer the program embedded (not served by any
// registry): shows its markup as HtmlTextPainter lays it out, wrapped at its width; with Zn set its
// height follows the text.
using System.Drawing;
using System.Windows.Forms;

namespace App.Settings2
{
	public class StatusLabel : Control
	{
		public StatusLabel ()
		{
			SetStyle (ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// The height follows the text, at the current width.
		/// </summary>
		public bool Zn { get; set; }

		/// <summary>
		/// The base style sheet, added before the markup's own styles.
		/// </summary>
		public string Zm { get; set; }

		public override bool AutoSize { get; set; }

		public override string Text {
			get { return base.Text; }
			set {
				// The height is set before TextChanged, so its handlers see the new size.
				if (Zn)
					Height = (int) System.Math.Ceiling (Measure (value).Height);
				base.Text = value;
				Invalidate ();
			}
		}

		HtmlTextPainter Layout (Graphics g, string text)
		{
			return HtmlTextPainter.Layout (g, Font, Width, text, Zm, PointF.Empty);
		}

		SizeF Measure (string text)
		{
			using (Graphics g = CreateGraphics ())
			using (HtmlTextPainter painter = Layout (g, text))
				return painter.f ();
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			base.OnPaint (e);
			using (HtmlTextPainter painter = Layout (e.Graphics, Text))
				painter.a (e.Graphics);
		}
	}
}
