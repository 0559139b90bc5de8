/*
 * Turns a "ks.http" or "ks.https" URL into an UpdateService client. The prefix is stripped from
 * the scheme, the app, ver and file query parameters become out values, and the query is dropped
 * from the address. Credentials, timeout, client certificates and proxy settings come from
 * ConnectionSettings. A UriFormatException or ConnectionException during construction yields null,
 * which DownloadFile treats as failure.
 */
using System;
using System.Collections.Generic;
using Allabex.UpdateService.Client;
using Mono.Addins.Setup;

namespace Allabex.Downloader
{
	public class UpdateServiceDownloader: UpdateSourceDownloader
	{
		protected override bool IsSupportedUrl(string url, out Uri uri)
		{
			return base.IsSupportedUrl(url, out uri)
				&& (uri.Scheme == string.Format("ks.{0}", Uri.UriSchemeHttp) || uri.Scheme == string.Format("ks.{0}", Uri.UriSchemeHttps));
		}

		protected override IUpdateDataService CreateUpdateService(Uri uri, ConnectionSettings connectionSettings, out string appName, out string appVersion, out string relativeFilePath)
		{
			UriBuilder address = new UriBuilder(uri);
			address.Scheme = address.Scheme.Replace("ks.", string.Empty);
			Dictionary<string, string> queryParameters = GetQueryParameters(uri);
			if (!queryParameters.TryGetValue("app", out appName))
				appName = null;
			if (!queryParameters.TryGetValue("ver", out appVersion))
				appVersion = null;
			if (!queryParameters.TryGetValue("file", out relativeFilePath))
				relativeFilePath = null;
			address.Query = null;

			ConnectionParameters parameters = new ConnectionParameters
			{
				Address = address
			};
			// Address is the same UriBuilder assigned just above, so the user name and decrypted
			// password end up on the service address.
			parameters.Address.UserName = connectionSettings.UserName;
			parameters.Address.Password = CryptoUtils.Decrypt(connectionSettings.Password);
			// Rounded up from milliseconds to seconds. Without a Timeout, the ConnectionParameters
			// default stays.
			if (connectionSettings.Timeout != null)
				parameters.Timeout = (int)Math.Ceiling(connectionSettings.Timeout.Value / 1000.0);
			parameters.ClientCertificates.AddRange(connectionSettings.ClientCertificates);
			if (connectionSettings.Proxy != null)
			{
				// The default system proxy takes precedence, and an explicit address is used only
				// otherwise. With neither, UseProxy keeps its false default.
				if (connectionSettings.Proxy.UseDefaultProxy ?? false)
				{
					parameters.UseProxy = true;
					parameters.Proxy.UseDefaultWebProxy = true;
				}
				else if (!string.IsNullOrEmpty(connectionSettings.Proxy.Address))
				{
					parameters.UseProxy = true;
					parameters.Proxy.UseDefaultWebProxy = false;
					parameters.Proxy.Address = new UriBuilder(connectionSettings.Proxy.Address);
					parameters.Proxy.Login = connectionSettings.Proxy.UserName;
					parameters.Proxy.Password = connectionSettings.Proxy.Password;
					parameters.Proxy.BypassProxyOnLocal = connectionSettings.Proxy.BypassOnLocal ?? false;
				}
			}

			Allabex.UpdateService.Client.UpdateService service;
			// Either caught exception becomes a null result instead of propagating to the caller.
			try
			{
				service = new Allabex.UpdateService.Client.UpdateService(parameters);
			}
			catch (UriFormatException)
			{
				service = null;
			}
			catch (ConnectionException)
			{
				service = null;
			}
			return service;
		}
	}
}
