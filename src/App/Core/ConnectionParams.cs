using System;

using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using System.Runtime.Serialization;


namespace App.Core
{
	/// <summary>
	/// Описывает параметры соединения с ресурсом, локализованным по адресу URI.
	/// </summary>
	[Serializable]
	internal class ConnectionParams : ICloneable, ISerializable
	{
		#region Константы
		/// <summary>
		/// Протокол "Hyper Text Transfer Protocol".
		/// </summary>
		public const string DefaultScheme = "http";

		/// <summary>
		/// Сервер по умолчанию.
		/// </summary>
		public const string DefaultHost = "localhost";

		/// <summary>
		/// Порт по умолчанию.
		/// </summary>
		public const int DefaultPort = 80;
		#endregion

		#region Конструкторы и деструкторы
		/// <summary>
		/// Конструктор по умолчанию.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder..</para>
		/// </summary>
		public ConnectionParams()
		{
			// The builder is created before InitializeDefaults. Defaults here only reset
			// Certificates, and overrides may rely on Builder being set.
			this.Builder = new UriBuilder();

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="uri">
		/// <para>
		/// Строка, содержащая сведения о схеме, узле, порте, пути и запросах, 
		/// необходимых для создания экземпляра класса System.Uri.
		/// </para>
		/// </param>
		public ConnectionParams(string uri)
		{
			// UriBuilder throws UriFormatException for a malformed string. A string without a
			// scheme is treated as http.
			this.Builder = new UriBuilder(uri);

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="uri">
		/// <para>Объект System.Uri, содержащий сведения о схеме, узле, порте,пути и запросах.</para>
		/// </param>
		public ConnectionParams(System.Uri uri)
		{
			this.Builder = new UriBuilder(uri);

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="schemeName">
		/// <para>Строка, содержащая имя схемы для адреса.</para>
		/// </param>
		/// <param name="hostName">
		/// <para>Строка, содержащая имя DNS сервера или IP-адрес с системой точечной записи (IPv4). 
		/// Дополнительные сведения о допустимых значениях см. в разделе примечаний.</para>
		/// </param>
		public ConnectionParams(string schemeName, string hostName)
		{
			this.Builder = new UriBuilder(schemeName, hostName);

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="scheme">
		/// <para>Строка, содержащая имя схемы для адреса.</para>
		/// </param>
		/// <param name="host">
		/// <para>Строка, содержащая имя DNS сервера или IP-адрес с системой точечной записи (IPv4). 
		/// Дополнительные сведения о допустимых значениях см. в разделе примечаний.</para>
		/// </param>
		/// <param name="portNumber">
		/// <para>Номер порта ресурса.</para>
		/// </param>
		public ConnectionParams(string scheme, string host, int portNumber)
		{
			this.Builder = new UriBuilder(scheme, host, portNumber);

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="scheme">
		/// <para>Строка, содержащая имя схемы для адреса.</para>
		/// </param>
		/// <param name="host">
		/// <para>Строка, содержащая имя DNS сервера или IP-адрес с системой точечной записи (IPv4). 
		/// Дополнительные сведения о допустимых значениях см. в разделе примечаний.</para>
		/// </param>
		/// <param name="port">
		/// <para>Номер порта ресурса.</para>
		/// </param>
		/// <param name="path">
		/// <para>Строка, содержащая путь к ресурсу.</para>
		/// </param>
		public ConnectionParams(string scheme, string host, int port, string path)
		{
			this.Builder = new UriBuilder(scheme, host, port, path);

			this.InitializeDefaults();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// <para>Инициализирует новый экземпляр класса System.UriBuilder из указанных строк.</para>
		/// </summary>
		/// <param name="scheme">
		/// <para>Строка, содержащая имя схемы для адреса.</para>
		/// </param>
		/// <param name="host">
		/// <para>Строка, содержащая имя DNS сервера или IP-адрес с системой точечной записи (IPv4). 
		/// Дополнительные сведения о допустимых значениях см. в разделе примечаний.</para>
		/// </param>
		/// <param name="port">
		/// <para>Номер порта ресурса.</para>
		/// </param>
		/// <param name="path">
		/// <para>Строка, содержащая путь к ресурсу.</para>
		/// </param>
		/// <param name="extraValue">
		/// <para>Строка, содержащая параметры запроса или сведения о фрагменте URI</para>
		/// </param>
		public ConnectionParams(string scheme, string host, int port, string path, string extraValue)
		{
			this.Builder = new UriBuilder(scheme, host, port, path, extraValue);

			this.InitializeDefaults();
		}

		/// <summary>
		/// Конструктор в контексте сериализации
		/// </summary>
		/// <param name="info">Хранит все данные, необходимые для сериализации или десериализации объекта.</param>
		/// <param name="context">Описывает источник и назначение сериализованного потока.</param>
		protected ConnectionParams(SerializationInfo info, StreamingContext context)
		{
			// Defaults run first, so Certificates is never null even when the stream has no
			// certificate entry.
			this.InitializeDefaults();

			#region Свойства объекта
			// UriBuilder.
			try { this.Builder = new UriBuilder(); }
			catch { }
			// Инициализация настроек.
			try { this.Builder.Scheme = info.GetString("Scheme"); }
			catch { }
			// Each field is read on its own. A missing or invalid entry leaves that part of
			// UriBuilder at its default.
			try { this.Builder.Host = info.GetString("Host"); }
			catch { }
			try { this.Builder.Port = info.GetInt32("Port"); }
			catch { }
			try { this.Builder.Path = info.GetString("Path"); }
			catch { }
			try { this.Builder.Query = info.GetString("Query"); }
			catch { }
			try { this.Builder.Fragment = info.GetString("Fragment"); }
			catch { }
			try { this.Builder.UserName = info.GetString("UserName"); }
			catch { }
			try { this.Builder.Password = info.GetString("Password"); }
			catch { }
			// Сертификаты.
			try { this.Certificates = (X509CertificateCollection)info.GetValue("ClientCertificates", 
				typeof(X509CertificateCollection)); }
			catch { }
			#endregion
		}
		#endregion

		/// <summary>
		/// Инициализация настроек.
		/// </summary>
		protected virtual void InitializeDefaults()
		{
			this.Certificates = new X509CertificateCollection();
		}

		/// <summary>
		/// Адрес в виде универсального идентификатора ресурса (URI).
		/// </summary>
		[XmlIgnore]
		public UriBuilder Builder
		{
			get
			{
				// The builder is created lazily, so reading Builder never returns null.
				return this.builder ?? (this.builder = new UriBuilder());
			}
			set
			{
				this.builder = value;
			}
		}
		/// <summary>
		/// Адрес в виде универсального идентификатора ресурса (URI).
		/// </summary>
		[XmlElement("uri")]
		public virtual string Uri
		{
			get
			{
				return this.Builder.Uri.AbsoluteUri;
			}
			set
			{
				// This replaces the whole builder, so any earlier user name and password are
				// dropped unless they are in the new string.
				this.Builder = new UriBuilder(value);
			}
		}
		/// <summary>
		/// Stored separately so the Builder getter can create the instance on first access.
		/// </summary>
		private UriBuilder builder;

		/// <summary>
		/// Набор сертификатов безопасности на стороне клиента 
		/// </summary>
		[XmlElement("certificates")]
		public X509CertificateCollection Certificates
		{
			get
			{
				return this.certificates;
			}
			set
			{
				this.certificates = value;
			}
		}
		private X509CertificateCollection certificates;

		/// <summary>
		/// Создает копию настроек соединения с выполнением глубокого копирования.
		/// </summary>
		public virtual object Clone()
		{
			// The copy is made by CopyTo into a fresh instance. Derived types override Clone to
			// create their own type.
			ConnectionParams clone = new ConnectionParams();
			this.CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Метод делает копию для сериализации.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			#region Свойства объекта
			if (this.Builder != null
				)
			{
				// The URI is stored part by part, including user name and password. These keys
				// must match those read by the serialization constructor.
				info.AddValue("Scheme", this.Builder.Scheme);
				info.AddValue("Host", this.Builder.Host);
				info.AddValue("Port", this.Builder.Port);
				info.AddValue("Path", this.Builder.Path);
				info.AddValue("Query", this.Builder.Query);
				info.AddValue("Fragment", this.Builder.Fragment);
				info.AddValue("UserName", this.Builder.UserName);
				info.AddValue("Password", this.Builder.Password);
			}
			// The certificate collection is stored as a single object under "ClientCertificates".
			info.AddValue("ClientCertificates", this.Certificates);
			#endregion
		}

		/// <summary>
		/// Копирует настройки соединения.
		/// </summary>
		/// <param name="connParams">Параметры подключения.</param>
		public virtual void CopyTo(ConnectionParams connParams)
		{
			#region Проверка параметров
			if (connParams == null)
			{
				throw new ArgumentNullException("connParams");
			}
			#endregion

			try
			{
				#region Заполнение свойств объекта
				if (connParams.Builder != null
					&& this.Builder != null
					)
				{
					connParams.Builder.Scheme = this.Builder.Scheme;
					connParams.Builder.Host = this.Builder.Host;
					connParams.Builder.Port = this.Builder.Port;
					connParams.Builder.Path = this.Builder.Path;
					connParams.Builder.Query = this.Builder.Query;
					connParams.Builder.Fragment = this.Builder.Fragment;
					connParams.Builder.UserName = this.Builder.UserName;
					connParams.Builder.Password = this.Builder.Password;
					// AddRange appends to the certificates the target already has. It does not
					// replace them.
					connParams.Certificates.AddRange(this.Certificates);
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Any failure during copying is rethrown wrapped in a generic Exception.
				throw new Exception("Ошибка при копировании значений свойств объекта.", ex);
			}
		}

		public override bool Equals(object obj)
		{
			#region Проверка параметров
			if (obj == null)
			{
				return false;
			}
			if ((obj is ConnectionParams) == false)
			{
				return false;
			}
			// object.Equals only short-circuits on the same reference here.
			if (base.Equals(obj) == true
				)
			{
				return true;
			}
			#endregion

			ConnectionParams value = obj as ConnectionParams;

			if (value.Builder != null
				&& this.Builder != null
				)
			{
				// Equality is decided by UriBuilder.Equals, which compares the URIs the builders
				// produce.
				return value.Builder.Equals(this.Builder);
			}

			return false;
		}

		/// <summary>
		/// Выводит сведения про URI удовлетворяющие указанным параметрам.
		/// <para>В случае ошибки выдает <see cref="Exception"/></para>
		/// </summary>
		/// <param name="uriComp">Возращаемы компонент адреса URI.</param>
		/// <returns>Компонент адреса URI.</returns>
		public string GetComponents(UriComponents uriComp)
		{
			if (this.Builder != null
				)
			{
				// Components are returned unescaped, so "%20" becomes a space.
				return this.Builder.Uri.GetComponents(uriComp, UriFormat.Unescaped);
			}
			else
			{
				throw new Exception("Отсутствует адрес.");
			}
		}

		public override string ToString()
		{
			string uri = this.GetComponents(UriComponents.HttpRequestUrl);

			// Убираем все слеши с правой стороны.
			return uri.TrimEnd('/');
		}
	}
}
