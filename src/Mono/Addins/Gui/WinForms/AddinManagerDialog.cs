/*
 * Shows the add-in manager: three pages of owner-drawn lists built from the setup service's
 * registry and repositories, each page with a details pane and buttons. Each action opens an
 * InstallDialog or the repositories dialog, and once that closes every list is read again.
 * UpdateButtons alone sets button visibility from AllowPermissions and enabled state from the
 * selection, and the pages call it whenever their contents or selection change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using App.Core;
using App.Hierarchy;
using App.Settings2;
using Mono.Addins.Description;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// The add-in manager window. Its pages list the installed add-ins, their updates and the
	/// add-ins of the registered repositories (the gallery) by category, with the details of the
	/// selection; every action runs in an InstallDialog, and the lists are then read again.
	/// </summary>
	internal class AddinManagerDialog : BaseDialog
	{
		readonly SetupService service;
		readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill, Name = "tabs" };
		readonly AddinPage installedPage, updatesPage, galleryPage;
		readonly StatusLabel statusLabel = new StatusLabel { Dock = DockStyle.Bottom, Zn = true, Name = "statusLabel" };
		/// <summary>
		/// Shown only while RefreshRepositories runs.
		/// </summary>
		readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 16, Visible = false };
		readonly Button uninstallButton, enableButton, disableButton, installFileButton, pendingButton;
		readonly Button updateButton, updateAllButton, installButton, repositoriesButton;
		/// <summary>
		/// Every action is allowed until the AllowPermissions setter narrows the set.
		/// </summary>
		AllowPermissions allowPermissions = AllowPermissions.All;
		
		/// <summary>
		/// With checkUpdates the updates page is filled from the repository indexes when the
		/// window opens; otherwise on Refresh.
		/// </summary>
		public AddinManagerDialog (SetupService service, bool checkUpdates)
		{
			this.service = service;
			Text = GuiResources.AddinManager;
			ClientSize = new Size (760, 520);
			MinimumSize = new Size (480, 360);
			// Overrides BaseDialog's setting, so this window does appear in the taskbar.
			ShowInTaskbar = true;
			
			installedPage = new AddinPage (this, GuiResources.Installed, "installed");
			uninstallButton = installedPage.AddButton (GuiResources.Uninstall, OnUninstall);
			enableButton = installedPage.AddButton (GuiResources.Enable, (s, e) => OnEnableDisable (true));
			disableButton = installedPage.AddButton (GuiResources.Disable, (s, e) => OnEnableDisable (false));
			installFileButton = installedPage.AddButton (GuiResources.InstallFromFile, OnInstallFromFile);
			pendingButton = installedPage.AddButton (GuiResources.RunPendingUninstall, OnRunPendingUninstall);
			// This Refresh only reads the local registry again; the Refresh buttons of the other
			// two pages download the repository indexes.
			installedPage.AddButton (GuiResources.Refresh, (s, e) => FillInstalled ());
			
			updatesPage = new AddinPage (this, GuiResources.Updates, "updates");
			// Update takes the entries of the selected items and Update all those of every item on
			// the page; both go through Install, which ignores an empty set.
			updateButton = updatesPage.AddButton (GuiResources.Update, (s, e) => Install (updatesPage.SelectedEntries, GuiResources.Update));
			updateAllButton = updatesPage.AddButton (GuiResources.UpdateAll, (s, e) => Install (updatesPage.AllEntries, GuiResources.UpdateAll));
			updatesPage.AddButton (GuiResources.Refresh, (s, e) => RefreshRepositories ());
			
			galleryPage = new AddinPage (this, GuiResources.Gallery, "gallery");
			installButton = galleryPage.AddButton (GuiResources.Install, (s, e) => Install (galleryPage.SelectedEntries, GuiResources.Install));
			repositoriesButton = galleryPage.AddButton (GuiResources.ManageRepositories, OnManageRepositories);
			galleryPage.AddButton (GuiResources.Refresh, (s, e) => RefreshRepositories ());
			
			var closeButton = new Button { Text = GuiResources.Close, DialogResult = DialogResult.Cancel, AutoSize = true, Name = "closeButton" };
			closeButton.Click += (s, e) => Close ();
			var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding (4) };
			bottom.Controls.Add (closeButton);
			// Escape closes the window through this button.
			CancelButton = closeButton;
			
			Controls.Add (tabs);
			Controls.Add (statusLabel);
			Controls.Add (progressBar);
			Controls.Add (bottom);
			
			// All pages are shown until AddTabPages is called with fewer.
			AddTabPages (AddinTabPages.All);
			FillInstalled ();
			FillGallery ();
			// Without checkUpdates the updates page stays empty until its Refresh button is
			// pressed.
			if (checkUpdates)
				FillUpdates ();
		}
		
		/// <summary>
		/// Shows only the given pages.
		/// </summary>
		public void AddTabPages (AddinTabPages pages)
		{
			// Clearing first lets a later call remove pages; those kept are added back in the
			// fixed order installed, updates, gallery.
			tabs.TabPages.Clear ();
			if ((pages & AddinTabPages.Installed) != 0)
				tabs.TabPages.Add (installedPage.Page);
			if ((pages & AddinTabPages.Updates) != 0)
				tabs.TabPages.Add (updatesPage.Page);
			if ((pages & AddinTabPages.Gallery) != 0)
				tabs.TabPages.Add (galleryPage.Page);
		}
		
		/// <summary>
		/// The actions the window offers; the buttons of the others are not there.
		/// </summary>
		public AllowPermissions AllowPermissions {
			get { return allowPermissions; }
			set {
				// The buttons are updated at once, so a change made after the window opens takes
				// effect without waiting for a new selection.
				allowPermissions = value;
				UpdateButtons ();
			}
		}
		
		bool Allows (AllowPermissions permission)
		{
			// True when any bit of permission is allowed, so a combined value passes if one of its
			// flags is set.
			return (allowPermissions & permission) != 0;
		}
		
		void UpdateButtons ()
		{
			// Visibility follows the permissions, and the enabled state follows the selection.
			// Uninstall needs a selection in which every add-in can be uninstalled, while Enable
			// needs only one disabled add-in among the selection.
			Addin[] addins = installedPage.SelectedAddins;
			uninstallButton.Visible = Allows (AllowPermissions.Uninstall);
			uninstallButton.Enabled = addins.Length > 0 && addins.All (a => a.Description.CanUninstall);
			enableButton.Visible = disableButton.Visible = Allows (AllowPermissions.EnableDisable);
			enableButton.Enabled = addins.Any (a => !a.Enabled);
			disableButton.Enabled = addins.Any (a => a.Enabled && a.Description.CanDisable);
			installFileButton.Visible = Allows (AllowPermissions.InstallFromFile);
			// The pending-uninstall button also needs uninstalls waiting in the registry.
			pendingButton.Visible = Allows (AllowPermissions.Uninstall) && service.Registry.HasPendingUninstalls;
			updateButton.Visible = updateAllButton.Visible = Allows (AllowPermissions.Update);
			updateButton.Enabled = updatesPage.SelectedEntries.Length > 0;
			updateAllButton.Enabled = updatesPage.AllEntries.Length > 0;
			installButton.Visible = Allows (AllowPermissions.Install);
			installButton.Enabled = galleryPage.SelectedEntries.Length > 0;
			repositoriesButton.Visible = Allows (AllowPermissions.ManageRepositories);
		}
		
		void FillInstalled ()
		{
			// Hidden add-ins never appear on the installed page.
			installedPage.Fill (service.Registry.GetAddins ().Where (a => !a.Description.IsHidden).Select (a => new AddinItem (a)));
			UpdateButtons ();
		}
		
		void FillUpdates ()
		{
			// Updates are grouped by full id, and each group becomes one item tied to the
			// installed add-in found by the id without its version. The tab title counts distinct
			// ids; for example, three entries for two add-ins give "Updates (2)".
			AddinRepositoryEntry[] updates = service.Repositories.GetAvailableUpdates (RepositorySearchFlags.LatestVersionsOnly);
			updatesPage.Fill (updates.GroupBy (e => e.Addin.Id).Select (g => new AddinItem (g.ToArray (), service.Registry.GetAddin (Addin.GetIdName (g.Key)))));
			updatesPage.Page.Text = updates.Length == 0 ? GuiResources.Updates : GuiResources.Updates + " (" + updates.Select (e => e.Addin.Id).Distinct ().Count () + ")";
			UpdateButtons ();
		}
		
		void FillGallery ()
		{
			// The latest version of each add-in, with every repository that offers it.
			var items = new List<AddinItem> ();
			// Gallery entries are grouped by id name without version, so every version of one
			// add-in falls in one group. Aggregate folds the versions pairwise, keeping b whenever
			// CompareVersions(a, b) is positive. Every entry whose version string equals the kept
			// one joins the item, so the same version offered by two repositories makes one item
			// with two entries.
			foreach (var g in service.Repositories.GetAvailableAddins ().GroupBy (e => Addin.GetIdName (e.Addin.Id))) {
				string latest = g.Select (e => e.Addin.Version).Aggregate ((a, b) => Addin.CompareVersions (a, b) > 0 ? b : a);
				items.Add (new AddinItem (g.Where (e => e.Addin.Version == latest).ToArray (), service.Registry.GetAddin (g.Key)));
			}
			galleryPage.Fill (items);
			UpdateButtons ();
		}
		
		void FillAll ()
		{
			FillInstalled ();
			FillUpdates ();
			FillGallery ();
		}
		
		/// <summary>
		/// Shows the dialog, then reads the lists again.
		/// </summary>
		void Run (InstallDialog dialog)
		{
			// The dialog is disposed before the lists are read again, and the lists are read
			// whatever the dialog's result.
			using (dialog)
				dialog.ShowDialog (this);
			FillAll ();
		}
		
		InstallDialog CreateInstallDialog (string title)
		{
			return new InstallDialog (this, title, service);
		}
		
		void Install (AddinRepositoryEntry[] entries, string title)
		{
			// An empty selection opens no dialog and rereads nothing.
			if (entries.Length == 0)
				return;
			InstallDialog dialog = CreateInstallDialog (title);
			dialog.LoadRepositories (entries);
			Run (dialog);
		}
		
		void OnUninstall (object sender, EventArgs e)
		{
			InstallDialog dialog = CreateInstallDialog (GuiResources.Uninstall);
			dialog.PrepareUninstall (installedPage.SelectedAddins);
			Run (dialog);
		}
		
		/// <summary>
		/// Enabling enables the disabled add-ins that the selected ones need, disabling disables
		/// the add-ins that need them; the dialog lists those.
		/// </summary>
		void OnEnableDisable (bool enable)
		{
			// Add-ins already in the wanted state are dropped. The resolve methods also return the
			// given add-ins, so their ids are removed from the related list and the dialog gets
			// the selection and the extra add-ins separately.
			Addin[] addins = installedPage.SelectedAddins.Where (a => a.Enabled != enable).ToArray ();
			string[] ids = addins.Select (a => a.Id).ToArray ();
			var related = enable ? service.Registry.ResolveEnabledDependencies (ids) : service.Registry.ResolveDisabledDependencies (ids);
			InstallDialog dialog = CreateInstallDialog (enable ? GuiResources.Enable : GuiResources.Disable);
			dialog.PrepareEnableDisable (enable, addins, related.Where (a => !ids.Contains (a.Id)).ToArray ());
			Run (dialog);
		}
		
		void OnRunPendingUninstall (object sender, EventArgs e)
		{
			InstallDialog dialog = CreateInstallDialog (GuiResources.RunPendingUninstall);
			dialog.PrepareScheduledUninstall ();
			Run (dialog);
		}
		
		void OnInstallFromFile (object sender, EventArgs e)
		{
			using (var open = new OpenFileDialog { Title = GuiResources.InstallAddinPackage, Multiselect = true, Filter = GuiResources.AddinPackagesFilter + "|" + GuiResources.AllFilesFilter }) {
				if (open.ShowDialog (this) != DialogResult.OK)
					return;
				// Several packages can be chosen, and they all go to one dialog.
				InstallFromFiles (open.FileNames);
			}
		}
		
		internal void InstallFromFiles (string[] files)
		{
			InstallDialog dialog = CreateInstallDialog (GuiResources.InstallAddinPackage);
			dialog.LoadPackages (files);
			Run (dialog);
		}
		
		void OnManageRepositories (object sender, EventArgs e)
		{
			using (var dialog = new RepositoriesDialog (this, service))
				dialog.ShowDialog (this);
			// All lists are read again after the repositories dialog closes, whatever was done in
			// it.
			FillAll ();
		}
		
		/// <summary>
		/// Downloads the indexes of the repositories, showing the progress below the pages.
		/// </summary>
		void RefreshRepositories ()
		{
			progressBar.Visible = true;
			using (var reporter = new ProgressReporter (statusLabel, progressBar, GuiResources.UpdateRepositories)) {
				// The download of all indexes goes through RunAndWait, with the reporter feeding
				// the status label and the progress bar.
				Services.RunAndWait (() => service.Repositories.UpdateAllRepositories (reporter));
				// Errors are HTML-encoded and joined one per line under a red bold heading; when
				// there are no errors the status text is cleared.
				statusLabel.Text = reporter.GetErrors ().Count == 0 ? string.Empty :
					Services.FormatWordWrap ("<span style=\"color: red\"><b>" + WebUtility.HtmlEncode (GuiResources.FailedToUpdateRepositories) + "</b></span>\n" + WebUtility.HtmlEncode (string.Join ("\n", reporter.GetErrors ().Cast<string> ())));
			}
			progressBar.Visible = false;
			// Only the updates and gallery lists are read again; the installed page is left as it
			// was.
			FillUpdates ();
			FillGallery ();
		}
		
		/// <summary>
		/// An installed add-in or the repository entries of one add-in version, as a list item
		/// and as details.
		/// </summary>
		internal class AddinItem
		{
			/// <summary>
			/// Exactly one of Addin and Entries is set, depending on the constructor, and the other
			/// stays null; the members below branch on Addin.
			/// </summary>
			public readonly Addin Addin;
			public readonly AddinRepositoryEntry[] Entries;
			/// <summary>
			/// For a repository item this is the installed add-in of the same name, or null; when
			/// set, it adds the installed version to the list text and the details.
			/// </summary>
			readonly Addin installed;
			
			public AddinItem (Addin addin)
			{
				Addin = addin;
			}
			
			public AddinItem (AddinRepositoryEntry[] entries, Addin installed)
			{
				Entries = entries;
				this.installed = installed;
			}
			
			AddinHeader Header {
				// Entries[0] stands for the whole item, so the array must not be empty. Both lists
				// that build these items put only entries of one add-in id and version together.
				get { return Entries [0].Addin; }
			}
			
			public string Category {
				get {
					string category = Addin != null ? Addin.Description.Category : Header.Category;
					// A missing or empty category falls under Other.
					return string.IsNullOrEmpty (category) ? GuiResources.Other : category;
				}
			}
			
			string Name {
				get { return Addin != null ? Addin.Name : Header.Name; }
			}
			
			string Description {
				get { return Addin != null ? Addin.Description.Description : Header.Description; }
			}
			
			static string Encode (string text)
			{
				return WebUtility.HtmlEncode (text ?? string.Empty);
			}
			
			/// <summary>
			/// Two lines: the name and version, then the state or the description.
			/// </summary>
			public string ListText {
				get {
					if (Addin != null) {
						string line = "<b>" + Encode (Name) + "</b> " + Encode (Addin.Version) + "\n" + Encode (FirstLine (Description));
						// Disabled add-ins are drawn in gray.
						return Addin.Enabled ? line : "<span style=\"color: gray\">" + line + "</span>";
					}
					// A repository item shows the installed version, when there is one, in place
					// of its description.
					string second = installed != null ? string.Format (GuiResources.InstalledVersion, installed.Version) : FirstLine (Description);
					return "<b>" + Encode (Name) + "</b> " + Encode (Header.Version) + "\n" + Encode (second);
				}
			}
			
			static string FirstLine (string text)
			{
				// Only the first line fits the two-line row; for example "Tools\nMore text" gives
				// "Tools".
				return (text ?? string.Empty).Split ('\n') [0].Trim ();
			}
			
			public string Details {
				get {
					var sb = new StringBuilder ();
					sb.Append ("<b>" + Encode (Name) + "</b>\n");
					if (Addin != null) {
						sb.Append (Encode (string.Format (GuiResources.Version, Addin.Version)) + "\n");
						if (!string.IsNullOrEmpty (Addin.Description.Author))
							sb.Append (Encode (Addin.Description.Author) + "\n");
					} else {
						sb.Append (Encode (string.Format (GuiResources.Version, Header.Version)) + "\n");
						if (installed != null)
							sb.Append (Encode (string.Format (GuiResources.InstalledVersion, installed.Version)) + "\n");
						// Each entry that is an AddinEntry adds a line naming its repository;
						// other entry types add nothing.
						foreach (AddinEntry entry in Entries.OfType<AddinEntry> ())
							sb.Append (Encode (string.Format (GuiResources.Repository, entry.RegisteredOn.Name)) + "\n");
					}
					if (!string.IsNullOrEmpty (Description))
						sb.Append ("\n" + Encode (Description) + "\n");
					// Installed add-ins list the dependencies of their main module, and repository
					// items those of the header; a blank line comes before them only when there
					// are some.
					IEnumerable<string> dependencies = Addin != null ?
						Addin.Description.MainModule.Dependencies.OfType<AddinDependency> ().Select (d => d.FullAddinId) : Header.Dependencies;
					if (dependencies.Any ())
						sb.Append ("\n");
					foreach (string dependency in dependencies)
						sb.Append (Encode (string.Format (GuiResources.RequiredAddin, dependency)) + "\n");
					return sb.ToString ();
				}
			}
			
			/// <summary>
			/// The add-in's image, from its folder or from the repositories; null when it has none.
			/// </summary>
			public AddinImageBox CreateImage ()
			{
				if (Addin != null) {
					string image = Addin.Description.Properties.GetPropertyValue ("Image");
					// The Image property of the installed description is passed with the add-in,
					// while repository items pass all their entries.
					return string.IsNullOrEmpty (image) ? null : new AddinImageBox (Addin, image);
				}
				return string.IsNullOrEmpty (Header.Image) ? null : new AddinImageBox (Entries, Header.Image);
			}
		}
		
		/// <summary>
		/// A page: the list, the details of the selection and the buttons.
		/// </summary>
		internal class AddinPage
		{
			public readonly TabPage Page;
			public readonly ListView List;
			readonly HtmlLabel details = new HtmlLabel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding (8), Name = "details", BackColor = SystemColors.Window };
			readonly Panel imagePanel = new Panel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding (8, 8, 8, 0), BackColor = SystemColors.Window };
			readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding (2) };
			readonly AddinManagerDialog owner;
			readonly HtmlTreeRenderer renderer = new HtmlTreeRenderer { UseGdiTextRendering = true };
			
			public AddinPage (AddinManagerDialog owner, string title, string name)
			{
				this.owner = owner;
				Page = new TabPage (title) { Name = name };
				List = new ListView {
					Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None, FullRowSelect = true,
					HideSelection = false, OwnerDraw = true, Name = "list",
					// An empty image list of this height makes the rows tall enough for two lines.
					SmallImageList = new ImageList { ImageSize = new Size (1, 36) }
				};
				List.Columns.Add (string.Empty, 300);
				// The single column follows the list's width, so each row spans the whole list.
				List.Resize += (s, e) => List.Columns [0].Width = List.ClientSize.Width;
				List.DrawColumnHeader += (s, e) => e.DrawDefault = true;
				// With DrawItem left empty and DrawSubItem going to the HTML renderer, each row is
				// drawn once from the markup in its text.
				List.DrawItem += (s, e) => { };
				List.DrawSubItem += (s, e) => renderer.Render (e);
				List.SelectedIndexChanged += (s, e) => OnSelectionChanged ();
				// Made at the window's size, so that the split keeps its share when docked.
				var split = new SplitContainer { Dock = DockStyle.Fill, Size = new Size (740, 420), SplitterDistance = 440 };
				split.Panel1.Controls.Add (List);
				split.Panel2.Controls.Add (details);
				split.Panel2.Controls.Add (imagePanel);
				Page.Controls.Add (split);
				Page.Controls.Add (buttons);
			}
			
			public Button AddButton (string text, EventHandler click)
			{
				var button = new Button { Text = text, AutoSize = true };
				button.Click += click;
				// Buttons are laid out in the order they are added.
				buttons.Controls.Add (button);
				return button;
			}
			
			/// <summary>
			/// The items under a row for each category, categories and names in order.
			/// </summary>
			public void Fill (IEnumerable<AddinItem> items)
			{
				List.BeginUpdate ();
				List.Items.Clear ();
				// Each category gets a header row with no Tag, which the selection and entry
				// properties skip. Items are sorted by their list text, which begins with the bold
				// name, so in effect they sort by name and then by version string.
				foreach (var category in items.GroupBy (i => i.Category).OrderBy (g => g.Key)) {
					List.Items.Add ("<b><span style=\"color: #336699\">" + WebUtility.HtmlEncode (category.Key) + "</span></b>");
					foreach (AddinItem item in category.OrderBy (i => i.ListText))
						List.Items.Add (new ListViewItem (item.ListText) { Tag = item });
				}
				List.EndUpdate ();
				// Updates the details and the owner's buttons for the new contents.
				OnSelectionChanged ();
			}
			
			AddinItem[] SelectedItems {
				// Category rows carry no AddinItem tag and are filtered out here.
				get { return List.SelectedItems.Cast<ListViewItem> ().Select (i => i.Tag as AddinItem).Where (i => i != null).ToArray (); }
			}
			
			public Addin[] SelectedAddins {
				get { return SelectedItems.Where (i => i.Addin != null).Select (i => i.Addin).ToArray (); }
			}
			
			public AddinRepositoryEntry[] SelectedEntries {
				// Installed items have no entries and add nothing.
				get { return SelectedItems.Where (i => i.Entries != null).SelectMany (i => i.Entries).ToArray (); }
			}
			
			public AddinRepositoryEntry[] AllEntries {
				// Takes every item on the page, whether selected or not.
				get { return List.Items.Cast<ListViewItem> ().Select (i => i.Tag as AddinItem).Where (i => i != null && i.Entries != null).SelectMany (i => i.Entries).ToArray (); }
			}
			
			void OnSelectionChanged ()
			{
				AddinItem[] selected = SelectedItems;
				// The old image is disposed, not just removed. A copy of the collection is
				// iterated because disposing a control takes it out of its parent's collection.
				foreach (Control c in imagePanel.Controls.Cast<Control> ().ToArray ())
					c.Dispose ();
				// A list with only category rows, or none at all, counts as empty; an image is
				// shown only when a single item is selected.
				if (!List.Items.Cast<ListViewItem> ().Any (i => i.Tag != null))
					details.Text = GuiResources.NoAddinsFound;
				else if (selected.Length == 0)
					details.Text = GuiResources.NoSelection;
				else if (selected.Length > 1)
					details.Text = string.Format (GuiResources.MultipleSelection, selected.Length);
				else {
					details.Text = Services.FormatWordWrap (selected [0].Details);
					AddinImageBox image = selected [0].CreateImage ();
					if (image != null)
						imagePanel.Controls.Add (image);
				}
				// Every fill and every selection change ends here, which keeps the buttons in step
				// with the page.
				owner.UpdateButtons ();
			}
		}
	}
}
