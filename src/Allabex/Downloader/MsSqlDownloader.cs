/*
 * Turns a "ks.mssql" update URL into a SQL Server connection for UpdateDbService. The host and the
 * first path segment give the data source, and the second segment gives the catalog. The app, ver
 * and file query parameters fill the out values, which are null where a parameter is absent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Allabex.UpdateService.Client;
using Mono.Addins.Setup;

namespace Allabex.Downloader
{
	public class MsSqlDownloader: UpdateSourceDownloader
	{
		protected override bool IsSupportedUrl(string url, out Uri uri)
		{
			return base.IsSupportedUrl(url, out uri) && uri.Scheme == "ks.mssql";
		}

		protected override IUpdateDataService CreateUpdateService(Uri uri, ConnectionSettings connectionSettings, out string appName, out string appVersion, out string relativeFilePath)
		{
			string server = uri.Host;
			string path = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
			string[] breadcrumbs = path.Split('/');
			string instance = breadcrumbs[0];
			string dataSource = !string.IsNullOrEmpty(instance) ? string.Format(@"{0}\{1}", server, instance) : server;
			// SqlClient takes the port after a comma: "host\instance,port".
			if (!uri.IsDefaultPort)
				dataSource = string.Format("{0},{1}", dataSource, uri.Port);
			string catalog = breadcrumbs[1];
			Dictionary<string, string> queryParameters = GetQueryParameters(uri);
			if (!queryParameters.TryGetValue("app", out appName))
				appName = null;
			if (!queryParameters.TryGetValue("ver", out appVersion))
				appVersion = null;
			if (!queryParameters.TryGetValue("file", out relativeFilePath))
				relativeFilePath = null;
			SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder
			{
				DataSource = dataSource,
				InitialCatalog = catalog
			};
			// A null UseDefaultCredentials counts as false, so the stored user name and the
			// decrypted password are used.
			if (connectionSettings.UseDefaultCredentials ?? false)
			{
				sqlBuilder.IntegratedSecurity = true;
			}
			else
			{
				sqlBuilder.UserID = connectionSettings.UserName;
				sqlBuilder.Password = CryptoUtils.Decrypt(connectionSettings.Password);
			}
			// Milliseconds are rounded up to whole seconds, so 2500 becomes 3.
			if (connectionSettings.Timeout != null)
				sqlBuilder.ConnectTimeout = (int)Math.Ceiling(connectionSettings.Timeout.Value / 1000.0);

			return new UpdateDbService(sqlBuilder);
		}
	}
}
