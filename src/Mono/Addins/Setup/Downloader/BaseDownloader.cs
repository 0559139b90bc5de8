using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup.Downloader
{
	/// <summary>
	/// Gets the files of repositories of one kind. Find picks the downloader that takes a URL.
	/// </summary>
	public abstract class BaseDownloader
	{
		static readonly BaseDownloader[] downloaders = {
			new LocalDownloader (),
			new WebDownloader (),
			new Allabex.Downloader.UpdateServiceDownloader (),
			new Allabex.Downloader.MsSqlDownloader ()
		};
		
		/// <summary>
		/// The downloader that takes the URL, with the URL parsed, or null when none does.
		/// </summary>
		public static BaseDownloader Find (string url, out Uri uri)
		{
			foreach (BaseDownloader downloader in downloaders) {
				if (downloader.IsSupportedUrl (url, out uri))
					return downloader;
			}
			uri = null;
			return null;
		}
		
		protected virtual bool IsSupportedUrl (string url, out Uri uri)
		{
			return Uri.TryCreate (url, UriKind.Absolute, out uri);
		}
		
		/// <summary>
		/// The name of the file the URL points to.
		/// </summary>
		public virtual string GetFileComponent (Uri uri)
		{
			return Uri.UnescapeDataString (uri.Segments.Last ());
		}
		
		/// <summary>
		/// The URL of a file relative to the folder of the file the URL points to.
		/// </summary>
		public virtual string ReplaceFileComponent (Uri uri, string file)
		{
			return new Uri (uri, file).AbsoluteUri;
		}
		
		/// <summary>
		/// The URL of a file inside the folder the URL points to.
		/// </summary>
		public virtual string NormalizeUrl (Uri uri, string file)
		{
			return new Uri (new Uri (uri.AbsoluteUri.TrimEnd ('/') + "/"), file).AbsoluteUri;
		}
		
		/// <summary>
		/// Downloads the file into cachedFile and returns its path, or null when the repository
		/// has no such file.
		/// </summary>
		public string Download (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFile)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (cachedFile));
			return DownloadFile (monitor, uri, connectionSettings, null, cachedFile);
		}
		
		public IAsyncResult BeginDownload (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFile, AsyncCallback cb, object state)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (cachedFile));
			return BeginDownloadFile (monitor, uri, connectionSettings, null, cachedFile, cb, state);
		}
		
		/// <summary>
		/// Waits for the download and returns the path of the file, or throws why it failed.
		/// </summary>
		public static string EndDownload (IAsyncResult result)
		{
			FileAsyncResult fileResult = result as FileAsyncResult;
			if (fileResult == null)
				throw new InvalidOperationException (Resources.InvalidOperationInvalidIAsyncResultInstance);
			fileResult.AsyncWaitHandle.WaitOne ();
			if (fileResult.Exception != null)
				throw fileResult.Exception;
			if (fileResult.FilePath == null)
				throw new FileNotFoundException (Resources.FileNotFound, fileResult.Address);
			return fileResult.FilePath;
		}
		
		/// <summary>
		/// Runs DownloadFile on a pool thread.
		/// </summary>
		protected virtual IAsyncResult BeginDownloadFile (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile, AsyncCallback cb, object state)
		{
			FileAsyncResult result = new FileAsyncResult ();
			result.Monitor = monitor;
			result.Address = connectionSettings.Address;
			result.AsyncState = state;
			result.Callback = cb;
			ThreadPool.QueueUserWorkItem (delegate {
				try {
					result.FilePath = DownloadFile (monitor, uri, connectionSettings, cachedFilesDir, cachedFile);
				} catch (Exception ex) {
					result.Exception = ex;
				}
				result.SetDone ();
			});
			return result;
		}
		
		/// <summary>
		/// Downloads the file that the URL points to. cachedFilesDir, when it is an existing folder,
		/// is where the repository's files are kept under their relative paths; otherwise the file
		/// goes to cachedFile.
		/// </summary>
		protected abstract string DownloadFile (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile);
		
		protected Dictionary<string, string> GetQueryParameters (Uri uri)
		{
			return Allabex.RepoConnection.UriParser.GetQueryParameters (uri);
		}
		
		protected bool IsValidDownloadDir (string dir)
		{
			return !string.IsNullOrEmpty (dir) && Directory.Exists (dir);
		}
	}
}
