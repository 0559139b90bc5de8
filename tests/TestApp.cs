using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Addins;
using Mono.Addins.Setup.Cli;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Program.Tests
{
	/// <summary>
	/// A hand-made application in a temporary folder: a root add-in "Demo.App", the manifests of
	/// the add-ins Demo.Base and Demo.Ext (which needs Demo.Base), a registry and a repository
	/// folder. Run calls the console setup tool as Program.exe does, with this registry.
	/// </summary>
	public class TestApp: IDisposable
	{
		public readonly string Root = Path.Combine (Path.GetTempPath (), "addin-test-" + Guid.NewGuid ().ToString ("N"));
		
		public TestApp ()
		{
			Directory.CreateDirectory (AppDir);
			Directory.CreateDirectory (RepoDir);
			File.WriteAllText (Path.Combine (AppDir, "App.addin.xml"),
				"<Addin id=\"App\" namespace=\"Demo\" version=\"1.0\" isroot=\"true\" name=\"Demo application\">" +
				"<ExtensionPoint path=\"/Demo/Tools\"><ExtensionNode name=\"Tool\"/></ExtensionPoint></Addin>");
			WriteAddin ("Base", "1.0");
			WriteAddin ("Ext", "1.0", "Base");
		}
		
		public string AppDir { get { return Path.Combine (Root, "app"); } }
		public string RegistryDir { get { return Path.Combine (Root, "reg"); } }
		public string AddinsDir { get { return Path.Combine (RegistryDir, "addins"); } }
		public string RepoDir { get { return Path.Combine (Root, "repo"); } }
		
		/// <summary>
		/// Writes src/ID-VERSION/ID.addin.xml with a data file, and returns the manifest's path.
		/// </summary>
		public string WriteAddin (string id, string version, params string[] dependencies)
		{
			string dir = Path.Combine (Root, "src", id + "-" + version);
			Directory.CreateDirectory (dir);
			File.WriteAllText (Path.Combine (dir, id + ".txt"), id);
			string deps = "<Addin id=\"App\" version=\"1.0\"/>";
			foreach (string dep in dependencies)
				deps += "<Addin id=\"" + dep + "\" version=\"1.0\"/>";
			string file = Path.Combine (dir, id + ".addin.xml");
			File.WriteAllText (file, "<Addin id=\"" + id + "\" namespace=\"Demo\" version=\"" + version + "\" name=\"" + id + " tools\" category=\"Tools\">" +
				"<Runtime><Import file=\"" + id + ".txt\"/></Runtime><Dependencies>" + deps + "</Dependencies>" +
				"<Extension path=\"/Demo/Tools\"><Tool id=\"" + id + "\"/></Extension></Addin>");
			return file;
		}
		
		public string Output { get; private set; }
		
		/// <summary>
		/// Runs the setup tool with the global options of this application; input answers its
		/// questions. Returns the exit code; Output holds what it wrote.
		/// </summary>
		public int RunWithInput (string input, params string[] args)
		{
			var global = new [] { "--registry", RegistryDir, "--path", AppDir, "--addinspath", "addins" };
			var all = new string [global.Length + args.Length];
			global.CopyTo (all, 0);
			args.CopyTo (all, global.Length);
			TextWriter oldOut = Console.Out;
			TextReader oldIn = Console.In;
			var writer = new StringWriter ();
			try {
				Console.SetOut (writer);
				Console.SetIn (new StringReader (input ?? string.Empty));
				return new ConsoleSetupTool ("Program.exe", null).Run (all);
			} finally {
				Console.SetOut (oldOut);
				Console.SetIn (oldIn);
				Output = writer.ToString ();
			}
		}
		
		public int Run (params string[] args)
		{
			return RunWithInput (null, args);
		}
		
		/// <summary>
		/// Runs the setup tool and checks that it succeeds.
		/// </summary>
		public void Ok (params string[] args)
		{
			int code = RunWithInput (null, args);
			Assert.True (code == 0, Output);
		}
		
		/// <summary>
		/// Packs Base 1.0 and Ext 1.0 into the repository folder, indexes it as "Demo" and
		/// registers it.
		/// </summary>
		public void MakeRepository ()
		{
			Ok ("pack", Path.Combine (Root, "src", "Base-1.0", "Base.addin.xml"), Path.Combine (Root, "src", "Ext-1.0", "Ext.addin.xml"), "-d:" + RepoDir);
			Ok ("rep-build", RepoDir, "-n:Demo");
			Ok ("rep-add", RepoDir, "--updateNow");
		}
		
		/// <summary>
		/// The registry as an application opening it would see it.
		/// </summary>
		public AddinRegistry OpenRegistry ()
		{
			return new AddinRegistry (RegistryDir, AppDir, "addins");
		}
		
		/// <summary>
		/// Serves a folder over http on 127.0.0.1 until disposed; returns the base URL. With a
		/// gate, files are sent only once the gate is open.
		/// </summary>
		public static IDisposable Serve (string dir, out string url, WaitHandle gate = null)
		{
			url = "http://127.0.0.1:" + FreePort () + "/";
			var listener = new HttpListener ();
			listener.Prefixes.Add (url);
			listener.Start ();
			new Thread (() => {
				while (listener.IsListening) {
					HttpListenerContext context;
					try {
						context = listener.GetContext ();
					} catch (Exception) {
						return;
					}
					string file = Path.Combine (dir, context.Request.Url.AbsolutePath.TrimStart ('/'));
					if (gate != null)
						gate.WaitOne ();
					if (File.Exists (file)) {
						byte[] data = File.ReadAllBytes (file);
						context.Response.OutputStream.Write (data, 0, data.Length);
					} else
						context.Response.StatusCode = 404;
					context.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
			return new Stopper (listener);
		}
		
		class Stopper: IDisposable
		{
			readonly HttpListener listener;
			public Stopper (HttpListener listener) { this.listener = listener; }
			public void Dispose () { listener.Close (); }
		}
		
		public static int FreePort ()
		{
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop ();
			return port;
		}
		
		/// <summary>
		/// Starts a stand-in of stubs/ with python3 and waits for its first line; disposing stops it.
		/// </summary>
		public static Process StartStub (string script, string arguments)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists (Path.Combine (dir, "stubs")))
				dir = Path.GetDirectoryName (dir);
			var info = new ProcessStartInfo ("python3", "\"" + Path.Combine (dir, "stubs", script) + "\" " + arguments) {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			Process process = Process.Start (info);
			if (arguments.StartsWith ("fill ")) {
				process.WaitForExit ();
				Assert.True (process.ExitCode == 0, process.StandardError.ReadToEnd ());
				return process;
			}
			process.ErrorDataReceived += (s, e) => { };
			process.BeginErrorReadLine ();
			Assert.NotNull (process.StandardOutput.ReadLine ());
			return process;
		}
		
		public void Dispose ()
		{
			try {
				Directory.Delete (Root, true);
			} catch (IOException) {
			}
		}
	}
}
