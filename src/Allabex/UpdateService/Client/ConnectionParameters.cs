/*
 * Settings for an update service connection: address, certificates, timeout in seconds, and
 * whether and how to use a proxy. ToNativeParameters maps them onto ProxyConnectionParams.
 */
using App.Settings2;

namespace Allabex.UpdateService.Client
{
	public class ConnectionParameters : BaseConnectionParameters
	{
		public bool Expect100Continue { get; set; }

		public ProxyConnectionParameters Proxy { get; set; }

		public int Timeout { get; set; }

		public bool UseProxy { get; set; }

		public ConnectionParameters()
		{
			Proxy = new ProxyConnectionParameters();
			// In seconds, as the clients take it; the HTTP downloader converts its milliseconds.
			Timeout = ProxyConnectionParams.DefaultTimeout;
		}

		/// <summary>
		/// Address becomes Builder and ClientCertificates becomes Certificates. The proxy address,
		/// login, password, bypass flag and default-proxy flag go onto result.Proxy.
		/// </summary>
		internal ProxyConnectionParams ToNativeParameters()
		{
			ProxyConnectionParams result = new ProxyConnectionParams
			{
				Builder = Address,
				Timeout = Timeout,
				Certificates = ClientCertificates,
				UseProxy = UseProxy
			};
			result.Proxy.UseDefaultWebProxy = Proxy.UseDefaultWebProxy;
			result.Proxy.Builder = Proxy.Address;
			result.Proxy.Login = Proxy.Login;
			result.Proxy.Password = Proxy.Password;
			result.Proxy.BypassProxyOnLocal = Proxy.BypassProxyOnLocal;
			return result;
		}
	}
}
