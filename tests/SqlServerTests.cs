/*
 * Tests repositories kept in an MS SQL database, served by sqlserver.py on a free port. The
 * constructor packs Base and Ext into versions/demo/1.0/repo and indexes them as Database. A first
 * run of the script fills the database file from the versions folder, and a second keeps serving
 * it with the login sa. Tests register the database through rep-add or the repositories dialog and
 * then install, list or check the messages. Dispose stops the server before removing the TestApp.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Allabex.RepoConnection;
using Allabex.UpdateService.Client;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Repositories in an MS SQL database (ks.mssql), against stubs/sqlserver.py serving the
	/// database "updates" filled from ROOT/demo/1.0/repo (Base and Ext), with the login sa.
	/// </summary>
	public class SqlServerTests: IDisposable
	{
		readonly TestApp app = new TestApp ();
		readonly Process server;
		/// <summary>
		/// Each test instance gets its own free port, so the address in Url changes from test to
		/// test.
		/// </summary>
		readonly int port = TestApp.FreePort ();
		
		public SqlServerTests ()
		{
			// The folder layout application/version/repo is what the fill run reads from the
			// versions folder.
			string repo = Path.Combine (app.Root, "versions", "demo", "1.0", "repo");
			app.Ok ("pack", Path.Combine (app.Root, "src", "Base-1.0", "Base.addin.xml"), Path.Combine (app.Root, "src", "Ext-1.0", "Ext.addin.xml"), "-d:" + repo);
			app.Ok ("rep-build", repo, "-n:Database");
			string db = Path.Combine (app.Root, "updates.db");
			TestApp.StartStub ("sqlserver.py", "fill \"" + db + "\" \"" + Path.Combine (app.Root, "versions") + "\"");
			// Serves the filled database on port, accepting only the login sa with the password
			// Secret1.
			server = TestApp.StartStub ("sqlserver.py", port + " \"" + db + "\" --login sa:Secret1");
		}
		
		public void Dispose ()
		{
			// The server process is killed and waited for before app.Dispose runs.
			server.Kill ();
			server.WaitForExit ();
			app.Dispose ();
		}
		
		string Url {
			// Instance SQLEXPRESS and database updates are path segments. The query names the
			// application and the index file inside its repository.
			get { return "ks.mssql://127.0.0.1:" + port + "/SQLEXPRESS/updates?app=demo&file=repo/main.mrep"; }
		}
		
		[Fact]
		public void InstallFromTheDatabase ()
		{
			app.Ok ("rep-add", Url, "--username:sa", "--password:Secret1");
			app.Ok ("rep-update");
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Ext,1.0 (Database)", app.Output);
			app.Ok ("install", "-y", "Demo.Ext");
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
		}
		
		[Fact]
		public void VersionBeingUpdatedRefusesTheDownload ()
		{
			var builder = new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + port, InitialCatalog = "updates", UserID = "sa", Password = "Secret1" };
			// Marks version 1.0 of demo as being uploaded. While it is marked, rep-update prints
			// the refusal text but still exits with 0, and after UpdateUploadingEnd the update
			// succeeds.
			new UpdateDbService (builder).UpdateUploadingBegin ("demo", new Version (1, 0));
			app.Ok ("rep-add", Url, "--username:sa", "--password:Secret1");
			app.Ok ("rep-update");
			Assert.Contains ("Загрузка обновления в данный момент невозможна. Администратор обновляет приложение.", app.Output);
			new UpdateDbService (builder).UpdateUploadingEnd ("demo", new Version (1, 0));
			app.Ok ("rep-update");
			app.Ok ("list-av");
			Assert.Contains ("Demo.Ext", app.Output);
		}
		
		[Fact]
		public void WrongPasswordGivesTheConnectionError ()
		{
			// With a wrong password, rep-update still exits with 0. Output names the server as
			// host\instance,port with the database, followed by the login failure.
			app.Ok ("rep-add", Url, "--username:sa", "--password:wrong");
			app.Ok ("rep-update");
			Assert.Contains ("Не удалось подключиться к БД: \"127.0.0.1\\SQLEXPRESS," + port + ", updates\".", app.Output);
			Assert.Contains ("Login failed for user 'sa'.", app.Output);
		}
		
		[Fact]
		public void RepositoryDialogRegistersTheDatabase ()
		{
			using (var dialog = new Mono.Addins.Gui.WinForms.RepositoriesDialog (null, new Mono.Addins.Setup.SetupService (app.OpenRegistry ()))) {
				dialog.Show ();
				// Type 2 is the MS SQL view. The server is given without an instance, so the
				// stored address has an empty instance segment between the slashes.
				RepositoryWindowTests.Add (dialog, 2, view => {
					RepositoryWindowTests.Set (view, "server", "127.0.0.1," + port);
					RepositoryWindowTests.Set (view, "login", "sa");
					RepositoryWindowTests.Set (view, "password", "Secret1");
					RepositoryWindowTests.Set (view, "database", "updates");
					RepositoryWindowTests.Set (view, "application", "demo");
					RepositoryWindowTests.Set (view, "path", "repo/main.mrep");
					return true;
				});
			}
			app.Ok ("rep-list");
			Assert.Contains ("ks.mssql://127.0.0.1:" + port + "//updates?app=demo&file=repo/main.mrep", app.Output);
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Ext,1.0 (Database)", app.Output);
		}
		
		[Fact]
		public void DatabasesAreListedUnlessTheLoginFails ()
		{
			// Returns the database names in order, or null when the login fails.
			Assert.Equal (new [] { "master", "updates" }, SQLInfoEnumerator.EnumerateDatabases ("127.0.0.1," + port, "sa", "Secret1"));
			Assert.Null (SQLInfoEnumerator.EnumerateDatabases ("127.0.0.1," + port, "sa", "wrong"));
		}
	}
}
