/*
 * Tests add-in repositories reached through the ks.http update service scheme, against a Python
 * service process started anew for each test. The constructor packs Base and Ext into a 1.0
 * repository indexed as Current and Base alone into a 0.9 repository indexed as Old, both under
 * ROOT/service/demo. It then starts updateservice.py on a free port with that folder and the
 * account bob:secret. Each test registers a URL built from baseUrl with rep-add, then refreshes,
 * lists or installs through the console tool and checks the output or the registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Allabex.UpdateService.Client;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Repositories behind the update web service (ks.http), against stubs/updateservice.py
	/// serving ROOT/demo/1.0/repo (Base and Ext) and ROOT/demo/0.9/repo (Base only).
	/// </summary>
	public class UpdateServiceTests: IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder, registry
		/// and service process.
		/// </summary>
		readonly TestApp app = new TestApp ();
		readonly Process service;
		readonly string baseUrl;
		
		public UpdateServiceTests ()
		{
			app.Ok ("pack", Path.Combine (app.Root, "src", "Base-1.0", "Base.addin.xml"), Path.Combine (app.Root, "src", "Ext-1.0", "Ext.addin.xml"), "-d:" + VersionRepo ("1.0"));
			app.Ok ("rep-build", VersionRepo ("1.0"), "-n:Current");
			app.Ok ("pack", Path.Combine (app.Root, "src", "Base-1.0", "Base.addin.xml"), "-d:" + VersionRepo ("0.9"));
			app.Ok ("rep-build", VersionRepo ("0.9"), "-n:Old");
			int port = TestApp.FreePort ();
			baseUrl = "127.0.0.1:" + port + "/app/";
			// StartStub returns only after the service has written its first output line, so the
			// tests start after that line.
			service = TestApp.StartStub ("updateservice.py", port + " \"" + Path.Combine (app.Root, "service") + "\" --user bob:secret");
		}
		
		/// <summary>
		/// For example, VersionRepo ("0.9") gives ROOT/service/demo/0.9/repo.
		/// </summary>
		string VersionRepo (string version)
		{
			return Path.Combine (app.Root, "service", "demo", version, "repo");
		}
		
		public void Dispose ()
		{
			// The process is killed and waited for before its temporary folder is deleted.
			service.Kill ();
			service.WaitForExit ();
			app.Dispose ();
		}
		
		void InstallThrough (string endpoint, params string[] credentials)
		{
			app.Ok (new [] { "rep-add", "ks.http://" + baseUrl + endpoint + "?app=demo&file=repo/main.mrep" }.Concat (credentials).ToArray ());
			app.Ok ("rep-update");
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Ext,1.0 (Current)", app.Output);
			// Only Ext is named, so the registry checks below show that Base came along as its
			// dependency.
			app.Ok ("install", "-y", "Demo.Ext");
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
		}
		
		[Fact]
		public void InstallThroughTheSoapEndpoint ()
		{
			InstallThrough ("updateservice.svc");
		}
		
		[Fact]
		public void InstallThroughTheJsonEndpointWithLogin ()
		{
			InstallThrough ("updateservice.ashx", "--username:bob", "--password:secret");
		}
		
		[Fact]
		public void QueryValuesAreTakenWholeAndPassedOnEscaped ()
		{
			// A folder whose name holds '&', a parameter without a value and a repeated one.
			Directory.Move (VersionRepo ("1.0"), VersionRepo ("1.0") + "&d");
			// %26 keeps the '&' inside the file value, so it names repo&d/main.mrep, and
			// --updateNow fetches the index during rep-add, so install can follow without
			// rep-update.
			app.Ok ("rep-add", "ks.http://" + baseUrl + "updateservice.svc?app=demo&file=repo%26d/main.mrep&trace&app=demo", "--updateNow");
			app.Ok ("install", "-y", "Demo.Ext");
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
		}
		
		[Fact]
		public void GivenVersionIsTakenElseTheHighest ()
		{
			// No endpoint name follows /app/; ver=0.9 selects the Old repository, which holds Base
			// but not Ext.
			app.Ok ("rep-add", "ks.http://" + baseUrl + "?app=demo&ver=0.9&file=repo/main.mrep");
			app.Ok ("rep-update");
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Base,1.0 (Old)", app.Output);
			Assert.DoesNotContain ("Demo.Ext", app.Output);
			// Without ver the highest version, 1.0, is served, so Ext from Current now appears.
			app.Ok ("rep-add", "ks.http://" + baseUrl + "?app=demo&file=repo/main.mrep");
			app.Ok ("rep-update");
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Ext,1.0 (Current)", app.Output);
		}
		
		[Theory]
		[InlineData ("updateservice.svc?app=nope", "Ошибка получения списка обновлений.")]
		[InlineData ("updateservice.ashx?app=nope", "Ошибка получения списка обновлений.")]
		public void UnknownApplicationGivesTheClientsError (string endpoint, string message)
		{
			// The endpoint already carries ?app=nope, so file is appended with '&'; rep-update
			// still exits with 0 and prints the service's message after ": ".
			app.Ok ("rep-add", "ks.http://" + baseUrl + endpoint + "&file=repo/main.mrep", "--username:bob", "--password:secret");
			app.Ok ("rep-update");
			Assert.Contains (": " + message, app.Output);
		}
		
		[Fact]
		public void WrongPasswordIsRefusedByTheLogin ()
		{
			// The failed login does not fail rep-update: it exits with 0, reports the error at the
			// start of its output and adds no add-ins to the list.
			app.Ok ("rep-add", "ks.http://" + baseUrl + "updateservice.ashx?app=demo&file=repo/main.mrep", "--username:bob", "--password:wrong");
			app.Ok ("rep-update");
			Assert.StartsWith ("Could not get information from repository", app.Output);
			app.Ok ("list-av");
			Assert.DoesNotContain ("Demo.Ext", app.Output);
		}
		
		[Fact]
		public void RepositoryDialogRegistersTheService ()
		{
			// The repository is entered through the dialog's address, application, path and login
			// fields instead of a ks.http URL; list-av afterwards proves the dialog stored it in
			// the registry the console tool reads.
			using (var dialog = new Mono.Addins.Gui.WinForms.RepositoriesDialog (null, new Mono.Addins.Setup.SetupService (app.OpenRegistry ()))) {
				dialog.Show ();
				RepositoryWindowTests.Add (dialog, 3, view => {
					RepositoryWindowTests.Set (view, "address", "http://" + baseUrl + "updateservice.ashx");
					RepositoryWindowTests.Set (view, "application", "demo");
					RepositoryWindowTests.Set (view, "path", "repo/main.mrep");
					RepositoryWindowTests.Set (view, "login", "bob");
					RepositoryWindowTests.Set (view, "password", "secret");
					return true;
				});
			}
			app.Ok ("list-av");
			Assert.Contains (" - Demo.Ext,1.0 (Current)", app.Output);
		}
		
		[Fact]
		public void PublicClientListsAndDownloadsTheFiles ()
		{
			var parameters = new ConnectionParameters { Address = new UriBuilder ("http://" + baseUrl + "updateservice.svc") };
			using (var client = new UpdateService (parameters)) {
				// Both versions served for demo are returned in ascending order.
				Assert.Equal (new [] { "0.9", "1.0" }, client.GetAvailableUpdateVersions ("demo"));
				var items = client.GetUpdateItems ("demo", new Version (1, 0), true);
				// Names are relative to the version folder, and the folder "repo" itself is listed
				// as a directory entry.
				IUpdateItemInfo ext = items.Single (i => i.RelativeName == "repo/Demo.Ext_1.0.mpack");
				Assert.True (items.Single (i => i.RelativeName == "repo").IsDirectory);
				string dir = Path.Combine (app.Root, "download");
				// The file is written under dir with its relative path kept, so it lands at
				// download/repo/Demo.Ext_1.0.mpack.
				client.GetUpdateItem ("demo", new Version (1, 0), ext, dir);
				byte[] expected = File.ReadAllBytes (Path.Combine (VersionRepo ("1.0"), "Demo.Ext_1.0.mpack"));
				Assert.Equal (expected, File.ReadAllBytes (Path.Combine (dir, "repo", "Demo.Ext_1.0.mpack")));
				Assert.Equal (expected.Length, ext.Size);
				// Checksum is the file's MD5 in lowercase hex, two digits per byte.
				Assert.Equal (string.Concat (System.Security.Cryptography.MD5.Create ().ComputeHash (expected).Select (b => b.ToString ("x2"))), ext.Checksum);
			}
		}
	}
}
