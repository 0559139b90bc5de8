/*
 * Drives the console setup tool through TestApp, one fresh instance per test, checking the add-in
 * commands from the user's side. Most tests call MakeRepository first, which gives a repository
 * named Demo that offers Demo.Base and Demo.Ext, where installing Demo.Ext also brings in
 * Demo.Base. Commands run either with arguments only (Run) or with typed answers on standard input
 * (RunWithInput). Each test then checks the exit code, the text in Output and the registry as
 * OpenRegistry reads it back.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The add-in commands of the console setup tool.
	/// </summary>
	public class AddinCommandTests
	{
		[Fact]
		public void InstallFromRepositoryAddsTheDependency ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// With -y no question is asked, and installing Demo.Ext also installs Demo.Base,
				// so two add-ins end up registered.
				Assert.Equal (0, app.Run ("install", "-y", "Demo.Ext"));
				var ids = app.OpenRegistry ().GetAddins ().Select (a => a.Id).ToArray ();
				// The ids are sorted before comparing, so the test does not depend on the order
				// the registry returns them in.
				Assert.Equal (new [] { "Demo.Base,1.0", "Demo.Ext,1.0" }, ids.OrderBy (i => i));
				// The add-in's files are unpacked into AddinsDir, in a folder named id_version.
				Assert.True (File.Exists (Path.Combine (app.AddinsDir, "Demo.Ext_1.0", "Ext.txt")));
			}
		}
		
		[Fact]
		public void InstallWithoutYesListsTheAddedPackagesAndStopsOnNo ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// Answering "n" still exits with 0. The question lists each extra package as name
				// and version, and nothing is installed.
				Assert.Equal (0, app.RunWithInput ("n\n", "install", "Demo.Ext"));
				Assert.Contains (" - Base tools 1.0", app.Output);
				Assert.Empty (app.OpenRegistry ().GetAddins ());
			}
		}
		
		[Fact]
		public void InstallFromPackageFile ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// Install also takes the path of a .mpack file instead of an id.
				Assert.Equal (0, app.Run ("install", "-y", Path.Combine (app.RepoDir, "Demo.Base_1.0.mpack")));
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
			}
		}
		
		[Fact]
		public void UninstallListsAndRemovesTheDependents ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Run ("install", "-y", "Demo.Ext");
				// Uninstalling Demo.Base asks first and lists Demo.Ext by id,version as a
				// dependent. With "y", both are removed and Ext's folder is deleted.
				Assert.Equal (0, app.RunWithInput ("y\n", "uninstall", "Demo.Base"));
				Assert.Contains (" - Demo.Ext,1.0", app.Output);
				Assert.Empty (app.OpenRegistry ().GetAddins ());
				Assert.False (Directory.Exists (Path.Combine (app.AddinsDir, "Demo.Ext_1.0")));
			}
		}
		
		[Fact]
		public void DisableListsTheDependentsAndEnableTheDependencies ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Run ("install", "-y", "Demo.Ext");
				// Disabling Demo.Base lists Demo.Ext and disables it too. Enabling Demo.Ext then
				// lists Demo.Base and enables it again.
				Assert.Equal (0, app.RunWithInput ("y\n", "disable", "Demo.Base"));
				Assert.Contains (" - Demo.Ext,1.0", app.Output);
				Assert.False (app.OpenRegistry ().GetAddin ("Demo.Ext").Enabled);
				Assert.Equal (0, app.RunWithInput ("y\n", "enable", "Demo.Ext"));
				Assert.Contains (" - Demo.Base,1.0", app.Output);
				Assert.True (app.OpenRegistry ().GetAddin ("Demo.Base").Enabled);
			}
		}
		
		[Fact]
		public void EnablingAnEnabledAddinIsSkipped ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Run ("install", "-y", "Demo.Base");
				// Enabling an add-in that is already enabled is not an error: the exit code is 0
				// and only a note is printed.
				Assert.Equal (0, app.Run ("enable", "Demo.Base"));
				Assert.Contains ("already enabled", app.Output);
			}
		}
		
		[Fact]
		public void ListUpdateAndUpdateInstallTheNewerVersion ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Run ("install", "-y", "Demo.Base");
				// A 2.0 Base is packed into the repository folder and rep-build indexes it again.
				// list-update can then offer it, and update replaces 1.0, whose folder is removed.
				app.Run ("pack", app.WriteAddin ("Base", "2.0"), "-d:" + app.RepoDir);
				app.Run ("rep-build", app.RepoDir);
				Assert.Equal (0, app.Run ("list-update"));
				Assert.Contains (" - Demo.Base,2.0", app.Output);
				Assert.Equal (0, app.RunWithInput ("y\n", "update"));
				Assert.Equal ("2.0", app.OpenRegistry ().GetAddin ("Demo.Base").Version);
				Assert.False (Directory.Exists (Path.Combine (app.AddinsDir, "Demo.Base_1.0")));
			}
		}
		
		[Fact]
		public void CheckInstallInstallsAMissingAddinFromTheRepositories ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// check-install needs neither -y nor an answer on input to install a missing
				// add-in.
				Assert.Equal (0, app.Run ("check-install", "Demo.Ext"));
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
			}
		}
		
		[Fact]
		public void CheckInstallRefreshesOutdatedRepositoriesOnce ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// Demo.Extra is packed after MakeRepository has set up the repository, so
				// check-install can only find it once the repository index is read again.
				app.Run ("pack", app.WriteAddin ("Extra", "1.0"), "-d:" + app.RepoDir);
				app.Run ("rep-build", app.RepoDir);
				Assert.Equal (0, app.Run ("check-install", "Demo.Base", "Demo.Extra"));
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Extra"));
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
			}
		}
		
		[Fact]
		public void ListShowsRootsWithRAndFilesWithA ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Run ("install", "-y", "Demo.Base");
				// A plain list shows the installed add-ins by name and version, but not the
				// application root. -r adds the roots, and -a appends the manifest path in
				// parentheses.
				Assert.Equal (0, app.Run ("list"));
				Assert.Contains (" - Base tools,1.0", app.Output);
				Assert.DoesNotContain ("Demo application", app.Output);
				app.Run ("list", "-r", "-a");
				Assert.Contains (" - Demo application,1.0 (", app.Output);
				Assert.Contains ("Base.addin.xml)", app.Output);
			}
		}
		
		[Fact]
		public void ListAvailableShowsTheRepositoryAddins ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// list-av prints each offered add-in as id,version followed by the repository name
				// in parentheses.
				Assert.Equal (0, app.Run ("list-av"));
				Assert.Contains (" - Demo.Ext,1.0 (Demo)", app.Output);
			}
		}
	}
}
