using System;
using System.Drawing;
using System.Windows.Forms;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// A view of labelled fields that builds its connection settings from them. The host admits
	/// the view when they can be built; otherwise the view shows why not.
	/// </summary>
	public abstract class BaseRepoConnectionView : UserControl, IRepoConnectionView
	{
		internal readonly FieldTable Fields;
		readonly Label error = new Label { Dock = DockStyle.Top, AutoSize = true, ForeColor = Color.Firebrick, Name = "error" };
		IHostRepoConnectionView host;
		
		protected BaseRepoConnectionView ()
		{
			Fields = new FieldTable ((s, e) => Check ());
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			MinimumSize = new Size (550, 0);
			Controls.Add (error);
			Controls.Add (Fields);
		}
		
		public IHostRepoConnectionView Host {
			get { return host; }
			set {
				host = value;
				Check ();
			}
		}
		
		public ConnectionSettings ConnectionSettings {
			get { return BuildSettings (); }
			set { FillFields (value); }
		}
		
		/// <summary>
		/// The settings of the fields; ArgumentException or UriFormatException when they are not
		/// right.
		/// </summary>
		protected abstract ConnectionSettings BuildSettings ();
		
		protected abstract void FillFields (ConnectionSettings settings);
		
		void Check ()
		{
			bool admit;
			try {
				BuildSettings ();
				error.Text = string.Empty;
				admit = true;
			} catch (Exception ex) when (ex is ArgumentException || ex is UriFormatException) {
				error.Text = ex.Message;
				admit = false;
			}
			if (host != null)
				host.Admit (admit);
		}
		
		/// <summary>
		/// Null for an empty field.
		/// </summary>
		protected internal static string Value (Control field)
		{
			return field.Text.Trim ().Length == 0 ? null : field.Text.Trim ();
		}
		
		/// <summary>
		/// The value as a parameter of a URL's query: escaped, with its '/' kept as it is.
		/// </summary>
		protected static string QueryValue (Control field)
		{
			return Value (field) == null ? null : Uri.EscapeDataString (Value (field)).Replace ("%2F", "/");
		}
		
		protected static int? Number (Control field)
		{
			int value;
			if (Value (field) == null)
				return null;
			if (!int.TryParse (field.Text.Trim (), out value))
				throw new ArgumentException (field.Text);
			return value;
		}
		
		/// <summary>
		/// The password as the settings keep it.
		/// </summary>
		protected static string Password (Control field)
		{
			return CryptoUtils.Encrypt (Value (field));
		}
	}
}
