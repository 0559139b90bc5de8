using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// A panel under a header button that shows or hides its contents: collapsed it is as high as
	/// the header, expanded as ExpandedHeight.
	/// </summary>
	public class ExpandCollapsePanel : Panel
	{
		readonly Button header = new Button { Dock = DockStyle.Top, FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, Height = 24 };
		bool isExpanded = true;
		int expandedHeight = 150;
		
		public ExpandCollapsePanel ()
		{
			header.FlatAppearance.BorderSize = 0;
			header.Click += (s, e) => IsExpanded = !IsExpanded;
			Controls.Add (header);
			UpdateHeader ();
		}
		
		public event EventHandler<ExpandCollapseEventArgs> ExpandCollapse;
		
		[Browsable (true), EditorBrowsable (EditorBrowsableState.Always)]
		public override string Text {
			get { return base.Text; }
			set {
				base.Text = value;
				UpdateHeader ();
			}
		}
		
		public bool IsExpanded {
			get { return isExpanded; }
			set {
				isExpanded = value;
				foreach (Control c in Controls) {
					if (c != header)
						c.Visible = value;
				}
				Height = value ? ExpandedHeight : CollapsedHeight;
				UpdateHeader ();
				if (ExpandCollapse != null)
					ExpandCollapse (this, new ExpandCollapseEventArgs (value));
			}
		}
		
		public int CollapsedHeight {
			get { return header.Height; }
		}
		
		public int ExpandedHeight {
			get { return expandedHeight; }
			set {
				expandedHeight = value;
				if (isExpanded)
					Height = value;
			}
		}
		
		void UpdateHeader ()
		{
			header.Text = (isExpanded ? "\u25BE " : "\u25B8 ") + Text;
		}
		
		protected override void OnControlAdded (ControlEventArgs e)
		{
			base.OnControlAdded (e);
			// Docked contents go below the header, which stays at the top.
			header.SendToBack ();
			e.Control.Visible = e.Control == header || isExpanded;
		}
	}
}
