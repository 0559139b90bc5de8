using System;
using System.Linq;
using System.Windows.Forms;
using App.Hierarchy;

namespace Program.Tests
{
	/// <summary>
	/// Finding and working the controls of the windows, as a user would.
	/// </summary>
	static class Gui
	{
		public static T Find<T> (Control parent, Func<T, bool> match) where T: Control
		{
			foreach (Control c in parent.Controls) {
				if (c is T && match ((T) c))
					return (T) c;
				T found = Find (c, match);
				if (found != null)
					return found;
			}
			return null;
		}
		
		/// <summary>
		/// The button with the text, on the page that is brought to the front; null when it is
		/// not shown.
		/// </summary>
		public static Button ButtonOf (Control parent, string text)
		{
			Button button = Find<Button> (parent, b => b.Text == text);
			for (Control c = button; c != null; c = c.Parent) {
				if (c is TabPage)
					((TabControl) c.Parent).SelectedTab = (TabPage) c;
			}
			return button != null && button.Visible ? button : null;
		}
		
		/// <summary>
		/// Selects the items of a page whose text names the add-in.
		/// </summary>
		public static void Select (Form window, string page, string name)
		{
			TabControl tabs = Find<TabControl> (window, t => true);
			tabs.SelectedTab = tabs.TabPages [page];
			ListView list = Find<ListView> (tabs.TabPages [page], l => true);
			foreach (ListViewItem item in list.Items)
				item.Selected = item.Text.Contains ("<b>" + name + "</b>");
		}
		
		/// <summary>
		/// Clicks the button and answers the InstallDialog that it opens: answer gets its text and
		/// returns the button to press (null to wait for the dialog to close itself).
		/// </summary>
		public static void ClickAndAnswer (Button button, Func<string, string> answer)
		{
			var timer = new Timer { Interval = 50 };
			bool answered = false;
			timer.Tick += (s, e) => {
				InstallDialog dialog = Application.OpenForms.OfType<InstallDialog> ().FirstOrDefault ();
				if (dialog == null || !dialog.Visible || answered)
					return;
				string text = Find<Control> (dialog, c => c.Name == "labelInfo").Text;
				string press = answer (text);
				answered = press != null;
				if (press != null)
					ButtonOf (dialog, press).PerformClick ();
			};
			timer.Start ();
			try {
				button.PerformClick ();
			} finally {
				timer.Dispose ();
			}
		}
		
		/// <summary>
		/// Clicks the button and hands the modal dialog of type T that it opens to handle, until
		/// handle returns true.
		/// </summary>
		public static void ClickAndHandle<T> (Button button, Func<T, bool> handle) where T: Form
		{
			var timer = new Timer { Interval = 50 };
			bool done = false;
			timer.Tick += (s, e) => {
				T dialog = Application.OpenForms.OfType<T> ().FirstOrDefault (d => d.Visible);
				if (dialog != null && !done)
					done = handle (dialog);
			};
			timer.Start ();
			try {
				button.PerformClick ();
			} finally {
				timer.Dispose ();
			}
		}
	}
}
