/*
 * Edits the connection to a repository behind the update web service and stores it as the
 * service's http or https address prefixed with "ks.". The app, ver and file values go in the
 * query, and the login, timeout and proxy go beside the address. FillFields reverses
 * BuildSettings, so the prefix and the query names must match in both methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Allabex.RepoConnection.Properties;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup;

namespace Allabex.RepoConnection {
	/// <summary>
	/// A repository behind the update web service: the service's address, the application,
	/// version and index file, a login, the timeout and the proxy.
	/// </summary>
	public class UpdateServiceRepoConnectionView : BaseRepoConnectionView {
		readonly TextBox address, application, version, path, userName, password, timeout;
		readonly ProxyFields proxy;

		public UpdateServiceRepoConnectionView() {
			address = Fields.AddText(Mono.Addins.Setup.Properties.GuiResources.Url);
			address.Name = "address";
			application = Fields.AddText(GuiResources.Application);
			application.Name = "application";
			version = Fields.AddText(GuiResources.Version);
			path = Fields.AddText(GuiResources.Path);
			// main.mrep is only the default; FillFields overwrites it, with an empty string when
			// the stored address has no file.
			path.Text = "main.mrep";
			path.Name = "path";
			userName = Fields.AddText(GuiResources.Login);
			userName.Name = "login";
			password = Fields.AddText(GuiResources.Password, true);
			password.Name = "password";
			timeout = Fields.AddText(GuiResources.Timeout);
			proxy = new ProxyFields(Fields, GuiResources.Proxy, GuiResources.ProxyLogin, GuiResources.ProxyPassword, GuiResources.UseDefaultProxy, GuiResources.BypassOnLocal);
		}

		protected override ConnectionSettings BuildSettings() {
			Uri uri;
			// Only an absolute http or https address is accepted, and application and path are
			// required; anything else raises the same invalid-address error.
			if (!Uri.TryCreate(address.Text.Trim(), UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || Value(application) == null || Value(path) == null)
				throw new ArgumentException(Mono.Addins.Setup.Properties.GuiResources.InvalidUrl);
			string url = string.Format("ks.{0}?app={1}{2}&file={3}", uri.GetLeftPart(UriPartial.Path), QueryValue(application),
				Value(version) == null ? string.Empty : "&ver=" + QueryValue(version), QueryValue(path));
			return new ConnectionSettings.Builder()
				.Address(url)
				.UserName(Value(userName))
				.Password(Password(password))
				.Timeout(Number(timeout))
				.Proxy(proxy.Settings)
				.Build();
		}

		protected override void FillFields(ConnectionSettings settings) {
			Uri uri = new Uri(settings.Address);
			Dictionary<string, string> query = UriParser.GetQueryParameters(uri);
			string value;
			// Removing "ks." from the scheme and clearing the query gives back the service address
			// without its parameters.
			address.Text = new UriBuilder(uri) { Scheme = uri.Scheme.Replace("ks.", string.Empty), Query = null }.Uri.AbsoluteUri;
			application.Text = query.TryGetValue("app", out value) ? value : string.Empty;
			version.Text = query.TryGetValue("ver", out value) ? value : string.Empty;
			path.Text = query.TryGetValue("file", out value) ? value : string.Empty;
			userName.Text = settings.UserName;
			password.Text = CryptoUtils.Decrypt(settings.Password);
			timeout.Text = settings.Timeout.ToString();
			proxy.Settings = settings.Proxy;
		}
	}

	public class UpdateServiceRepoConnectionViewProvider : BaseUpdateServiceRepoConnectionViewProvider<UpdateServiceRepoConnectionView>, IWinFormsRepoConnectionViewProvider {
	}
}
