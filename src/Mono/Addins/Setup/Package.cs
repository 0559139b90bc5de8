using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Mono.Addins.Description;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// An add-in to install, from a package file or from repository entries, or an installed
	/// add-in that an installation replaces. A package file (.mpack) is a zip archive of the
	/// add-in's files with its description in "addin.info".
	/// </summary>
	public class Package
	{
		internal const string InfoFile = "addin.info";
		
		readonly AddinHeader header;
		string file;
		AddinRepositoryEntry[] entries;
		
		Package (AddinHeader header)
		{
			this.header = header;
		}
		
		public string Name {
			get { return header.Name + " " + header.Version; }
		}
		
		public string Id {
			get { return header.Id; }
		}
		
		internal AddinHeader Addin {
			get { return header; }
		}
		
		public static Package FromFile (string file)
		{
			AddinDescription description;
			using (ZipArchive zip = ZipFile.OpenRead (file)) {
				ZipArchiveEntry info = zip.GetEntry (InfoFile);
				if (info == null)
					throw new InstallException (string.Format (Resources.InstallAddinInformationFileNotFoundInPackage, file));
				using (Stream stream = info.Open ())
					description = AddinDescription.Read (stream, Path.GetDirectoryName (Path.GetFullPath (file)));
			}
			return new Package (AddinHeader.FromDescription (description)) { file = file };
		}
		
		/// <summary>
		/// A package file, or the latest version of an add-in id ("id" or "id,version") in the
		/// registered repositories; null when there is neither.
		/// </summary>
		public static Package From (string idOrFile, SetupService service)
		{
			if (File.Exists (idOrFile))
				return FromFile (idOrFile);
			string version = Mono.Addins.Addin.GetIdVersion (idOrFile);
			AddinRepositoryEntry[] available = service.Repositories.GetAvailableAddin (Mono.Addins.Addin.GetIdName (idOrFile), version.Length == 0 ? null : version);
			if (available.Length == 0)
				return null;
			string id = available.Last ().Addin.Id;
			return FromRepositories (available.Where (e => e.Addin.Id == id).ToArray (), service);
		}
		
		/// <summary>
		/// One add-in offered by several repositories; the package is downloaded from the first
		/// that has it.
		/// </summary>
		public static Package FromRepositories (AddinRepositoryEntry[] entries, SetupService service)
		{
			if (entries.Length == 0)
				throw new InstallException (Resources.InstallMustBeSpecifiedAtLeastOneRepositoryEntry);
			if (entries.Any (e => e.Addin.Id != entries [0].Addin.Id))
				throw new InstallException (Resources.InstallAllRepositoryEntriesMustPointToTheSameAddin);
			return new Package (entries [0].Addin) { entries = entries };
		}
		
		internal static Package FromInstalled (Mono.Addins.Addin addin)
		{
			return new Package (AddinHeader.FromDescription (addin.Description));
		}
		
		/// <summary>
		/// The package file, downloaded first when the package comes from repositories.
		/// </summary>
		internal string GetFile (IProgressStatusListener listener)
		{
			Exception error = null;
			for (int n = 0; file == null && n < entries.Length; n++) {
				try {
					listener.SetDescription (string.Format (Resources.StepTaskDownloading, Name));
					file = ((AddinEntry) entries [n]).DownloadPackage (listener);
				} catch (Exception ex) {
					listener.ReportWarning (string.Format (Resources.WarningCouldNotGetTheFileFromTheRepository, ex.Message));
					error = ex;
				}
			}
			if (file == null)
				throw new InstallException (string.Format (Resources.InstallCouldNotGetThePackage, Name), error);
			return file;
		}
	}
}
