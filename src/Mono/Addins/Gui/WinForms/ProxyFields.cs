/*
 * Adds the proxy rows to a shared field table and converts between those rows and proxy settings.
 * Because the rows belong to that table, any edit to them reaches the owning view's check.
 */
using System.Windows.Forms;
using Mono.Addins.Setup;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// The rows of the proxy settings in a FieldTable.
	/// </summary>
	internal class ProxyFields
	{
		readonly TextBox address, userName, password;
		readonly CheckBox useDefaultProxy, bypassOnLocal;
		
		public ProxyFields (FieldTable fields, string addressLabel, string userLabel, string passwordLabel, string useDefaultLabel, string bypassLabel)
		{
			useDefaultProxy = fields.AddCheck (useDefaultLabel);
			address = fields.AddText (addressLabel);
			userName = fields.AddText (userLabel);
			password = fields.AddText (passwordLabel, true);
			bypassOnLocal = fields.AddCheck (bypassLabel);
		}
		
		public ProxyConnectionSettings Settings {
			get {
				return new ProxyConnectionSettings.Builder ()
					.UseDefaultProxy (useDefaultProxy.Checked ? true : (bool?) null)
					.Address (BaseRepoConnectionView.Value (address))
					.UserName (BaseRepoConnectionView.Value (userName))
					.Password (BaseRepoConnectionView.Value (password))
					.BypassOnLocal (bypassOnLocal.Checked ? true : (bool?) null)
					.Build ();
			}
			set {
				// Null settings clear every row. Each assignment raises the table's change
				// handler, so the view checks its settings again.
				useDefaultProxy.Checked = value != null && (value.UseDefaultProxy ?? false);
				address.Text = value == null ? null : value.Address;
				userName.Text = value == null ? null : value.UserName;
				password.Text = value == null ? null : value.Password;
				bypassOnLocal.Checked = value != null && (value.BypassOnLocal ?? false);
			}
		}
	}
}
