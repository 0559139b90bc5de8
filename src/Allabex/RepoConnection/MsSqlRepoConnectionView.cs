/*
 * Edits the connection to a repository kept in an MS SQL database and turns it into a "ks.mssql"
 * address with credentials, and back. BuildSettings parses the server field, checks the required
 * fields and writes the address; FillFields splits a stored address into the same fields. The two
 * must keep one layout: host and optional port in the authority, instance and database as path
 * segments, and app, ver and file in the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Allabex.RepoConnection.Properties;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup;

namespace Allabex.RepoConnection {
	/// <summary>
	/// A repository in an MS SQL database: the server ("host", "host\instance", either with
	/// ",port"), Windows authentication or a login, the database, and the application, version
	/// and index file in it.
	/// </summary>
	public class MsSqlRepoConnectionView : BaseRepoConnectionView {
		readonly ComboBox server, database;
		readonly CheckBox windowsAuthentication;
		readonly TextBox userName, password, application, version, path;

		public MsSqlRepoConnectionView() {
			server = Fields.AddCombo(GuiResources.Server, Servers);
			server.Name = "server";
			windowsAuthentication = Fields.AddCheck(GuiResources.UseWindowsAuthentication);
			userName = Fields.AddText(GuiResources.Login);
			userName.Name = "login";
			password = Fields.AddText(GuiResources.Password, true);
			password.Name = "password";
			database = Fields.AddCombo(GuiResources.Database, Databases);
			database.Name = "database";
			application = Fields.AddText(GuiResources.Application);
			application.Name = "application";
			version = Fields.AddText(GuiResources.Version);
			path = Fields.AddText(GuiResources.Path);
			path.Name = "path";
			path.Text = "main.mrep";
		}

		/// <summary>
		/// The servers that answer the network's broadcast; none where it cannot be sent.
		/// </summary>
		static string[] Servers() {
			// Only these three exception types mean an empty list; any other failure of the
			// enumeration is passed on.
			try {
				return SQLInfoEnumerator.EnumerateServers().ToArray();
			} catch (Exception ex) when (ex is NotImplementedException || ex is NotSupportedException || ex is InvalidOperationException) {
				return new string[0];
			}
		}

		string[] Databases() {
			// With Windows authentication the overload without a login is used; otherwise the
			// typed login and password are sent. A null answer becomes an empty array.
			IEnumerable<string> names = windowsAuthentication.Checked
				? SQLInfoEnumerator.EnumerateDatabases(server.Text)
				: SQLInfoEnumerator.EnumerateDatabases(server.Text, userName.Text, password.Text);
			return names == null ? new string[0] : names.ToArray();
		}

		protected override ConnectionSettings BuildSettings() {
			Match m = Regex.Match(server.Text.Trim(), @"^([^\\,]+)(?:\\([^,]+))?(?:,(\d+))?$");
			if (!m.Success || Value(database) == null || Value(application) == null || Value(path) == null)
				throw new ArgumentException(Mono.Addins.Setup.Properties.GuiResources.InvalidUrl);
			// The ver parameter is written only when a version is entered.
			string address = string.Format("ks.mssql://{0}{1}/{2}/{3}?app={4}{5}&file={6}",
				m.Groups[1].Value, m.Groups[3].Success ? ":" + m.Groups[3].Value : string.Empty, m.Groups[2].Value,
				Value(database), QueryValue(application), Value(version) == null ? string.Empty : "&ver=" + QueryValue(version), QueryValue(path));
			return new ConnectionSettings.Builder()
				.Address(new Uri(address).AbsoluteUri)
				.UseDefaultCredentials(windowsAuthentication.Checked ? true : (bool?)null)
				.UserName(Value(userName))
				.Password(Password(password))
				.Build();
		}

		protected override void FillFields(ConnectionSettings settings) {
			Uri uri = new Uri(settings.Address);
			string[] breadcrumbs = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped).Split('/');
			Dictionary<string, string> query = UriParser.GetQueryParameters(uri);
			string value;
			// A port is added back only when the address carried one that is not the default.
			server.Text = uri.Host + (breadcrumbs[0].Length > 0 ? @"\" + breadcrumbs[0] : string.Empty) + (uri.IsDefaultPort ? string.Empty : "," + uri.Port);
			database.Text = breadcrumbs.Length > 1 ? breadcrumbs[1] : string.Empty;
			windowsAuthentication.Checked = settings.UseDefaultCredentials ?? false;
			userName.Text = settings.UserName;
			password.Text = CryptoUtils.Decrypt(settings.Password);
			application.Text = query.TryGetValue("app", out value) ? value : string.Empty;
			version.Text = query.TryGetValue("ver", out value) ? value : string.Empty;
			path.Text = query.TryGetValue("file", out value) ? value : string.Empty;
		}
	}

	public class MsSqlRepoConnectionViewProvider : BaseMsSqlRepoConnectionViewProvider<MsSqlRepoConnectionView>, IWinFormsRepoConnectionViewProvider {
	}
}
