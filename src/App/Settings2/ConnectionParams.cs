/*
 * Extends the core connection parameters with a domain, a login and two proxy flags, keeping the
 * user name and password inside the base class's UriBuilder so they travel with the URI. It
 * serializes through ISerializable with named entries, copies and clones through CopyTo, and
 * compares the domain and flags on top of the base comparison. CreateFrom builds an instance from
 * ProxyConnectionSettings and falls back to the default scheme and host with port 8080 when no
 * address is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace App.Settings2
{
	[Serializable]
	internal class ConnectionParams : App.Core.ConnectionParams, ISerializable
	{
		/// <summary>
		/// Используемый по умолчанию порт для НТТР.
		/// </summary>
		public const int DefaultProxyPort = 8080;

		/// <summary>
		/// Пользовательский домен.
		/// </summary>
		private string domain = null;

		private string login = null;

		private bool useDefaultWebProxy;

		private bool bypassProxyOnLocal;

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public ConnectionParams()
		{
		}

		public ConnectionParams(string uri) : base(uri) 
		{
		}

		public ConnectionParams(System.Uri uri) : base(uri) 
		{
		}

		public ConnectionParams(string scheme, string host) : base(scheme, host) 
		{
		}

		public ConnectionParams(string scheme, string host, int port) : base(scheme, host, port) 
		{
		}

		public ConnectionParams(string scheme, string host, int port, string path) : base(scheme, host, port, path) 
		{
		}

		public ConnectionParams(string scheme, string host, int port, string path, string extraValue) : base(scheme, host, port, path, extraValue) 
		{
		}

		/// <summary>
		/// Конструктор сериализации.
		/// </summary>
		/// <param name="info">Описание сериализируемого объекта.</param>
		/// <param name="context">Контекст сериализации.</param>
		protected ConnectionParams(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
			// Each entry is read in its own try block, so a stream that lacks any of them still
			// deserializes and leaves that value unset.
			try 
			{
				Domain = info.GetString("Domain");
			}
			catch 
			{
			}

			try 
			{
				Login = info.GetString("Login");
			}
			catch 
			{
			}

			try 
			{
				UseDefaultWebProxy = info.GetBoolean("UseDefaultWebProxy");
			}
			catch 
			{
			}

			try 
			{
				BypassProxyOnLocal = info.GetBoolean("BypassProxyOnLocal");
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Both proxy flags default to true, applied after the base defaults.
		/// </summary>
		protected override void InitializeDefaults()
		{
			base.InitializeDefaults();
			UseDefaultWebProxy = true;
			BypassProxyOnLocal = true;
		}

		[XmlElement("login")]
		public string Login
		{
			get
			{
				return login ?? string.Empty;
			}
			set
			{
				string name = value ?? string.Empty;
				string[] parts = name.Split('\\', '/');

				if (parts.Length == 1)
				{
					name = parts[0];
				}
				else if (parts.Length == 2)
				{
					Domain = parts[0];
					name = parts[1];
				}
				else
				{
					if (parts.Length > 2)
						throw new Exception(string.Format("Некорректное имя пользователя '{0}'.", name));
				}

				login = name;
				// The name is also written to the builder, so it appears in the URI.
				base.Builder.UserName = name;
			}
		}

		[XmlElement("uri")]
		public override string Uri
		{
			get 
			{
				return base.Builder.Uri.AbsoluteUri;
			}
			set 
			{
				// Replaces the whole builder and reapplies the stored login, so a password set
				// earlier is lost unless the new URI carries one; set Uri before Password.
				this.Builder = new UriBuilder(value) 
				{ 
					UserName = this.login 
				};
			}
		}

		[XmlElement("domain")]
		public string Domain
		{
			get
			{
				return domain ?? string.Empty;
			}
			set
			{
				domain = value ?? string.Empty;
			}
		}

		[XmlElement("password")]
		public string Password
		{
			get 
			{
				return base.Builder.Password;
			}
			set 
			{
				base.Builder.Password = value; 
			}
		}

		[XmlElement("defaultProxy")]
		public bool UseDefaultWebProxy
		{
			get
			{
				return useDefaultWebProxy;
			}
			set
			{
				useDefaultWebProxy = value;
			}
		}

		[XmlElement("bypassLocals")]
		public bool BypassProxyOnLocal
		{
			get
			{
				return bypassProxyOnLocal;
			}
			set
			{
				bypassProxyOnLocal = value;
			}
		}

		/// <summary>
		/// ISerializable - методы
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base entries are written first; the serialization constructor reads them through the
			// base constructor before reading these four names.
			base.GetObjectData(info, context);

			info.AddValue("Domain", Domain);
			info.AddValue("Login", Login);
			info.AddValue("UseDefaultWebProxy", UseDefaultWebProxy);
			info.AddValue("BypassProxyOnLocal", BypassProxyOnLocal);
		}

		/// <summary>
		///   Методы IClonable.
		/// </summary>
		public virtual void CopyTo(ConnectionParams connParams)
		{
			if (connParams == null)
			{
				throw new ArgumentNullException("connParams");
			}

			// A failure while assigning the four extra properties is wrapped in a general
			// Exception, with the original as the inner exception.
			base.CopyTo(connParams);
			try
			{
				connParams.Login = this.Login;
				connParams.Domain = this.Domain;
				connParams.UseDefaultWebProxy = this.UseDefaultWebProxy;
				connParams.BypassProxyOnLocal = this.BypassProxyOnLocal;
			}
			catch (Exception ex)
			{
				throw new Exception("Ошибка при копировании значений свойств объекта.", ex);
			}
		}

		/// <summary>
		/// Методы IClonable.
		/// </summary>
		public override object Clone()
		{
			// The copy starts from the parameterless constructor and takes every value through
			// CopyTo.
			ConnectionParams copy = new ConnectionParams();
			this.CopyTo(copy);
			return copy;
		}

		public override bool Equals(object obj)
		{
			ConnectionParams other = obj as ConnectionParams;

			bool result;

			if (other == null)
			{
				result = false;
			}
			else
			{
				// Login and password are not compared here directly; only the base comparison, the
				// domain ignoring case and the two flags decide.
				result = base.Equals(other) &&
					other.Domain.Equals(this.Domain, StringComparison.InvariantCultureIgnoreCase) &&
					other.BypassProxyOnLocal == this.BypassProxyOnLocal &&
					other.UseDefaultWebProxy == this.UseDefaultWebProxy;
			}
			return result;
		}

		public static ConnectionParams CreateFrom(ProxyConnectionSettings settings)
		{
			ConnectionParams connParams, defaults, created;

			try
			{
				// A null or empty address yields the default scheme and host with port 8080
				// instead of parsing an address.
				bool noAddress = string.IsNullOrEmpty(settings.Address);

				if (!noAddress)
				{
					connParams = new ConnectionParams(settings.Address);
				}
				else
				{
					defaults = new ConnectionParams();
					defaults.Builder.Scheme = App.Core.ConnectionParams.DefaultScheme;
					defaults.Builder.Host = App.Core.ConnectionParams.DefaultHost;
					defaults.Builder.Port = DefaultProxyPort;
					connParams = defaults;
				}

				// Login is set after the builder exists so the user name lands in it, and a
				// domain-qualified login also sets Domain. Any failure, including a null settings
				// object, is rethrown wrapped.
				connParams.Login = settings.Login;

				connParams.Password = settings.Password;
				connParams.UseDefaultWebProxy = settings.UseDefaultWebProxy;
				connParams.BypassProxyOnLocal = settings.BypassProxyOnLocal;

				created = connParams;
			}
			catch (Exception ex)
			{
				throw new Exception("Ошибка при создании параметров подключения.", ex);
			}
			return created;
		}
	}
}
