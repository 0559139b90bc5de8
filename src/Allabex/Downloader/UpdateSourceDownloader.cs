/*
 * Base for downloaders whose URLs carry the wanted file in a "file" query parameter and whose data
 * comes from the IUpdateDataService built by CreateUpdateService. The URL helpers read or rewrite
 * that parameter. DownloadFile picks the requested or highest version and finds the item whose
 * relative name equals the file parameter. It fetches that item either into the cache directory or
 * into a temporary directory that is copied to cachedFile, and returns null on any miss.
 * BeginDownloadFile runs this download synchronously and returns a result that is already
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allabex.UpdateService.Client;
using Mono.Addins;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Downloader;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Allabex.Downloader
{
	public abstract class UpdateSourceDownloader: BaseDownloader
	{
		#region Methods

		public override string GetFileComponent(Uri uri)
		{
			Dictionary<string, string> queryParameters = GetQueryParameters(uri);

			string result;
			// Without a file parameter the component is the empty string, not null.
			if (!queryParameters.TryGetValue("file", out result))
				result = string.Empty;
			return result;
		}

		public override string ReplaceFileComponent(Uri uri, string file)
		{
			string currentFilePath = GetFileComponent(uri);
			// Only the directory part of the current file is kept. "bin/old.dll" with "/new.dll"
			// gives "bin", the separator, then "new.dll". Without any slash the result is just
			// "new.dll".
			int slashIndex = currentFilePath.LastIndexOfAny(new[] { '/', '\\' });
			string newFilePath;
			if (slashIndex == -1)
				newFilePath = file.TrimStart('/', '\\');
			else
				newFilePath = string.Format("{0}{1}{2}", currentFilePath.Remove(slashIndex).TrimEnd('/', '\\'), Path.DirectorySeparatorChar, file.TrimStart('/', '\\'));
			return ReplaceFileComponentInternal(uri, newFilePath);
		}

		public override string NormalizeUrl(Uri uri, string file)
		{
			string currentFilePath = GetFileComponent(uri);
			// This keeps the whole current path as a directory. An empty file component gives a
			// path that starts with the separator.
			string newFilePath = string.Format("{0}{1}{2}", currentFilePath.TrimEnd('/', '\\'), Path.DirectorySeparatorChar, file.TrimStart('/', '\\'));
			return ReplaceFileComponentInternal(uri, newFilePath);
		}

		private string ReplaceFileComponentInternal(Uri uri, string file)
		{
			Dictionary<string, string> queryParameters = GetQueryParameters(uri);
			// An existing file parameter is overwritten, and the other parameters are kept.
			if (queryParameters.ContainsKey("file"))
				queryParameters["file"] = file;
			else
				queryParameters.Add("file", file);

			// Parameters are joined back escaped, in dictionary enumeration order.
			UriBuilder result = new UriBuilder(uri)
			{
				Query = string.Join("&", queryParameters.Select(qp => string.Format("{0}={1}", Uri.EscapeDataString(qp.Key), Uri.EscapeDataString(qp.Value))).ToArray())
			};

			return result.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Actually, this method always returns a completed <seealso cref="IAsyncResult"/>.
		/// </summary>
		/// <returns>Completed <seealso cref="IAsyncResult"/>.</returns>
		protected override IAsyncResult BeginDownloadFile(IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile, AsyncCallback cb, object state)
		{
			FileAsyncResult result = new FileAsyncResult();
			result.Monitor = monitor;
			result.Address = connectionSettings.Address;
			result.AsyncState = state;
			result.Callback = cb;
			// Downloading the file without launching another thread, because the inherited members do that.
			// The reason is we can not guarantee the result tool is downloader (MD currently uses internal one) or inherited externally (it calls BeginDownloadFile only).
			result.FilePath = DownloadFile(monitor, uri, connectionSettings, cachedFilesDir, cachedFile);
			result.CompletedSynchronously = true;

			// SetDone comes only after the download has finished. FilePath is null if it failed.
			result.SetDone();

			return result;
		}

		protected override string DownloadFile(IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile)
		{
			string appName, appVersion, relativeFilePath;
			IUpdateDataService updateDataService = CreateUpdateService(uri, connectionSettings, out appName, out appVersion, out relativeFilePath);
			// A service that could not be built ends the download with null.
			if (updateDataService == null)
				return null;

			// Forward slashes become the platform separator before the path is compared with item
			// names and combined with the working directory.
			if (!string.IsNullOrEmpty(relativeFilePath))
				relativeFilePath = relativeFilePath.Replace("/", new string(Path.DirectorySeparatorChar, 1));

			// Get the requested version, or the latest one.
			var versions = updateDataService.GetAvailableUpdateVersions(appName);
			// The ver value is matched case-insensitively as text. The matching strings are then
			// parsed as Version and the highest wins, so "1.10" beats "1.2". An unparsable string
			// makes new Version throw, and with no match Max yields null.
			if (!string.IsNullOrEmpty(appVersion))
				versions = versions.Where(v => v.Equals(appVersion, StringComparison.CurrentCultureIgnoreCase)).ToList();
			Version version = versions.Select(v => new Version(v)).Max();
			// Get items.
			var items = updateDataService.GetUpdateItems(appName, version, true);
			if (items != null)
			{
				// The finally below pairs Begin with End, even on the early returns inside the
				// loop.
				updateDataService.UpdateDownloadingBegin(appName, version);
				try
				{
					foreach (var item in items)
					{
						// Only the first item with a matching relative name is fetched. A null
						// file parameter matches no item, so the result is null.
						if (item.RelativeName.Equals(relativeFilePath, StringComparison.CurrentCultureIgnoreCase))
						{
							// A valid cache directory receives the item directly. Otherwise a
							// fresh temporary directory holds it until it is copied to cachedFile.
							bool isValidDownloadDir = IsValidDownloadDir(cachedFilesDir);
							string workingDir = isValidDownloadDir ? cachedFilesDir : GetTempDirectory();
							// The relative path must resolve inside the working directory, so
							// "..\x" is rejected before anything is written. A temporary directory
							// is deleted before returning.
							if (!IsWithinDirectory(workingDir, relativeFilePath))
							{
								if (!isValidDownloadDir)
									Directory.Delete(workingDir, true);
								return null;
							}
							try
							{
								updateDataService.GetUpdateItem(appName, version, item, workingDir);
								if (!isValidDownloadDir)
									File.Copy(Path.Combine(workingDir, relativeFilePath), cachedFile, true);
							}
							finally
							{
								if (!isValidDownloadDir)
									Directory.Delete(workingDir, true);
							}
							return cachedFile;
						}
					}
				}
				finally
				{
					updateDataService.UpdateDownloadingEnd(appName, version);
				}
			}
			else
				return null;

			return null;
		}

		private static bool IsWithinDirectory(string baseDir, string relativePath)
		{
			// An empty base means the current directory. The trailing separator added below keeps
			// "C:\cache" from matching "C:\cache2\x", and the comparison ignores case.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private string GetTempDirectory()
		{
			string result;
			do
			{
				// Random names are drawn until one is unused, and that directory is then created.
				// DownloadFile deletes it afterwards.
				result = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			}
			while (Directory.Exists(result));
			Directory.CreateDirectory(result);

			return result;
		}

		/// <summary>
		/// A null return makes DownloadFile give up with null. The out values receive the app, ver
		/// and file values taken from the URL.
		/// </summary>
		protected abstract IUpdateDataService CreateUpdateService(Uri uri, ConnectionSettings connectionSettings, out string appName, out string appVersion, out string relativeFilePath);

		#endregion
	}
}
