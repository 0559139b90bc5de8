/*
 * Checks the rules the setup commands rely on: connection and proxy settings are refused at Build
 * with a specific message, ids are resolved against the application namespace, and bad installs
 * and reorders fail with exit code 1 and their message.
 */
using System;
using System.IO;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Cli;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// Rules that the setup commands rest on.
	/// </summary>
	public class SetupRuleTests
	{
		[Theory]
		[InlineData ("The URL is empty.", "", null, null, null, null)]
		[InlineData ("A password without a user name does not make sense.", "http://h/", null, "x", null, null)]
		[InlineData ("Default credentials cannot be used together with a user name and password.", "http://h/", "bob", null, true, null)]
		[InlineData ("Default credentials are supported only for http and MS SQL repositories.", "file:///tmp/r", null, null, true, null)]
		[InlineData ("The authentication type Basic does not support a domain in the user name.", "http://h/", "DOM\\bob", null, null, "Basic")]
		[InlineData ("The authentication type NTLM needs a domain in the user name (DOMAIN\\user).", "http://h/", "bob", null, null, "NTLM")]
		public void ConnectionSettingsRefuseInconsistentValues (string message, string address, string user, string password, bool? useDefault, string authType)
		{
			// A null argument leaves the value unset. The checks run only in Build, which throws
			// ArgumentException with the given message.
			var builder = new ConnectionSettings.Builder ().Address (address).UserName (user).Password (password).UseDefaultCredentials (useDefault).AuthenticationType (authType);
			Assert.Equal (message, Assert.Throws<ArgumentException> (() => builder.Build ()).Message);
		}
		
		[Fact]
		public void ProxyMustBeHttp ()
		{
			// Only an http address is accepted for a proxy.
			var builder = new ProxyConnectionSettings.Builder ().Address ("socks://h:1080");
			Assert.Equal ("Only http proxies are supported.", Assert.Throws<ArgumentException> (() => builder.Build ()).Message);
		}
		
		[Theory]
		[InlineData ("App", "Foo", "App.Foo")]
		[InlineData ("App", "::Foo,1.0", "::Foo,1.0")]
		[InlineData (null, "Foo.Bar", "Foo.Bar")]
		[InlineData ("App", "Foo Bar", null)]
		[InlineData (null, "Foo,1.x!", null)]
		public void InstallerResolvesIdsInTheApplicationNamespace (string ns, string id, string expected)
		{
			// A plain id gets the namespace as prefix, and an id starting with "::" is kept as it
			// is, version included. Without a namespace the id is unchanged. A space or a
			// malformed version gives null.
			Assert.Equal (expected, new ConsoleAddinInstaller { ApplicationNamespace = ns }.ResolveFullId (id));
		}
		
		[Fact]
		public void InstallFailsWhenADependencyIsInNoRepository ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				// The third argument of WriteAddin makes Orphan depend on Missing, which no
				// repository offers. The install fails and names the missing id with its version.
				app.Ok ("pack", app.WriteAddin ("Orphan", "1.0", "Missing"), "-d:" + app.RepoDir);
				Assert.Equal (1, app.Run ("install", "-y", Path.Combine (app.RepoDir, "Demo.Orphan_1.0.mpack")));
				Assert.Contains ("The package could not be found in any repository: Demo.Missing,1.0", app.Output);
				Assert.Contains ("Not all dependencies could be resolved.", app.Output);
			}
		}
		
		[Fact]
		public void ReorderOutOfRangeIsRefused ()
		{
			using (var app = new TestApp ()) {
				app.Ok ("rep-add", "http://127.0.0.1:1/a/");
				// With one repository, moving position 0 down by one goes past the end and is
				// refused.
				Assert.Equal (1, app.Run ("ro", "0", "+1"));
				Assert.Equal ("Invalid reorder command.", app.Output.Trim ());
			}
		}
		
		[Fact]
		public void PackageWithoutDescriptionIsRefused ()
		{
			using (var app = new TestApp ()) {
				string file = Path.Combine (app.Root, "bad.mpack");
				// The zip is created empty, so it has no add-in information file, and the message
				// names the package path.
				using (System.IO.Compression.ZipFile.Open (file, System.IO.Compression.ZipArchiveMode.Create)) {
				}
				Assert.Equal (1, app.Run ("install", "-y", file));
				Assert.Equal ("Add-in information file not found in package " + file + ".", app.Output.Trim ());
			}
		}
	}
}
