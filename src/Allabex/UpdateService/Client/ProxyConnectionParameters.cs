/*
 * Proxy settings that default to the system proxy and bypass it for local addresses.
 * UpdateServiceDownloader overrides these defaults when an explicit proxy address is configured.
 */
namespace Allabex.UpdateService.Client
{
	public class ProxyConnectionParameters : BaseConnectionParameters
	{
		public bool BypassProxyOnLocal { get; set; }

		public string Domain { get; set; }

		public string Login { get; set; }

		public string Password { get; set; }

		public bool UseDefaultWebProxy { get; set; }

		public ProxyConnectionParameters()
		{
			BypassProxyOnLocal = true;
			UseDefaultWebProxy = true;
		}
	}
}
