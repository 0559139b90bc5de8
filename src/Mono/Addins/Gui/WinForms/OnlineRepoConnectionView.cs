/*
 * Checks and builds the settings of an http(s) repository from labelled rows added to the
 * inherited field table, and refills those rows from saved settings. The rows appear in the order
 * they are added, with the proxy rows last. Any bad value makes BuildSettings throw
 * ArgumentException, which the base view shows as the reason it refuses the settings.
 */
using System;
using System.Windows.Forms;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// A repository on a web server: its http(s) address, credentials, timeout and proxy.
	/// </summary>
	public class OnlineRepoConnectionView : BaseRepoConnectionView
	{
		readonly TextBox url, userName, password, timeout;
		readonly CheckBox useDefaultCredentials;
		readonly ComboBox authType;
		readonly ProxyFields proxy;
		
		public OnlineRepoConnectionView ()
		{
			url = Fields.AddText (GuiResources.Url);
			url.Name = "url";
			useDefaultCredentials = Fields.AddCheck (GuiResources.UseDefaultCredentials);
			userName = Fields.AddText (GuiResources.Login);
			password = Fields.AddText (GuiResources.Password, true);
			authType = Fields.AddCombo (GuiResources.AuthType, () => new [] { "Basic", "Digest", "NTLM", "Negotiate" });
			timeout = Fields.AddText (GuiResources.Timeout);
			proxy = new ProxyFields (Fields, GuiResources.Proxy, GuiResources.ProxyLogin, GuiResources.ProxyPassword, GuiResources.UseDefaultProxy, GuiResources.BypassOnLocal);
		}
		
		protected override ConnectionSettings BuildSettings ()
		{
			Uri uri;
			if (!Uri.TryCreate (url.Text.Trim (), UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
				throw new ArgumentException (GuiResources.InvalidUrl);
			return new ConnectionSettings.Builder ()
				.Address (uri.AbsoluteUri)
				.UseDefaultCredentials (useDefaultCredentials.Checked ? true : (bool?) null)
				.UserName (Value (userName))
				.Password (Password (password))
				.AuthenticationType (Value (authType))
				.Timeout (Number (timeout))
				.Proxy (proxy.Settings)
				.Build ();
		}
		
		protected override void FillFields (ConnectionSettings settings)
		{
			url.Text = settings.Address;
			useDefaultCredentials.Checked = settings.UseDefaultCredentials ?? false;
			userName.Text = settings.UserName;
			password.Text = CryptoUtils.Decrypt (settings.Password);
			authType.Text = settings.AuthenticationType;
			// A null timeout gives an empty field.
			timeout.Text = settings.Timeout.ToString ();
			proxy.Settings = settings.Proxy;
		}
	}
	
	public class OnlineRepoConnectionViewProvider : BaseOnlineRepoConnectionViewProvider<OnlineRepoConnectionView>, IWinFormsRepoConnectionViewProvider
	{
	}
}
