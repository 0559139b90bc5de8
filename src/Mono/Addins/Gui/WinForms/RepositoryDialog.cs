/*
 * Adds or edits a repository's connection settings through views supplied by the repository
 * providers. The combo box lists the providers' types in Providers order, so a combo index is also
 * a provider index. Choosing a type disposes the old view, creates the provider's view, makes the
 * dialog its host and resizes the window to fit it. OK starts disabled and follows the view's
 * Admit calls. When editing, the provider is picked by the settings' address, and the view gets
 * those settings only after it is shown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Allabex.RepoConnection;
using App.Hierarchy;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// Adds or edits a repository: the user picks a kind of repository, whose provider's view
	/// takes its settings; OK is enabled while the view admits them.
	/// </summary>
	internal class RepositoryDialog : BaseDialog, IHostRepoConnectionView
	{
		/// <summary>
		/// The order matters: the combo items are built from this array, ShowView indexes it by
		/// SelectedIndex, and FindIndex takes the first provider that accepts an address.
		/// </summary>
		internal static readonly IWinFormsRepoConnectionViewProvider[] Providers = {
			new LocalRepoConnectionViewProvider (),
			new OnlineRepoConnectionViewProvider (),
			new MsSqlRepoConnectionViewProvider (),
			new UpdateServiceRepoConnectionViewProvider ()
		};
		
		readonly ComboBox type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill, Name = "type" };
		readonly Panel viewPanel = new Panel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding (8), Name = "view" };
		readonly Button okButton = new Button { Text = GuiResources.OK, DialogResult = DialogResult.OK, Enabled = false, Name = "okButton" };
		readonly TableLayoutPanel top;
		readonly FlowLayoutPanel buttons;
		IRepoConnectionView view;
		
		/// <summary>
		/// With settings, the dialog edits that repository; otherwise it adds one.
		/// </summary>
		public RepositoryDialog (Form owner, ConnectionSettings settings)
		{
			Owner = owner;
			Text = settings == null ? GuiResources.AddNewRepository : GuiResources.EditRepository;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			
			top = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding (8) };
			top.ColumnStyles.Add (new ColumnStyle (SizeType.AutoSize));
			top.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 100));
			var intro = new Label { Text = GuiResources.SelectLocationOfRepositoryYouWantToRegister, AutoSize = true };
			top.Controls.Add (intro, 0, 0);
			top.SetColumnSpan (intro, 2);
			top.Controls.Add (new Label { Text = GuiResources.RepositoryType, AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			top.Controls.Add (type, 1, 1);
			type.Items.AddRange (Providers.Select (p => p.RepoType).ToArray ());
			
			var cancelButton = new Button { Text = GuiResources.Cancel, DialogResult = DialogResult.Cancel };
			buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add (cancelButton);
			buttons.Controls.Add (okButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			
			Controls.Add (buttons);
			Controls.Add (viewPanel);
			Controls.Add (top);
			
			// FindIndex gives -1 when no provider accepts the address, and Math.Max turns that
			// into 0. For example, an address that no provider accepts opens the first provider's
			// view.
			int index = settings == null ? 0 : Array.FindIndex (Providers, p => p.IsSupportedUrl (settings.Address));
			type.SelectedIndex = Math.Max (index, 0);
			// The handler is attached after the index is set, so the initial selection does not
			// raise it; the one explicit ShowView call then creates the first view.
			type.SelectedIndexChanged += (s, e) => ShowView ();
			ShowView ();
			// The settings are given to the view of the provider matched above, or to the first
			// provider's view when none matched.
			if (settings != null)
				view.ConnectionSettings = settings;
		}
		
		void ShowView ()
		{
			// The controls are copied to an array first because disposing a control removes it
			// from the collection being enumerated.
			foreach (Control c in viewPanel.Controls.Cast<Control> ().ToArray ())
				c.Dispose ();
			// A new view has not admitted any settings yet, so OK stays disabled until it calls
			// Admit (true).
			okButton.Enabled = false;
			view = Providers [type.SelectedIndex].CreateView ();
			view.Host = this;
			// Every view must also be a Control; otherwise this cast throws InvalidCastException.
			var control = (Control) view;
			control.Dock = DockStyle.Top;
			viewPanel.Controls.Add (control);
			// The width is the view's width, at least 550, plus the panel padding. The height adds
			// the top table, the view, the padding and the buttons.
			ClientSize = new System.Drawing.Size (Math.Max (control.PreferredSize.Width, 550) + viewPanel.Padding.Horizontal,
				top.PreferredSize.Height + control.PreferredSize.Height + viewPanel.Padding.Vertical + buttons.PreferredSize.Height);
		}
		
		/// <summary>
		/// The settings the view gives.
		/// </summary>
		public ConnectionSettings ConnectionSettings {
			get { return view.ConnectionSettings; }
		}
		
		/// <summary>
		/// The current view calls this as its host, enabling OK only while it accepts its settings.
		/// </summary>
		public void Admit (bool admit)
		{
			okButton.Enabled = admit;
		}
	}
}
