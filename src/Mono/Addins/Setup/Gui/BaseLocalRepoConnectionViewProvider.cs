/*
 * Reports the local repository type and accepts only absolute URIs with the file scheme; the base
 * class creates the views as T.
 */
using System;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// Repositories in folders (file URLs).
	/// </summary>
	public class BaseLocalRepoConnectionViewProvider<T> : BaseRepoConnectionViewProvider<T> where T : class, IRepoConnectionView, new ()
	{
		public override string RepoType {
			get { return Resources.RepoTypeLocalRepository; }
		}
		
		public override bool IsSupportedUrl (string url)
		{
			Uri uri;
			// An absolute path such as C:\repo also parses as a file URI, while a relative path
			// fails TryCreate.
			return Uri.TryCreate (url, UriKind.Absolute, out uri) && uri.IsFile;
		}
	}
}
