/*
 * Runs the registry, info, build, help and pkg-config commands of the console setup tool through
 * TestApp, checking the exit code and Output. Several tests copy Base 1.0 straight into the
 * add-ins folder, so only a registry scan can find it. Others build and read repository files,
 * manifests and registry dumps.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Program.Tests
{
	/// <summary>
	/// The registry, information, build and help commands of the console setup tool.
	/// </summary>
	public class RegistryCommandTests
	{
		[Fact]
		public void RegUpdateFindsAnAddinCopiedIntoTheAddinsFolder ()
		{
			using (var app = new TestApp ()) {
				// The first list creates the registry before Base is copied in, so the next list
				// must not show Base until reg-update scans the folder.
				app.Ok ("list");
				CopyBaseIntoTheAddinsFolder (app);
				app.Ok ("list");
				Assert.DoesNotContain ("Base tools", app.Output);
				app.Ok ("reg-update");
				app.Ok ("list");
				Assert.Contains ("Base tools", app.Output);
			}
		}
		
		[Fact]
		public void RegBuildRebuildsTheRegistry ()
		{
			using (var app = new TestApp ()) {
				app.Ok ("list");
				CopyBaseIntoTheAddinsFolder (app);
				// After reg-build, GetAddins yields exactly one add-in, Base. The application root
				// App is not among them.
				app.Ok ("reg-build");
				Assert.Equal ("Demo.Base,1.0", app.OpenRegistry ().GetAddins ().Single ().Id);
			}
		}
		
		/// <summary>
		/// Copies the source files of Base 1.0, its manifest and content, into a subfolder of
		/// AddinsDir, so the add-in is present without having been installed.
		/// </summary>
		static void CopyBaseIntoTheAddinsFolder (TestApp app)
		{
			string dir = Path.Combine (app.AddinsDir, "base");
			Directory.CreateDirectory (dir);
			foreach (string file in Directory.GetFiles (Path.Combine (app.Root, "src", "Base-1.0")))
				File.Copy (file, Path.Combine (dir, Path.GetFileName (file)));
		}
		
		[Fact]
		public void InfoOfAnIdAndOfAManifest ()
		{
			using (var app = new TestApp ()) {
				// Info by id prints the name and the extension points. Given a manifest path and
				// --xml, it prints an XML document whose Addin element carries the local id App.
				app.Ok ("info", "Demo.App");
				Assert.Contains ("Name: Demo application", app.Output);
				Assert.Contains ("* Extension Point: /Demo/Tools", app.Output);
				app.Ok ("info", Path.Combine (app.AppDir, "App.addin.xml"), "--xml");
				var doc = new XmlDocument ();
				doc.LoadXml (app.Output);
				Assert.Equal ("App", doc.SelectSingleNode ("/Addins/Addin/@id").Value);
			}
		}
		
		[Fact]
		public void InfoAllFiltersByNamespaceAndFull ()
		{
			using (var app = new TestApp ()) {
				app.MakeRepository ();
				app.Ok ("install", "-y", "Demo.Ext");
				// Without --full, --all leaves out the details of Ext. With --full and the
				// namespace filter -n Demo they appear, and a namespace that matches nothing gives
				// exit code 1.
				app.Ok ("info", "--all");
				Assert.DoesNotContain ("Name: Ext tools", app.Output);
				app.Ok ("info", "--all", "--full", "-n", "Demo");
				Assert.Contains ("Name: Ext tools", app.Output);
				Assert.Equal (1, app.Run ("info", "--all", "--full", "-n", "Other"));
			}
		}
		
		[Fact]
		public void DumpFilePrintsARegistryFile ()
		{
			using (var app = new TestApp ()) {
				app.Ok ("list");
				// The first list writes the registry files. Any .maddin among them is dumped, and
				// dump-file prints its fields in lower case, such as name.
				string file = Directory.GetFiles (app.RegistryDir, "*.maddin", SearchOption.AllDirectories).First ();
				app.Ok ("dump-file", file);
				Assert.Contains ("name: Demo application", app.Output);
			}
		}
		
		[Fact]
		public void LibrariesListTheAssembliesAsReferences ()
		{
			using (var app = new TestApp ()) {
				string dir = Path.Combine (app.AddinsDir, "lib");
				Directory.CreateDirectory (dir);
				File.Copy (typeof (FactAttribute).Assembly.Location, Path.Combine (dir, "Lib.dll"));
				// The manifest imports Lib.dll and depends on App. libraries -r prints the import
				// as a single -r: reference with its full path.
				File.WriteAllText (Path.Combine (dir, "Lib.addin.xml"), "<Addin id=\"Lib\" namespace=\"Demo\" version=\"1.0\">" +
					"<Runtime><Import assembly=\"Lib.dll\"/></Runtime><Dependencies><Addin id=\"App\" version=\"1.0\"/></Dependencies></Addin>");
				app.Ok ("libraries", "-r", "Demo.Lib");
				Assert.Equal ("-r:" + Path.Combine (dir, "Lib.dll"), app.Output.Trim ());
			}
		}
		
		[Fact]
		public void ApplicationsAndPackageComeFromPkgConfigFiles ()
		{
			using (var app = new TestApp ()) {
				string pc = Path.Combine (app.Root, "pc");
				Directory.CreateDirectory (pc);
				// The .pc file sets prefix and builds MonoAddinsRoot and MonoAddinsRegistry from
				// it. applications prints the file's base name with its Description.
				File.WriteAllText (Path.Combine (pc, "demo-app.pc"), "prefix=" + app.Root + "\nMonoAddinsRoot=${prefix}/app\nMonoAddinsRegistry=${prefix}/reg\n\nName: Demo\nDescription: Demo application\n");
				string old = Environment.GetEnvironmentVariable ("PKG_CONFIG_PATH");
				// PKG_CONFIG_PATH is pointed at the folder only for this test, and the old value
				// is restored in finally.
				Environment.SetEnvironmentVariable ("PKG_CONFIG_PATH", pc);
				try {
					app.Ok ("applications");
					Assert.Contains ("demo-app - Demo application", app.Output);
					var writer = new StringWriter ();
					TextWriter oldOut = Console.Out;
					Console.SetOut (writer);
					// --package goes straight to ConsoleSetupTool in this process, with
					// Console.Out redirected to a StringWriter so the list output can be read.
					int code = new Mono.Addins.Setup.Cli.ConsoleSetupTool ("Program.exe", null).Run (new [] { "--package", "demo-app", "list", "-r" });
					Console.SetOut (oldOut);
					Assert.Equal (0, code);
					Assert.Contains ("Demo application,1.0", writer.ToString ());
				} finally {
					Environment.SetEnvironmentVariable ("PKG_CONFIG_PATH", old);
				}
			}
		}
		
		[Fact]
		public void HelpListsTheCommandsAndExplainsOne ()
		{
			using (var app = new TestApp ()) {
				// help lists each command with its alias in parentheses, plus the global options.
				// help followed by an alias explains that one command with its arguments.
				app.Ok ("help");
				Assert.Contains ("rep-reorder (ro)", app.Output);
				Assert.Contains ("--registry PATH", app.Output);
				app.Ok ("help", "ro");
				Assert.Contains ("rep-reorder <repository> <position>", app.Output);
			}
		}
		
		[Fact]
		public void PackAndRepBuildIndexThePackages ()
		{
			using (var app = new TestApp ()) {
				string sub = Path.Combine (app.RepoDir, "more");
				// pack writes id_version.mpack into the -d folder. Ext goes into a subfolder, to
				// show that rep-build descends into subfolders.
				app.Ok ("pack", Path.Combine (app.Root, "src", "Base-1.0", "Base.addin.xml"), "-d:" + app.RepoDir);
				app.Ok ("pack", Path.Combine (app.Root, "src", "Ext-1.0", "Ext.addin.xml"), "-d:" + sub);
				using (var zip = System.IO.Compression.ZipFile.OpenRead (Path.Combine (sub, "Demo.Ext_1.0.mpack")))
					Assert.Equal (new [] { "Ext.addin.xml", "Ext.txt", "addin.info" }, zip.Entries.Select (e => e.FullName).OrderBy (n => n, StringComparer.Ordinal));
				// rep-build gives the subfolder its own main.mrep and writes an index.html at the
				// top that links the packages. rep-add with --updateNow reads the index at once,
				// so the install can follow directly.
				app.Ok ("rep-build", app.RepoDir, "-n:Demo");
				Assert.True (File.Exists (Path.Combine (sub, "main.mrep")));
				Assert.Contains ("Demo.Base_1.0.mpack", File.ReadAllText (Path.Combine (app.RepoDir, "index.html")));
				app.Ok ("rep-add", app.RepoDir, "--updateNow");
				app.Ok ("install", "-y", "Demo.Ext");
				Assert.Equal (2, app.OpenRegistry ().GetAddins ().Length);
			}
		}
		
		[Theory]
		[InlineData ("The add-in Demo.Nope is not installed.", "uninstall", "Demo.Nope")]
		[InlineData ("The add-in Demo.Nope is not available for install.", "install", "-y", "Demo.Nope")]
		[InlineData ("A directory name is required.", "rep-build")]
		[InlineData ("Invalid repository number.", "rep-remove", "7")]
		[InlineData ("Unknown command or option: frobnicate", "frobnicate")]
		public void HarmlessMistakesGiveTheirMessageAndFail (string message, params string[] args)
		{
			// Each mistake exits with 1 and prints only its message, with no stack trace.
			using (var app = new TestApp ()) {
				Assert.Equal (1, app.Run (args));
				Assert.Equal (message, app.Output.Trim ());
			}
		}
	}
}
