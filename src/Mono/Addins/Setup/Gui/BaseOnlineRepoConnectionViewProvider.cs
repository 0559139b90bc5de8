/*
 * Reports the online repository type and accepts only absolute http or https URIs; the base class
 * creates the views as T.
 */
using System;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// Repositories on web servers (http and https URLs).
	/// </summary>
	public class BaseOnlineRepoConnectionViewProvider<T> : BaseRepoConnectionViewProvider<T> where T : class, IRepoConnectionView, new ()
	{
		public override string RepoType {
			get { return Resources.RepoTypeOnlineRepository; }
		}
		
		public override bool IsSupportedUrl (string url)
		{
			Uri uri;
			return Uri.TryCreate (url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}
	}
}
