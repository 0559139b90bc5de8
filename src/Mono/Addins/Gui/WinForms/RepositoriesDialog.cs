/*
 * Lists the service's repositories in a check-box list. Each button applies its change to the
 * service, then the list is rebuilt from the service and a row is reselected. Rebuilding sets the
 * check boxes, so the filling flag keeps those checks from being written back as enable changes.
 * The button states follow the selection, which keeps edit, move and the other row actions from
 * running without a valid row. Registering and updating run through a progress dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using App.Hierarchy;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// The registered repositories, in their order: the check box enables a repository; the
	/// buttons add, edit, delete, move, clear the cache of and update the selected one.
	/// Registering and updating show a ProgressDialog.
	/// </summary>
	internal class RepositoriesDialog : BaseDialog
	{
		readonly SetupService service;
		readonly ListView list = new ListView {
			Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true, HideSelection = false, MultiSelect = false, Name = "list"
		};
		readonly Button editButton, deleteButton, upButton, downButton, clearButton, updateButton;
		/// <summary>
		/// True while Fill rebuilds the list; OnItemChecked ignores check events while it is set.
		/// </summary>
		bool filling;
		
		public RepositoriesDialog (Form owner, SetupService service)
		{
			this.service = service;
			Owner = owner;
			Text = GuiResources.AddinRepositoryManagement;
			ClientSize = new System.Drawing.Size (640, 360);
			// A resource text such as "Repository: {0}" loses its placeholder and trailing colon,
			// which gives "Repository".
			list.Columns.Add (GuiResources.Repository.Replace ("{0}", string.Empty).Trim (' ', ':'), 180);
			list.Columns.Add (GuiResources.Url.Trim (':'), 300);
			list.ItemChecked += OnItemChecked;
			list.SelectedIndexChanged += (s, e) => UpdateButtons ();
			
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding (4) };
			Func<string, EventHandler, Button> add = (text, click) => {
				var button = new Button { Text = text, Width = 110 };
				button.Click += click;
				buttons.Controls.Add (button);
				return button;
			};
			add (GuiResources.Add, OnAdd);
			editButton = add (GuiResources.Edit, OnEdit);
			// Passing -1 as the row to select leaves no row selected after a delete.
			deleteButton = add (GuiResources.Delete, (s, e) => Change (r => service.Repositories.RemoveRepository (r.ConnectionSettings.Address), -1));
			upButton = add (GuiResources.Up, (s, e) => MoveRepository (-1));
			downButton = add (GuiResources.Down, (s, e) => MoveRepository (1));
			clearButton = add (GuiResources.ClearCache, (s, e) => Change (r => service.Repositories.ClearCachedRepository (r.ConnectionSettings.Address), list.SelectedIndices [0]));
			updateButton = add (GuiResources.UpdateRepository, (s, e) => Change (r => WithProgress (l => service.Repositories.UpdateRepository (l, r.ConnectionSettings.Address)), list.SelectedIndices [0]));
			var closeButton = add (GuiResources.Close, (s, e) => Close ());
			CancelButton = closeButton;
			
			Controls.Add (list);
			Controls.Add (buttons);
			Fill (-1);
		}
		
		RepositoryRecord Selected {
			get { return list.SelectedItems.Count == 0 ? null : (RepositoryRecord) list.SelectedItems [0].Tag; }
		}
		
		void Fill (int select)
		{
			filling = true;
			list.Items.Clear ();
			foreach (RepositoryRecord record in service.Repositories.GetRepositories ().Cast<RepositoryRecord> ()) {
				var item = new ListViewItem (record.Title) { Checked = record.Enabled, Tag = record };
				item.SubItems.Add (record.ConnectionSettings.Address);
				list.Items.Add (item);
			}
			// An index out of range selects nothing, for example -1, or the old count when nothing
			// was added.
			if (select >= 0 && select < list.Items.Count)
				list.Items [select].Selected = true;
			filling = false;
			UpdateButtons ();
		}
		
		void UpdateButtons ()
		{
			int index = list.SelectedIndices.Count == 0 ? -1 : list.SelectedIndices [0];
			editButton.Enabled = deleteButton.Enabled = clearButton.Enabled = updateButton.Enabled = index >= 0;
			// With three rows, row 0 disables Up and row 2 disables Down, so MoveRepository never
			// moves a row past either end.
			upButton.Enabled = index > 0;
			downButton.Enabled = index >= 0 && index < list.Items.Count - 1;
		}
		
		void OnItemChecked (object sender, ItemCheckedEventArgs e)
		{
			if (!filling)
				service.Repositories.SetRepositoryEnabled (((RepositoryRecord) e.Item.Tag).ConnectionSettings.Address, e.Item.Checked);
		}
		
		/// <summary>
		/// Runs the change on the selected repository, then shows the list with the item at select
		/// selected.
		/// </summary>
		void Change (Action<RepositoryRecord> change, int select)
		{
			// When no row is selected, nothing runs and the list is not rebuilt.
			if (Selected == null)
				return;
			change (Selected);
			Fill (select);
		}
		
		void MoveRepository (int offset)
		{
			int index = list.SelectedIndices [0];
			// The index is read before the change so the target row is known: Up on row 2 reorders
			// 2 to 1 and then selects row 1.
			Change (r => service.Repositories.ReorderRepository (index, index + offset), index + offset);
		}
		
		/// <summary>
		/// Runs the action with a ProgressDialog as its listener; errors are shown by the dialog.
		/// </summary>
		void WithProgress (Action<IProgressStatusListener> action)
		{
			// The dialog is shown modeless, passed to the action as its listener, and disposed
			// once RunAndWait returns.
			using (var progress = new ProgressDialog (this)) {
				progress.Show (this);
				Services.RunAndWait (() => action (progress));
			}
		}
		
		void OnAdd (object sender, EventArgs e)
		{
			using (var dialog = new RepositoryDialog (this, null)) {
				if (dialog.ShowDialog (this) != DialogResult.OK)
					return;
				ConnectionSettings settings = dialog.ConnectionSettings;
				WithProgress (l => service.Repositories.RegisterRepository (l, settings, true));
			}
			// The count before refilling is the index the new repository takes at the end of the
			// list, so the new repository ends up selected.
			Fill (list.Items.Count);
		}
		
		/// <summary>
		/// The repository is registered again with the new settings, in its place and with its
		/// enabled state.
		/// </summary>
		void OnEdit (object sender, EventArgs e)
		{
			RepositoryRecord record = Selected;
			int index = list.SelectedIndices [0];
			using (var dialog = new RepositoryDialog (this, record.ConnectionSettings)) {
				if (dialog.ShowDialog (this) != DialogResult.OK)
					return;
				ConnectionSettings settings = dialog.ConnectionSettings;
				// The old entry is removed and the new one registered, which puts the new one
				// last. With four repositories and row 1 edited, the new entry is then moved from
				// index 3 back to 1.
				service.Repositories.RemoveRepository (record.ConnectionSettings.Address);
				WithProgress (l => service.Repositories.RegisterRepository (l, settings, record.Enabled));
				int last = service.Repositories.GetRepositories ().Length - 1;
				service.Repositories.ReorderRepository (last, index);
				// The enabled state is set again on the entry now at index, so the new entry keeps
				// the record's old check.
				service.Repositories.SetRepositoryEnabled (service.Repositories.GetRepositories () [index].ConnectionSettings.Address, record.Enabled);
			}
			Fill (index);
		}
	}
}
