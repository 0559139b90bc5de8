using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Address of a repository and what is needed to connect to it. The password is kept
	/// encrypted (CryptoUtils), and the timeout is in milliseconds.
	/// </summary>
	public class ConnectionSettings
	{
		X509CertificateCollection clientCertificates = new X509CertificateCollection ();
		
		public string Address { get; set; }
		
		public string UserName { get; set; }
		
		public string Password { get; set; }
		
		public bool? UseDefaultCredentials { get; set; }
		
		public string AuthenticationType { get; set; }
		
		public int? Timeout { get; set; }
		
		public ProxyConnectionSettings Proxy { get; set; }
		
		[XmlIgnore]
		public X509CertificateCollection ClientCertificates {
			get { return clientCertificates; }
		}
		
		/// <summary>
		/// The checks shared with the proxy settings: a password needs a user, default credentials
		/// exclude a user, and the authentication type must agree with a "DOMAIN\user" name.
		/// </summary>
		internal static void CheckCredentials (string userName, string password, bool? useDefaultCredentials, string authenticationType)
		{
			if (!string.IsNullOrEmpty (password) && string.IsNullOrEmpty (userName))
				throw new ArgumentException (Resources.ArgumentPasswordWithoutTheUserDoesNotMakeSense);
			if ((useDefaultCredentials ?? false) && !string.IsNullOrEmpty (userName))
				throw new ArgumentException (Resources.Argument_DefaultCredentialsCannotBeUsedSimultaneouslyWithTheUsernameAndPassword);
			if (string.IsNullOrEmpty (authenticationType) || string.IsNullOrEmpty (userName))
				return;
			bool hasDomain = userName.Contains ('\\');
			bool domainType = new [] { "ntlm", "negotiate", "kerberos" }.Contains (authenticationType.ToLowerInvariant ());
			if (hasDomain && !domainType)
				throw new ArgumentException (string.Format (Resources.ArgumentAuthenticationTypeDoesNotSupportDomain, authenticationType));
			if (!hasDomain && domainType)
				throw new ArgumentException (string.Format (Resources.ArgumentAuthenticationTypeHaveToSupportDomain, authenticationType));
		}
		
		public class Builder
		{
			string address;
			string userName;
			string password;
			bool? useDefaultCredentials;
			string authenticationType;
			int? timeout;
			ProxyConnectionSettings proxy;
			
			public Builder Address (string value)
			{
				address = value;
				return this;
			}
			
			public Builder UserName (string value)
			{
				userName = value;
				return this;
			}
			
			/// <summary>
			/// The password as CryptoUtils.Encrypt gives it.
			/// </summary>
			public Builder Password (string value)
			{
				password = value;
				return this;
			}
			
			public Builder UseDefaultCredentials (bool? value)
			{
				useDefaultCredentials = value;
				return this;
			}
			
			public Builder AuthenticationType (string value)
			{
				authenticationType = value;
				return this;
			}
			
			public Builder Timeout (int? value)
			{
				timeout = value;
				return this;
			}
			
			public Builder Proxy (ProxyConnectionSettings value)
			{
				proxy = value;
				return this;
			}
			
			/// <summary>
			/// Checks the values and returns new settings, so one builder can build several.
			/// Default credentials are taken only by web, update-service and MS SQL addresses.
			/// </summary>
			public ConnectionSettings Build ()
			{
				if (string.IsNullOrEmpty (address))
					throw new ArgumentException (Resources.ArgumentEmptyUrl);
				CheckCredentials (userName, password, useDefaultCredentials, authenticationType);
				if (useDefaultCredentials ?? false) {
					Uri uri;
					if (!Uri.TryCreate (address, UriKind.Absolute, out uri) || !new [] { "http", "https", "ks.http", "ks.https", "ks.mssql" }.Contains (uri.Scheme))
						throw new ArgumentException (Resources.ArgumentDefaultCredentialsSupportOnlyForHttpOrMssql);
				}
				return new ConnectionSettings {
					Address = address,
					UserName = userName,
					Password = password,
					UseDefaultCredentials = useDefaultCredentials,
					AuthenticationType = authenticationType,
					Timeout = timeout,
					Proxy = proxy
				};
			}
		}
	}
}
