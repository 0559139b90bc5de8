/*
 * Holds the proxy settings of a repository connection, filled through the nested Builder and
 * checked once in Build. Each Builder call sets one property and returns the builder, so calls
 * chain. Build returns the builder's own settings object, so later builder calls still change what
 * it returned.
 */
using System;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// The proxy used to reach a repository: an http address, or the system's proxy when
	/// UseDefaultProxy is set.
	/// </summary>
	public class ProxyConnectionSettings
	{
		public string Address { get; set; }
		
		public string UserName { get; set; }
		
		public string Password { get; set; }
		
		public bool? UseDefaultCredentials { get; set; }
		
		public string AuthenticationType { get; set; }
		
		public bool? UseDefaultProxy { get; set; }
		
		public bool? BypassOnLocal { get; set; }
		
		public class Builder
		{
			readonly ProxyConnectionSettings settings = new ProxyConnectionSettings ();
			
			public Builder Address (string value)
			{
				settings.Address = value;
				return this;
			}
			
			public Builder UserName (string value)
			{
				settings.UserName = value;
				return this;
			}
			
			public Builder Password (string value)
			{
				settings.Password = value;
				return this;
			}
			
			public Builder UseDefaultCredentials (bool? value)
			{
				settings.UseDefaultCredentials = value;
				return this;
			}
			
			public Builder AuthenticationType (string value)
			{
				settings.AuthenticationType = value;
				return this;
			}
			
			public Builder UseDefaultProxy (bool? value)
			{
				settings.UseDefaultProxy = value;
				return this;
			}
			
			public Builder BypassOnLocal (bool? value)
			{
				settings.BypassOnLocal = value;
				return this;
			}
			
			public ProxyConnectionSettings Build ()
			{
				Uri uri;
				if (!string.IsNullOrEmpty (settings.Address) && (!Uri.TryCreate (settings.Address, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp))
					throw new ArgumentException (Resources.ArgumentOnlyHttpProxySupported);
				// Proxy credentials go through the same check as the repository's own credentials.
				ConnectionSettings.CheckCredentials (settings.UserName, settings.Password, settings.UseDefaultCredentials, settings.AuthenticationType);
				return settings;
			}
		}
	}
}
