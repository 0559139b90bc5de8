/*
 * Works the repositories dialog and its add and edit dialog through Gui, then checks the result
 * with rep-list, list-av or a new SetupService. Add and Set are shared with SqlServerTests. Add
 * clicks "Add", picks a connection type by index, lets a callback fill the view and check whether
 * OK is enabled, then confirms or cancels. The connection views are also tested without any
 * dialog, by comparing the address they build and whether it survives a round trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Allabex.RepoConnection;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The repositories dialog and the add and edit dialog, checked afterwards as rep-list sees
	/// the repositories. They need a display.
	/// </summary>
	public class RepositoryWindowTests: IDisposable
	{
		/// <summary>
		/// xunit creates an instance for each test, so each test gets its own TestApp, disposed in
		/// Dispose.
		/// </summary>
		readonly TestApp app = new TestApp ();
		
		public RepositoryWindowTests ()
		{
			// Packs Base and Ext into RepoDir and indexes it under the name Demo without
			// registering it, so each test begins with no repository.
			app.Ok ("pack", Path.Combine (app.Root, "src", "Base-1.0", "Base.addin.xml"), Path.Combine (app.Root, "src", "Ext-1.0", "Ext.addin.xml"), "-d:" + app.RepoDir);
			app.Ok ("rep-build", app.RepoDir, "-n:Demo");
		}
		
		public void Dispose ()
		{
			app.Dispose ();
		}
		
		/// <summary>
		/// A new SetupService for each read, so it sees what the dialogs have just stored.
		/// </summary>
		SetupService Service ()
		{
			return new SetupService (app.OpenRegistry ());
		}
		
		/// <summary>
		/// Adds a repository through the dialogs: fill sets the fields of the view and returns
		/// whether OK should then be enabled.
		/// </summary>
		internal static void Add (RepositoriesDialog dialog, int type, Func<Control, bool> fill)
		{
			// The handler runs once the modal RepositoryDialog is visible. Returning true ends the
			// handling after OK or Cancel has been clicked.
			Gui.ClickAndHandle<RepositoryDialog> (Gui.ButtonOf (dialog, "Add"), add => {
				// The index picks the connection kind. As used here, 0 is a folder, 1 an online
				// URL and 2 an MS SQL database.
				Gui.Find<ComboBox> (add, c => c.Name == "type").SelectedIndex = type;
				// The view is the control placed inside the one named "view", so fill gets the
				// fields of the chosen kind.
				Control view = Gui.Find<Control> (add, c => c.Parent != null && c.Parent.Name == "view");
				bool admitted = fill (view);
				Button ok = Gui.Find<Button> (add, b => b.Name == "okButton");
				// The OK button must be enabled exactly when fill says the values should be
				// accepted. Otherwise the dialog is cancelled.
				Assert.Equal (admitted, ok.Enabled);
				(admitted ? ok : Gui.ButtonOf (add, "Cancel")).PerformClick ();
				return true;
			});
		}
		
		/// <summary>
		/// Sets the text of the control in view that has this name, searching all nested controls.
		/// </summary>
		internal static void Set (Control view, string name, string text)
		{
			Gui.Find<Control> (view, c => c.Name == name).Text = text;
		}
		
		[Fact]
		public void FolderRepositoryIsAdmittedOnceThePathHoldsTheIndex ()
		{
			using (var dialog = new RepositoriesDialog (null, Service ())) {
				dialog.Show ();
				Add (dialog, 0, view => {
					// AppDir holds no repository index, so OK stays disabled. RepoDir holds one,
					// so OK becomes enabled.
					Set (view, "pathEntry", app.AppDir);
					Assert.False (Gui.Find<Button> (view.FindForm (), b => b.Name == "okButton").Enabled);
					Set (view, "pathEntry", app.RepoDir);
					return true;
				});
			}
			app.Ok ("rep-list");
			Assert.Contains ("0) Demo", app.Output);
			app.Ok ("list-av");
			Assert.Contains ("Demo.Ext,1.0 (Demo)", app.Output);
		}
		
		[Fact]
		public void OnlineRepositoryNeedsAValidUrl ()
		{
			string url;
			using (TestApp.Serve (app.RepoDir, out url))
			using (var dialog = new RepositoriesDialog (null, Service ())) {
				dialog.Show ();
				// An invalid URL keeps OK disabled, and the cancelled dialog stores nothing.
				Add (dialog, 1, view => {
					Set (view, "url", "not a url");
					return false;
				});
				Assert.Empty (Service ().Repositories.GetRepositories ());
				Add (dialog, 1, view => {
					Set (view, "url", url);
					return true;
				});
			}
			app.Ok ("rep-list");
			Assert.Contains ("0) Demo", app.Output);
			Assert.Contains (url + "main.mrep", app.Output);
		}
		
		[Fact]
		public void ViewsGiveTheSettingsThatRepAddWouldStore ()
		{
			// The server field holds host, instance and port. The address moves the port next to
			// the host and puts the instance and database as path segments, then the application
			// and file in the query.
			var sql = new MsSqlRepoConnectionView ();
			Set (sql, "server", @"db.example\SQLEXPRESS,1433");
			Set (sql, "login", "sa");
			Set (sql, "password", "Secret1");
			Set (sql, "database", "updates");
			Set (sql, "application", "demo");
			Set (sql, "path", "repo/main.mrep");
			ConnectionSettings settings = sql.ConnectionSettings;
			Assert.Equal ("ks.mssql://db.example:1433/SQLEXPRESS/updates?app=demo&file=repo/main.mrep", settings.Address);
			Assert.Equal ("sa", settings.UserName);
			Assert.Equal ("Secret1", CryptoUtils.Decrypt (settings.Password));
			// Setting ConnectionSettings on a new view and reading it back gives the same address.
			var again = new MsSqlRepoConnectionView { ConnectionSettings = settings };
			Assert.Equal (settings.Address, again.ConnectionSettings.Address);
			
			var service = new UpdateServiceRepoConnectionView ();
			Set (service, "address", "http://host:8080/app/updateservice.ashx");
			Set (service, "application", "demo");
			ConnectionSettings serviceSettings = service.ConnectionSettings;
			// With no path set, the file in the query is main.mrep.
			Assert.Equal ("ks.http://host:8080/app/updateservice.ashx?app=demo&file=main.mrep", serviceSettings.Address);
			Assert.Equal (serviceSettings.Address, new UpdateServiceRepoConnectionView { ConnectionSettings = serviceSettings }.ConnectionSettings.Address);
			// A value is escaped where its characters would split the query.
			Set (service, "path", "r&d/main.mrep");
			Assert.EndsWith ("&file=r%26d/main.mrep", service.ConnectionSettings.Address);
		}
		
		[Fact]
		public void EditDeleteEnableMoveClearAndUpdate ()
		{
			// Three repositories: RepoDir, read at once, at position 0, and two http ones at 1 and
			// 2.
			app.Ok ("rep-add", app.RepoDir, "--updateNow");
			app.Ok ("rep-add", "http://127.0.0.1:1/b/");
			app.Ok ("rep-add", "http://127.0.0.1:1/c/");
			string url;
			using (TestApp.Serve (app.RepoDir, out url))
			using (var dialog = new RepositoriesDialog (null, Service ())) {
				dialog.Show ();
				ListView list = Gui.Find<ListView> (dialog, l => true);
				// Unchecking an item disables its repository immediately, with no OK needed.
				list.Items [0].Checked = false;
				Assert.False (((RepositoryRecord) Service ().Repositories.GetRepositories () [0]).Enabled);
				list.Items [0].Checked = true;
				// c at position 2 moves up to 1 and back down to 2, and Delete then removes it,
				// leaving two repositories.
				list.Items [2].Selected = true;
				Gui.ButtonOf (dialog, "Up").PerformClick ();
				Assert.EndsWith ("/c/main.mrep", Service ().Repositories.GetRepositories () [1].ConnectionSettings.Address);
				Gui.ButtonOf (dialog, "Down").PerformClick ();
				Assert.EndsWith ("/c/main.mrep", Service ().Repositories.GetRepositories () [2].ConnectionSettings.Address);
				Gui.ButtonOf (dialog, "Delete").PerformClick ();
				Assert.Equal (2, Service ().Repositories.GetRepositories ().Length);
				list.Items [0].Selected = true;
				// Clear cache on the RepoDir repository leaves no add-ins available until Update
				// reads the index again.
				Gui.ButtonOf (dialog, "Clear cache").PerformClick ();
				Assert.Empty (Service ().Repositories.GetAvailableAddins ());
				Gui.ButtonOf (dialog, "Update").PerformClick ();
				Assert.NotEmpty (Service ().Repositories.GetAvailableAddins ());
				list.Items [1].Selected = true;
				// Repository b at position 1 is pointed at the served folder, whose index name
				// Demo then shows in rep-list at position 1.
				Gui.ClickAndHandle<RepositoryDialog> (Gui.ButtonOf (dialog, "Edit"), edit => {
					Set (edit, "url", url);
					Gui.Find<Button> (edit, b => b.Name == "okButton").PerformClick ();
					return true;
				});
			}
			app.Ok ("rep-list");
			Assert.Contains ("1) Demo", app.Output);
			Assert.Contains (url + "main.mrep", app.Output);
		}
	}
}
