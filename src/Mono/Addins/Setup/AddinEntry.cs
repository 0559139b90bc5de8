using System;
using System.IO;
using System.Xml.Serialization;
using Mono.Addins.Setup.Downloader;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// An add-in of a repository index; Url is its package, relative to the index.
	/// </summary>
	public class AddinEntry: RepositoryEntry, AddinRepositoryEntry
	{
		public AddinHeader Addin { get; set; }
		
		/// <summary>
		/// The registered repository the entry was read from.
		/// </summary>
		[XmlIgnore]
		public AddinRepository RegisteredOn { get; set; }
		
		/// <summary>
		/// The file is relative to the index, and is kept in the repository's cache folder.
		/// </summary>
		public IAsyncResult BeginDownloadFile (string file, AsyncCallback callback, object state)
		{
			Uri uri;
			BaseDownloader downloader = GetDownloader (file, out uri);
			return downloader.BeginDownload (null, uri, Repository.GetConnectionSettings (), Path.Combine (Repository.GetRootPath (), file), callback, state);
		}
		
		public Stream EndDownloadFile (IAsyncResult result)
		{
			return File.OpenRead (BaseDownloader.EndDownload (result));
		}
		
		/// <summary>
		/// Downloads the add-in's package into the repository's cache folder and returns its path.
		/// </summary>
		internal string DownloadPackage (IProgressStatusListener listener)
		{
			Uri uri;
			BaseDownloader downloader = GetDownloader (Url, out uri);
			return downloader.Download (new ProgressStatusAdapter (listener), uri, Repository.GetConnectionSettings (), Path.Combine (Repository.GetRootPath (), Url));
		}
		
		BaseDownloader GetDownloader (string file, out Uri uri)
		{
			Uri location;
			BaseDownloader downloader = BaseDownloader.Find (Repository.GetLocation (), out location);
			uri = new Uri (downloader.ReplaceFileComponent (location, file));
			return downloader;
		}
	}
}
