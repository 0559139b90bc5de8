using System;
using System.IO;

namespace Mono.Addins.Setup.Downloader
{
	/// <summary>
	/// Repositories in folders: file:// URLs and paths, which are taken as file URLs.
	/// </summary>
	public class LocalDownloader: BaseDownloader
	{
		protected override bool IsSupportedUrl (string url, out Uri uri)
		{
			if (Path.IsPathRooted (url) || File.Exists (url) || Directory.Exists (url))
				url = new Uri (Path.GetFullPath (url)).AbsoluteUri;
			return base.IsSupportedUrl (url, out uri) && uri.IsFile;
		}
		
		protected override string DownloadFile (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile)
		{
			File.Copy (uri.LocalPath, cachedFile, true);
			return cachedFile;
		}
	}
}
