using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Mono.Addins.Description;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Installs, uninstalls and packages the add-ins of a registry, and gives access to its
	/// repositories. Installed packages go to a folder of their own in the registry's add-ins
	/// folder.
	/// </summary>
	public class SetupService
	{
		readonly AddinRegistry registry;
		readonly RepositoryRegistry repositories;
		
		public SetupService (AddinRegistry registry)
		{
			this.registry = registry;
			repositories = new RepositoryRegistry (this);
		}
		
		public AddinRegistry Registry {
			get { return registry; }
		}
		
		public RepositoryRegistry Repositories {
			get { return repositories; }
		}
		
		public string ApplicationNamespace { get; set; }
		
		/// <summary>
		/// Adds to packages the repository add-ins that they need and that are neither installed
		/// nor among them. toUninstall gets the installed versions of the add-ins that are
		/// replaced, unresolved the dependencies that no repository has.
		/// </summary>
		public bool ResolveDependencies (IProgressStatusListener listener, PackageCollection packages, out PackageCollection toUninstall, out DependencyCollection unresolved)
		{
			toUninstall = new PackageCollection ();
			unresolved = new DependencyCollection ();
			bool resolved = true;
			// The collection grows while it is walked, so added packages are resolved too.
			for (int n = 0; n < packages.Count; n++) {
				Package package = packages [n];
				string name = Addin.GetIdName (package.Id);
				if (packages.Take (n).Any (p => Addin.GetIdName (p.Id) == name)) {
					listener.ReportError (string.Format (Resources.ErrorCantInstallTwoVersionsOfTheSameAddin, name), null);
					resolved = false;
				}
				Addin installed = registry.GetAddin (name);
				if (installed != null)
					toUninstall.Add (Package.FromInstalled (installed));
				foreach (string dependency in package.Addin.Dependencies) {
					string depName = Addin.GetIdName (dependency);
					string depVersion = Addin.GetIdVersion (dependency);
					if (registry.GetAddin (dependency) != null || packages.Any (p => Addin.GetIdName (p.Id) == depName && Addin.CompareVersions (depVersion, p.Addin.Version) >= 0))
						continue;
					AddinRepositoryEntry entry = repositories.GetAvailableAddin (depName, null).LastOrDefault (e => Addin.CompareVersions (depVersion, e.Addin.Version) >= 0);
					if (entry != null)
						packages.Add (Package.FromRepositories (new [] { entry }, this));
					else {
						listener.ReportError (string.Format (Resources.ErrorThePackageCouldNotBeFoundInAnyRepository, dependency), null);
						unresolved.Add (new AddinDependency (dependency));
						resolved = false;
					}
				}
			}
			return resolved;
		}
		
		/// <summary>
		/// Unpacks the packages into the add-ins folder, removes the versions they replace and
		/// updates the registry. On a failure what was unpacked is removed again, the error is
		/// reported to the listener and false returned.
		/// </summary>
		public bool Install (IProgressStatusListener listener, PackageCollection packages)
		{
			listener.SetDescription (Resources.TaskInstallingAddins);
			var folders = new List<string> ();
			var replaced = new List<Addin> ();
			try {
				foreach (Package package in packages) {
					if (listener.IsCanceled)
						throw new CancelInstallException ();
					string file = package.GetFile (listener);
					listener.ReportInfo (string.Format (Resources.InfoInstalling, package.Name));
					Addin installed = registry.GetAddin (Addin.GetIdName (package.Id));
					if (installed != null)
						replaced.Add (installed);
					string folder = Path.Combine (registry.DefaultAddinsFolder, package.Id.Replace (',', '_'));
					if (Directory.Exists (folder))
						Directory.Delete (folder, true);
					folders.Add (folder);
					using (ZipArchive zip = ZipFile.OpenRead (file)) {
						foreach (ZipArchiveEntry entry in zip.Entries.Where (e => e.FullName != Package.InfoFile && e.Name.Length > 0)) {
							string target = Path.Combine (folder, entry.FullName);
							Directory.CreateDirectory (Path.GetDirectoryName (target));
							entry.ExtractToFile (target);
						}
					}
				}
				listener.DenyCancel ();
				listener.SetDescription (Resources.StepTaskFinishingInstallation);
				foreach (Addin addin in replaced.Where (a => !folders.Contains (a.Description.BasePath)))
					registry.RegisterForUninstall (addin.Id, GetAddinFiles (addin));
				registry.Update (listener, null);
				DeleteEmptyFolders (replaced);
				// An add-in disabled before it was uninstalled would stay disabled.
				foreach (Package package in packages)
					registry.EnableAddin (package.Id);
				return true;
			} catch (Exception ex) {
				listener.ReportError (ex.Message, ex);
				listener.SetDescription (Resources.StepTaskRollingBackInstall);
				foreach (string folder in folders.Where (Directory.Exists))
					Directory.Delete (folder, true);
				return false;
			}
		}
		
		/// <summary>
		/// Uninstalls the add-ins and those that depend on them.
		/// </summary>
		public void Uninstall (IProgressStatusListener listener, IEnumerable<string> ids)
		{
			listener.SetDescription (Resources.TaskUninstallingAddins);
			var addins = new List<Addin> ();
			foreach (string id in ids) {
				Addin addin = registry.GetAddin (id);
				if (addin == null)
					throw new InstallException (string.Format (Resources.InstallTheAddinIsNotInstalled, id));
				if (!addin.Description.CanUninstall)
					throw new InstallException (string.Format (Resources.InstallTheAddinIsProtectedAndCantBeUninstalled, id));
				addins.Add (addin);
				addins.AddRange (GetDependentAddins (addin.Id, true));
			}
			addins = addins.Distinct ().ToList ();
			foreach (Addin addin in addins) {
				listener.ReportInfo (string.Format (Resources.InfoUninstalling, addin.Name));
				registry.RegisterForUninstall (addin.Id, GetAddinFiles (addin));
			}
			listener.SetDescription (Resources.StepTaskDeletingFiles);
			registry.Update (listener, null);
			DeleteEmptyFolders (addins);
		}
		
		/// <summary>
		/// All files of an add-in installed in its own folder of the add-ins folder; otherwise the
		/// add-in file and the files its description names.
		/// </summary>
		string[] GetAddinFiles (Addin addin)
		{
			string folder = addin.Description.BasePath;
			if (IsOwnFolder (folder))
				return Directory.GetFiles (folder, "*", SearchOption.AllDirectories);
			return new [] { addin.AddinFile }.Concat (addin.Description.AllFiles.Cast<string> ().Select (f => Path.Combine (folder, f))).ToArray ();
		}
		
		bool IsOwnFolder (string folder)
		{
			return Path.GetFullPath (Path.GetDirectoryName (folder.TrimEnd (Path.DirectorySeparatorChar))) == Path.GetFullPath (registry.DefaultAddinsFolder).TrimEnd (Path.DirectorySeparatorChar);
		}
		
		void DeleteEmptyFolders (IEnumerable<Addin> addins)
		{
			foreach (string folder in addins.Select (a => a.Description.BasePath).Where (f => IsOwnFolder (f) && Directory.Exists (f))) {
				if (!Directory.EnumerateFiles (folder, "*", SearchOption.AllDirectories).Any ())
					Directory.Delete (folder, true);
			}
		}
		
		/// <summary>
		/// The installed add-ins that need the add-in, and with recursive those that need them.
		/// </summary>
		public Addin[] GetDependentAddins (string id, bool recursive)
		{
			var result = new List<Addin> ();
			foreach (Addin addin in registry.GetAddins ().Where (a => AddinExtensions.DependsOn (a, id))) {
				if (result.Contains (addin))
					continue;
				result.Add (addin);
				if (recursive)
					result.AddRange (GetDependentAddins (addin.Id, true).Where (a => !result.Contains (a)));
			}
			return result.ToArray ();
		}
		
		/// <summary>
		/// Writes the index "main.mrep" and a page "index.html" of the packages in the folder.
		/// Subfolders that hold packages get indexes of their own, which the folder's index links
		/// to. Returns false when there are no packages.
		/// </summary>
		public bool BuildRepository (IProgressStatusListener listener, string path, string name)
		{
			listener.ReportInfo (string.Format (Resources.InfoCheckingDirectory, path));
			Repository repository = new Repository ();
			repository.SetName (name);
			foreach (string file in Directory.GetFiles (path, "*.mpack").OrderBy (f => f)) {
				AddinEntry entry = new AddinEntry { Url = Path.GetFileName (file), Addin = Package.FromFile (file).Addin };
				// The image is put beside the package, so that the window can show it.
				if (!string.IsNullOrEmpty (entry.Addin.Image)) {
					using (ZipArchive zip = ZipFile.OpenRead (file)) {
						ZipArchiveEntry image = zip.GetEntry (entry.Addin.Image.Replace ('\\', '/'));
						entry.Addin.Image = Path.GetFileNameWithoutExtension (file) + "/" + Path.GetFileName (entry.Addin.Image);
						if (image != null) {
							Directory.CreateDirectory (Path.Combine (path, Path.GetFileNameWithoutExtension (file)));
							image.ExtractToFile (Path.Combine (path, entry.Addin.Image), true);
						}
					}
				}
				repository.AddItem (entry);
				listener.ReportInfo (string.Format (Resources.InfoAddedAddin, entry.Addin.Id));
			}
			foreach (string dir in Directory.GetDirectories (path).OrderBy (d => d)) {
				if (BuildRepository (listener, dir, name))
					repository.AddItem (new TimestampHolder { Url = Path.GetFileName (dir) + "/" + RepositoryRegistry.MainFile });
			}
			if (repository.AddinEntries.Count == 0 && repository.RemoteRepositories.Count == 0)
				return false;
			using (StreamWriter writer = File.CreateText (Path.Combine (path, RepositoryRegistry.MainFile)))
				RepositoryRegistry.RepositorySerializer.Serialize (writer, repository);
			listener.ReportInfo (string.Format (Resources.InfoUpdatedMainMrep, path));
			
			StringBuilder page = new StringBuilder ();
			string title = WebUtility.HtmlEncode (name ?? Resources.IndexPageAddinRepository);
			page.AppendFormat ("<html><head><title>{0}</title></head><body>\n<h1>{0}</h1>\n<p>{1}</p>\n<table border=\"1\">\n", title, Resources.IndexPageThisIsListOfAddinsAvailableInThisRepository);
			page.AppendFormat ("<tr><th>{0}</th><th>{1}</th></tr>\n", Resources.IndexPageAddin, Resources.IndexPageVersion);
			foreach (AddinEntry entry in repository.AddinEntries)
				page.AppendFormat ("<tr><td><a href=\"{0}\">{1}</a></td><td>{2}</td></tr>\n", Uri.EscapeUriString (entry.Url), WebUtility.HtmlEncode (entry.Addin.Name), entry.Addin.Version);
			page.Append ("</table>\n</body></html>\n");
			File.WriteAllText (Path.Combine (path, "index.html"), page.ToString ());
			return true;
		}
		
		/// <summary>
		/// Makes a package "ID_VERSION.mpack" in outDir of each add-in file (a manifest or an
		/// assembly), with the add-in file, the files its description names and the
		/// description, and the image its "Image" property names. Manifests are read as they are;
		/// assemblies are scanned by the registry.
		/// </summary>
		public void BuildPackage (IProgressStatusListener listener, string outDir, string[] files)
		{
			foreach (string file in files.Select (Path.GetFullPath)) {
				AddinDescription description = file.EndsWith (".xml") || file.EndsWith (".addin") ? AddinDescription.Read (file) : registry.GetAddinDescription (listener, file);
				if (description == null)
					throw new InstallException (string.Format (Resources.ErrorCouldNotReadAddinFile, file));
				string target = Path.Combine (outDir, description.AddinId.Replace (',', '_') + ".mpack");
				listener.ReportInfo (string.Format (Resources.InfoCreatingPackage, target));
				Directory.CreateDirectory (outDir);
				if (File.Exists (target))
					File.Delete (target);
				using (ZipArchive zip = ZipFile.Open (target, ZipArchiveMode.Create)) {
					using (Stream stream = zip.CreateEntry (Package.InfoFile).Open ())
						description.SaveToXml ().Save (stream);
					string image = description.Properties.GetPropertyValue ("Image");
					var contents = new [] { Path.GetFileName (file), image }.Concat (description.AllFiles.Cast<string> ()).Where (f => !string.IsNullOrEmpty (f)).Distinct ();
					foreach (string content in contents) {
						string path = Path.Combine (Path.GetDirectoryName (file), content);
						if (!File.Exists (path))
							throw new InstallException (string.Format (Resources.ErrorMandatoryImportFileDoesNotExist, path));
						zip.CreateEntryFromFile (path, content.Replace (Path.DirectorySeparatorChar, '/'));
					}
				}
			}
		}
		
		/// <summary>
		/// The applications that pkg-config files in PKG_CONFIG_PATH and the system's pkgconfig
		/// folders describe (see Application).
		/// </summary>
		public static Application[] GetExtensibleApplications ()
		{
			var apps = new List<Application> ();
			var dirs = (Environment.GetEnvironmentVariable ("PKG_CONFIG_PATH") ?? string.Empty).Split (Path.PathSeparator)
				.Concat (new [] { "/usr/local/lib/pkgconfig", "/usr/lib/pkgconfig", "/usr/share/pkgconfig" });
			foreach (string dir in dirs.Where (d => d.Length > 0 && Directory.Exists (d)).Distinct ()) {
				foreach (string file in Directory.GetFiles (dir, "*.pc")) {
					Application app = Application.FromPcFile (file);
					if (app != null && !apps.Any (a => a.Name == app.Name))
						apps.Add (app);
				}
			}
			return apps.ToArray ();
		}
	}
}
