/*
 * Keeps the list of registered repositories and their cached indexes. The list is read from the
 * config file on first use, and each change to it is written back at once. Updating a repository
 * downloads its index into the record's cache folder and then, recursively, each index it links
 * to. Queries for available add-ins never download: they read only the cached indexes of enabled
 * records, so they find nothing for a repository until it has been updated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using App.Core;
using Mono.Addins.Setup.Downloader;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// The repositories registered for a registry. They are kept in "addins-setup.config" in the
	/// registry folder, and their downloaded indexes and packages in "repository-cache/ID".
	/// </summary>
	public class RepositoryRegistry
	{
		internal const string MainFile = "main.mrep";
		/// <summary>
		/// The list is serialized under a root element named "Repositories".
		/// </summary>
		static readonly XmlSerializer recordsSerializer = new XmlSerializer (typeof (List<RepositoryRecord>), new XmlRootAttribute ("Repositories"));
		internal static readonly XmlSerializer RepositorySerializer = new XmlSerializer (typeof (Repository));
		
		readonly SetupService service;
		List<RepositoryRecord> records;
		
		internal RepositoryRegistry (SetupService service)
		{
			this.service = service;
		}
		
		string ConfigFile {
			get { return Path.Combine (service.Registry.RegistryPath, "addins-setup.config"); }
		}
		
		/// <summary>
		/// Loaded once and kept in memory; a missing config file gives an empty list, and the file
		/// is not read again later.
		/// </summary>
		List<RepositoryRecord> Records {
			get {
				if (records == null) {
					if (File.Exists (ConfigFile)) {
						using (StreamReader reader = File.OpenText (ConfigFile))
							records = (List<RepositoryRecord>) recordsSerializer.Deserialize (reader);
					} else
						records = new List<RepositoryRecord> ();
				}
				return records;
			}
		}
		
		/// <summary>
		/// The registry folder may not exist yet, and File.CreateText needs it.
		/// </summary>
		void Save ()
		{
			Directory.CreateDirectory (service.Registry.RegistryPath);
			using (StreamWriter writer = File.CreateText (ConfigFile))
				recordsSerializer.Serialize (writer, Records);
		}
		
		/// <summary>
		/// Each record has its own folder, named by its random Id, so repositories never share
		/// cached files.
		/// </summary>
		string GetCacheDir (RepositoryRecord record)
		{
			return Path.Combine (service.Registry.RegistryPath, "repository-cache", record.Id);
		}
		
		/// <summary>
		/// Matches the exact stored address, which is the normalized one from RegisterRepository,
		/// so an address given in another form is not found and throws.
		/// </summary>
		RepositoryRecord GetRecord (string url)
		{
			RepositoryRecord record = Records.FirstOrDefault (r => r.ConnectionSettings.Address == url);
			if (record == null)
				throw new InstallException (Resources.InstallRepositoryNotRegistered);
			return record;
		}
		
		/// <summary>
		/// A URL that does not name an index file is taken as the folder of "main.mrep". An
		/// address registered before is not added again.
		/// </summary>
		public AddinRepository RegisterRepository (IProgressStatusListener listener, ConnectionSettings connectionSettings, bool updateNow)
		{
			Uri uri;
			BaseDownloader downloader = BaseDownloader.Find (connectionSettings.Address, out uri);
			if (downloader == null)
				throw new InstallException (string.Format (Resources.ErrorTheRepositoryCouldNotBeRegistered, connectionSettings.Address));
			// An address whose file part ends in ".mrep" is kept as it is; any other address is
			// normalized with "main.mrep" before the duplicate check.
			string url = downloader.GetFileComponent (uri).EndsWith (".mrep") ? uri.AbsoluteUri : downloader.NormalizeUrl (uri, MainFile);
			RepositoryRecord record = Records.FirstOrDefault (r => r.ConnectionSettings.Address == url);
			if (record == null) {
				// The caller's settings object is changed and then kept by the new record.
				connectionSettings.Address = url;
				record = new RepositoryRecord { Id = Guid.NewGuid ().ToString ("N"), ConnectionSettings = connectionSettings, Enabled = true };
				Records.Add (record);
				Save ();
			}
			// Runs for an existing record too, so registering a known address again can refresh
			// it.
			if (updateNow)
				UpdateRecord (listener, record);
			return record;
		}
		
		public void RemoveRepository (string url)
		{
			RepositoryRecord record = GetRecord (url);
			Records.Remove (record);
			Save ();
			// The record is saved as removed before its cache is deleted.
			DeleteCache (record);
		}
		
		public void SetRepositoryEnabled (string url, bool enabled)
		{
			GetRecord (url).Enabled = enabled;
			Save ();
		}
		
		public AddinRepository[] GetRepositories ()
		{
			return Records.ToArray ();
		}
		
		/// <summary>
		/// Both indexes refer to the current list; to is the final position, e.g. [A,B,C] with from
		/// 0 and to 2 becomes [B,C,A].
		/// </summary>
		public void ReorderRepository (int from, int to)
		{
			if (from < 0 || from >= Records.Count || to < 0 || to >= Records.Count)
				throw new InstallException (Resources.InstallInvalidReorderCommand);
			RepositoryRecord record = Records [from];
			Records.RemoveAt (from);
			Records.Insert (to, record);
			Save ();
		}
		
		public void ClearCachedRepository (string url)
		{
			DeleteCache (GetRecord (url));
		}
		
		void DeleteCache (RepositoryRecord record)
		{
			string dir = GetCacheDir (record);
			if (Directory.Exists (dir))
				Directory.Delete (dir, true);
		}
		
		public void UpdateAllRepositories (IProgressStatusListener listener)
		{
			listener.SetDescription (Resources.TaskUpdatingRepositories);
			// Disabled repositories are not updated.
			foreach (RepositoryRecord record in Records.Where (r => r.Enabled).ToArray ())
				UpdateRecord (listener, record);
		}
		
		public void UpdateRepository (IProgressStatusListener listener, string url)
		{
			UpdateRecord (listener, GetRecord (url));
		}
		
		/// <summary>
		/// Downloads the index of the repository and the indexes it links to. A failure is
		/// reported to the listener and leaves the other repositories to be updated.
		/// </summary>
		void UpdateRecord (IProgressStatusListener listener, RepositoryRecord record)
		{
			listener.SetDescription (string.Format (Resources.TaskUpdatingFrom, record.Title));
			try {
				// The name found in the downloaded index replaces the stored name and is saved.
				Repository repository = DownloadIndex (listener, record, record.ConnectionSettings.Address, Path.Combine (GetCacheDir (record), MainFile));
				record.Name = repository.GetName ();
				Save ();
			} catch (Exception ex) {
				listener.ReportError (string.Format (Resources.ErrorCouldNotGetInformationFromRepositoryRepository, record.Title, ex.GetFullMessage ().Trim ()), ex);
			}
		}
		
		Repository DownloadIndex (IProgressStatusListener listener, RepositoryRecord record, string url, string cachedFile)
		{
			Uri uri;
			BaseDownloader downloader = BaseDownloader.Find (url, out uri);
			// A null result from the downloader counts as a failed download.
			if (downloader.Download (new ProgressStatusAdapter (listener), uri, record.ConnectionSettings, cachedFile) == null)
				throw new InstallException (string.Format (Resources.ErrorCouldNotGetInformationFromRepository, url));
			Repository repository = ReadIndex (cachedFile);
			// A linked index's Url is relative: it replaces the file part of the parent's address
			// and is stored at the same relative path beside the parent's cached file, so the
			// cache mirrors the remote layout.
			foreach (RepositoryEntry linked in repository.RemoteRepositories)
				DownloadIndex (listener, record, downloader.ReplaceFileComponent (uri, linked.Url), Path.Combine (Path.GetDirectoryName (cachedFile), linked.Url));
			return repository;
		}
		
		static Repository ReadIndex (string file)
		{
			using (StreamReader reader = File.OpenText (file))
				return (Repository) RepositorySerializer.Deserialize (reader);
		}
		
		/// <summary>
		/// The add-ins of the enabled repositories, as their last update left them.
		/// </summary>
		IEnumerable<AddinEntry> GetEntries ()
		{
			// The iterator is lazy, so records and index files are read only as the result is
			// enumerated.
			foreach (RepositoryRecord record in Records.Where (r => r.Enabled)) {
				string file = Path.Combine (GetCacheDir (record), MainFile);
				if (File.Exists (file)) {
					foreach (AddinEntry entry in ReadEntries (record, record.ConnectionSettings.Address, file))
						yield return entry;
				}
			}
		}
		
		IEnumerable<AddinEntry> ReadEntries (RepositoryRecord record, string url, string file)
		{
			Repository repository = ReadIndex (file);
			// Each index gets the address it came from, the record's connection settings, its
			// cache folder and the record's name.
			repository.SetLocation (url);
			repository.SetConnectionSettings (record.ConnectionSettings);
			repository.SetRootPath (Path.GetDirectoryName (file));
			repository.SetName (record.Name);
			foreach (AddinEntry entry in repository.AddinEntries) {
				// Links each entry back to the record it was found through.
				entry.RegisteredOn = record;
				yield return entry;
			}
			Uri uri;
			BaseDownloader downloader = BaseDownloader.Find (url, out uri);
			foreach (RepositoryEntry linked in repository.RemoteRepositories) {
				string linkedFile = Path.Combine (Path.GetDirectoryName (file), linked.Url);
				// A linked index that is not in the cache, for example after a failed update, is
				// skipped.
				if (File.Exists (linkedFile)) {
					foreach (AddinEntry entry in ReadEntries (record, downloader.ReplaceFileComponent (uri, linked.Url), linkedFile))
						yield return entry;
				}
			}
		}
		
		public AddinRepositoryEntry[] GetAvailableAddins ()
		{
			return GetEntries ().ToArray ();
		}
		
		/// <summary>
		/// The entries of an add-in id without version, of one version or of any when version is
		/// null, from the lowest version to the highest.
		/// </summary>
		public AddinRepositoryEntry[] GetAvailableAddin (string id, string version)
		{
			// The id is compared without its version; the version, when given, must match the
			// string exactly.
			return SortByVersion (GetEntries ().Where (e => Addin.GetIdName (e.Addin.Id) == id && (version == null || e.Addin.Version == version))).ToArray ();
		}
		
		/// <summary>
		/// Entries of versions higher than the installed versions of their add-ins.
		/// </summary>
		public AddinRepositoryEntry[] GetAvailableUpdates (RepositorySearchFlags flags)
		{
			var updates = SortByVersion (GetEntries ().Where (e => {
				Addin installed = service.Registry.GetAddin (Addin.GetIdName (e.Addin.Id));
				return installed != null && Addin.CompareVersions (installed.Version, e.Addin.Version) > 0;
			}));
			if ((flags & RepositorySearchFlags.LatestVersionsOnly) != 0)
				updates = updates.GroupBy (e => Addin.GetIdName (e.Addin.Id)).SelectMany (g => g.Where (e => e.Addin.Version == g.Last ().Addin.Version));
			return updates.ToArray ();
		}
		
		static IEnumerable<AddinEntry> SortByVersion (IEnumerable<AddinEntry> entries)
		{
			var list = entries.ToList ();
			// List.Sort is not stable, so entries of equal version may come in any order.
			list.Sort ((a, b) => Addin.CompareVersions (b.Addin.Version, a.Addin.Version));
			return list;
		}
	}
}
