using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// Helpers shared by the add-in manager's windows.
	/// </summary>
	public static class Services
	{
		static Icon defaultFormIcon;
		
		/// <summary>
		/// The icon a form has until one is set.
		/// </summary>
		public static Icon DefaultFormIcon {
			get {
				if (defaultFormIcon == null) {
					using (var form = new Form ())
						defaultFormIcon = form.Icon;
				}
				return defaultFormIcon;
			}
		}
		
		public static Icon CreateIcon (Image image)
		{
			using (var bitmap = new Bitmap (image))
				return Icon.FromHandle (bitmap.GetHicon ());
		}
		
		/// <summary>
		/// A null icon leaves the form's icon as it is.
		/// </summary>
		public static void SetIcon (Form form, Icon icon)
		{
			if (icon != null)
				form.Icon = icon;
		}
		
		/// <summary>
		/// Markup for the HTML labels: line breaks become &lt;br&gt;, so the text wraps at the
		/// label's width and keeps its own lines.
		/// </summary>
		public static string FormatWordWrap (string text)
		{
			return (text ?? string.Empty).Replace ("\r\n", "\n").Replace ("\n", "<br>");
		}
		
		public static bool AskQuestion (string question, string caption)
		{
			return MessageBox.Show (question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}
		
		/// <summary>
		/// Runs the action on a worker thread and returns when it ends, while the windows keep
		/// handling their messages.
		/// </summary>
		public static void RunAndWait (Action action)
		{
			var thread = new Thread (() => action ()) { IsBackground = true };
			thread.Start ();
			while (!thread.Join (20))
				Application.DoEvents ();
		}
		
		/// <summary>
		/// Shows the message and the error; with details, the whole exception text too.
		/// </summary>
		public static void ShowError (Exception error, string message, IWin32Window owner, bool details)
		{
			string text = message ?? GuiResources.UnknownErrorOccurred;
			if (error != null)
				text += Environment.NewLine + Environment.NewLine + (details ? error.ToString () : error.Message);
			MessageBox.Show (owner, text, GuiResources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		
		public static Image ScaleImage (Image image, int width, int height)
		{
			var result = new Bitmap (width, height);
			using (Graphics g = Graphics.FromImage (result)) {
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage (image, 0, 0, width, height);
			}
			return result;
		}
		
		/// <summary>
		/// A copy that does not depend on the stream the image was read from.
		/// </summary>
		public static Image CopyImage (Image image)
		{
			return new Bitmap (image);
		}
	}
}
