using System;
using System.IO;
using System.Net;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup.Downloader
{
	/// <summary>
	/// Repositories on web servers (http and https), with the credentials, timeout, client
	/// certificates and proxy of their connection settings.
	/// </summary>
	public class WebDownloader: BaseDownloader
	{
		protected override bool IsSupportedUrl (string url, out Uri uri)
		{
			return base.IsSupportedUrl (url, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}
		
		protected override string DownloadFile (IProgressMonitor monitor, Uri uri, ConnectionSettings connectionSettings, string cachedFilesDir, string cachedFile)
		{
			if (monitor != null)
				monitor.Log (string.Format (Resources.InfoRequestingUri, uri));
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create (uri);
			if (connectionSettings.Timeout != null)
				request.Timeout = connectionSettings.Timeout.Value;
			request.ClientCertificates.AddRange (connectionSettings.ClientCertificates);
			request.Credentials = GetCredentials (uri, connectionSettings.UserName, CryptoUtils.Decrypt (connectionSettings.Password), connectionSettings.UseDefaultCredentials, connectionSettings.AuthenticationType);
			ProxyConnectionSettings proxy = connectionSettings.Proxy;
			// Without an address, or with UseDefaultProxy, the system's proxy is kept.
			if (proxy != null && !(proxy.UseDefaultProxy ?? false) && !string.IsNullOrEmpty (proxy.Address)) {
				WebProxy webProxy = new WebProxy (proxy.Address, proxy.BypassOnLocal ?? false);
				webProxy.Credentials = GetCredentials (webProxy.Address, proxy.UserName, proxy.Password, proxy.UseDefaultCredentials, proxy.AuthenticationType);
				request.Proxy = webProxy;
			}
			using (WebResponse response = request.GetResponse ())
			using (Stream stream = response.GetResponseStream ())
			using (FileStream file = File.Create (cachedFile))
				stream.CopyTo (file);
			return cachedFile;
		}
		
		/// <summary>
		/// A user name may be "DOMAIN\user". With an authentication type the credentials are
		/// offered for that scheme only.
		/// </summary>
		static ICredentials GetCredentials (Uri uri, string userName, string password, bool? useDefaultCredentials, string authenticationType)
		{
			if (useDefaultCredentials ?? false)
				return CredentialCache.DefaultCredentials;
			if (string.IsNullOrEmpty (userName))
				return null;
			string[] parts = userName.Split (new [] { '\\' }, 2);
			NetworkCredential credential = parts.Length == 2 ? new NetworkCredential (parts [1], password, parts [0]) : new NetworkCredential (userName, password);
			if (string.IsNullOrEmpty (authenticationType))
				return credential;
			CredentialCache cache = new CredentialCache ();
			cache.Add (uri, authenticationType, credential);
			return cache;
		}
	}
}
