/*
 * Runs the repository commands of the console setup tool and reads the stored repositories back
 * through SetupService. The tests check how connection options are stored, how the same folder is
 * recognised under another address, removal by text and by position, enabling, clearing the cache
 * and reordering. The http repositories added here are only listed and reordered, never updated.
 */
using System.IO;
using System.Linq;
using Mono.Addins.Setup;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The repository commands of the console setup tool.
	/// </summary>
	public class RepositoryCommandTests
	{
		/// <summary>
		/// Builds a new SetupService over a freshly opened registry on each call, so the result
		/// reflects what the last command stored.
		/// </summary>
		static RepositoryRecord[] Records (TestApp app)
		{
			return new SetupService (app.OpenRegistry ()).Repositories.GetRepositories ().Cast<RepositoryRecord> ().ToArray ();
		}
		
		[Fact]
		public void AddKeepsTheConnectionSettingsWithTheEncryptedPassword ()
		{
			using (var app = new TestApp ()) {
				// Every connection option of rep-add is given at once. The proxy password is
				// passed but not checked below.
				app.Ok ("rep-add", "http://127.0.0.1:1/repo/", "--username:bob", "--password:secret", "--timeout:5000",
					"--proxy:http://127.0.0.1:3128", "--pusername:pbob", "--ppassword:psecret", "--bypassOnLocal");
				ConnectionSettings settings = Records (app).Single ().ConnectionSettings;
				// A folder address ending in a slash gets main.mrep appended.
				Assert.Equal ("http://127.0.0.1:1/repo/main.mrep", settings.Address);
				Assert.Equal ("bob", settings.UserName);
				// The password is stored encrypted, and CryptoUtils.Decrypt gives the typed value
				// back.
				Assert.NotEqual ("secret", settings.Password);
				Assert.Equal ("secret", CryptoUtils.Decrypt (settings.Password));
				Assert.Equal (5000, settings.Timeout);
				Assert.Equal ("http://127.0.0.1:3128", settings.Proxy.Address);
				Assert.Equal ("pbob", settings.Proxy.UserName);
				Assert.True (settings.Proxy.BypassOnLocal);
				// UseDefaultProxy stays null when no option sets it.
				Assert.Null (settings.Proxy.UseDefaultProxy);
			}
		}
		
		[Fact]
		public void AddTakesFoldersAndFileUrlsAsOneRepository ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// MakeRepository has already registered this folder, so adding its file URL counts
				// as the same repository, and only one record remains.
				app.Ok ("rep-add", new System.Uri (app.RepoDir).AbsoluteUri + "/");
				app.Ok ("rep-list");
				Assert.Contains ("0) Demo", app.Output);
				Assert.Contains (new System.Uri (Path.Combine (app.RepoDir, "main.mrep")).AbsoluteUri, app.Output);
				Assert.Single (Records (app));
			}
		}
		
		[Fact]
		public void RepositoryBuiltWithRepBuildIsInstalledFromOverHttp ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// The folder repository added by MakeRepository is removed, so the add-ins can
				// only come over HTTP from the address Serve hands out.
				app.Ok ("rep-remove", "0");
				string url;
				using (TestApp.Serve (app.RepoDir, out url)) {
					app.Ok ("rep-add", url);
					app.Ok ("rep-update");
					app.Ok ("install", "-y", "Demo.Ext");
				}
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
				Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
			}
		}
		
		[Fact]
		public void FailedUpdateIsReported ()
		{
			using (var app = new TestApp ()) {
				// Without MakeRepository, rep-update has no index to read from RepoDir. The
				// failure is printed, yet the command still exits with 0.
				app.Ok ("rep-add", app.RepoDir);
				app.Ok ("rep-update");
				Assert.Contains ("Could not get information from repository", app.Output);
			}
		}
		
		[Fact]
		public void RemoveOneOrAllAfterTheQuestion ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Ok ("rep-add", "http://127.0.0.1:1/a/");
				app.Ok ("rep-add", "http://127.0.0.1:1/b/");
				app.Ok ("rep-add", "http://127.0.0.1:1/c/");
				// Removing by text: "/a/" matches the address of a, so Demo, b and c remain.
				app.Ok ("rep-remove", "/a/");
				Assert.Equal (3, Records (app).Length);
				// Positions are those of the list before the command.
				app.Ok ("rep-remove", "0", "1");
				Assert.Equal ("http://127.0.0.1:1/c/main.mrep", Records (app).Single ().ConnectionSettings.Address);
				// With no argument, rep-remove asks before removing all repositories. "n" keeps
				// them, and "y" removes them and leaves no cached repository data.
				app.RunWithInput ("n\n", "rep-remove");
				Assert.Single (Records (app));
				app.RunWithInput ("y\n", "rep-remove");
				Assert.Empty (Records (app));
				Assert.False (Directory.Exists (Path.Combine (app.RegistryDir, "repository-cache")) && Directory.EnumerateFileSystemEntries (Path.Combine (app.RegistryDir, "repository-cache")).Any ());
			}
		}
		
		[Fact]
		public void DisabledRepositoryOffersNothing ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// rep-disable accepts the repository name and rep-enable its position. rep-list
				// marks a disabled repository, and list-av offers nothing from it.
				app.Ok ("rep-disable", "Demo");
				app.Ok ("rep-list");
				Assert.Contains ("0) [disabled] Demo", app.Output);
				app.Ok ("list-av");
				Assert.DoesNotContain ("Demo.Ext", app.Output);
				app.Ok ("rep-enable", "0");
				app.Ok ("list-av");
				Assert.Contains ("Demo.Ext", app.Output);
			}
		}
		
		[Fact]
		public void ClearRemovesTheCachedIndex ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// After rep-clear the cached index is gone, so list-av shows nothing until the
				// repository is updated again.
				app.Ok ("rep-clear", "0");
				app.Ok ("list-av");
				Assert.DoesNotContain ("Demo.Ext", app.Output);
			}
		}
		
		[Fact]
		public void ReorderAbsoluteAndRelative ()
		{
			using (var app = new TestApp ()) {
				foreach (string name in new [] { "a", "b", "c" })
					app.Ok ("rep-add", "http://127.0.0.1:1/" + name + "/");
				app.Ok ("ro", "/c/", "0");
				// Character 19 of each stored address is the one-letter folder name, so the string
				// spells the order. Worked case: a b c, then moving /c/ to 0 gives cab, moving 0
				// by +2 gives abc, and moving 2 by -1 gives acb.
				Assert.Equal ("cab", string.Concat (Records (app).Select (r => r.ConnectionSettings.Address [19])));
				app.Ok ("ro", "0", "+2");
				Assert.Equal ("abc", string.Concat (Records (app).Select (r => r.ConnectionSettings.Address [19])));
				app.Ok ("ro", "2", "-1");
				Assert.Equal ("acb", string.Concat (Records (app).Select (r => r.ConnectionSettings.Address [19])));
			}
		}
	}
}
