using System;

using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using System.Runtime.Serialization;

using System.Net;
using App.Core;

namespace App.Settings2
{
	/// <summary>
	/// Описывает параметры соединения с ресурсом, локализованным по адресу URI.
	/// </summary>
	[Serializable]
	internal class ProxyConnectionParams : App.Core.ConnectionParams, ICloneable, ISerializable
	{
		/// <summary>Таймаут ожидания конца установки соединения.</summary>
		public const int DefaultTimeout = 60;

		#region Конструкторы и деструкторы
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public ProxyConnectionParams()
		{
			// Поддержка 100-Continue HTTP ответов берется из глобальных настроек.
			this.Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="uri">
		/// <para>
		/// Строка, содержащая сведения о схеме, узле, порте, пути и запросах, 
		/// необходимых для создания экземпляра класса System.Uri.
		/// </para>
		/// </param>
		public ProxyConnectionParams(string uri)
			: base(uri)
		{
			// Поддержка 100-Continue HTTP ответов берется из глобальных настроек.
			this.Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="uri">Объект System.Uri, содержащий сведения о схеме, узле, порте,пути и запросах.</param>
		public ProxyConnectionParams(System.Uri uri)
			: base(uri)
		{
			// Поддержка 100-Continue HTTP ответов берется из глобальных настроек.
			this.Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="uri">Строка, содержащая сведения о схеме, узле, порте, пути и запросах.</param>
		/// <param name="proxy">Параметры прокси сервера.</param>
		public ProxyConnectionParams(string uri, ConnectionParams proxy)
			: base(uri)
		{
			#region Проверка параметров
			if (proxy == null)
			{
				throw new ArgumentNullException("proxy");
			}
			#endregion

			// Установка параметров прокси сервера.
			this.Proxy = proxy;
			// Passing a proxy turns proxy use on. The other constructors leave UseProxy false.
			this.UseProxy = true;

			// Поддержка 100-Continue HTTP ответов берется из глобальных настроек.
			this.Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="uri">Объект System.Uri, содержащий сведения о схеме, узле, порте,пути и запросах.</param>
		/// <param name="proxy">Параметры прокси сервера.</param>
		public ProxyConnectionParams(System.Uri uri, ConnectionParams proxy)
			: base(uri)
		{
			#region Проверка параметров
			if (proxy == null)
			{
				throw new ArgumentNullException("proxy");
			}
			#endregion

			// Установка параметров прокси сервера.
			this.Proxy = proxy;
			this.UseProxy = true;

			// Поддержка 100-Continue HTTP ответов берется из глобальных настроек.
			this.Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		/// <summary>
		/// Конструктор в контексте сериализации
		/// </summary>
		/// <param name="info">Хранит все данные, необходимые для сериализации или десериализации объекта.</param>
		/// <param name="context">Описывает источник и назначение сериализованного потока.</param>
		protected ProxyConnectionParams(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Заполнение свойств объекта.
			#region Свойства объекта
			try { this.Timeout = info.GetInt32("Timeout"); }
			catch { }
			// The base constructor has already run InitializeDefaults, so a missing entry keeps
			// the 60 timeout and an empty proxy. Expect100Continue is false when it is absent.
			try { this.UseProxy = info.GetBoolean("UseProxy"); }
			catch { }
			try { this.Proxy = (ConnectionParams)info.GetValue("Proxy", typeof(ConnectionParams)); }
			catch { }
			try { this.Expect100Continue = info.GetBoolean("Expect100Continue"); }
			catch { }
			#endregion
		}
		#endregion

		/// <summary>
		/// Инициализация настроек. 
		/// <para>В случае ошибки выдает <see cref="Exception"/></para>
		/// </summary>
		protected override void InitializeDefaults()
		{
			// Инициализация настроек.
			base.InitializeDefaults();

			// This override runs from the base constructor, before the body of any constructor of
			// this class.
			this.Timeout = ProxyConnectionParams.DefaultTimeout;
			// Proxy is never null after construction. The constructors that take a proxy replace
			// this instance afterwards.
			this.Proxy = new ConnectionParams();
		}

		/// <summary>
		/// Задает или возвращает время ожидания установки соединения.
		/// </summary>
		[XmlAttribute("timeout")]
		public int Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}
		private int timeout;

		/// <summary>
		/// Указывает, следует ли использовать прокси сервер для доступа к ресурсам в сети Интернет.
		/// </summary>
		[XmlAttribute("enableProxy")]
		public bool UseProxy
		{
			get
			{
				return this.useProxy;
			}
			set
			{
				this.useProxy = value;
			}
		}
		private bool useProxy;

		/// <summary>
		/// Параметры прокси сервера
		/// </summary>
		[XmlElement("proxy")]
		public ConnectionParams Proxy
		{
			get
			{
				return this.proxy;
			}
			set
			{
				this.proxy = value;
			}
		}
		private ConnectionParams proxy;

		/// <summary>
		/// Определяет, следует ли использовать 100-Continue поведение при отправке запросов к серверам HTTP 1.1.
		/// </summary>
		[XmlElement("expect100Continue")]
		public bool Expect100Continue
		{
			get
			{
				return this.expect100Continue;
			}
			set
			{
				this.expect100Continue = value;
			}
		}
		private bool expect100Continue;

		/// <summary>
		/// Создает копию настроек соединения с выполнением глубокого копирования.
		/// </summary>
		public override object Clone()
		{
			// The static type of the clone selects the CopyTo overload for this class, so the
			// proxy fields are copied too.
			ProxyConnectionParams clone = new ProxyConnectionParams();
			this.CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// Метод делает копию для сериализации.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			#region Свойства объекта
			info.AddValue("Timeout", this.Timeout);
			info.AddValue("UseProxy", this.UseProxy);
			info.AddValue("Proxy", this.Proxy);
			info.AddValue("Expect100Continue", this.Expect100Continue);
			#endregion
		}

		/// <summary>
		/// Копирует настройки соединения.
		/// </summary>
		/// <param name="connParams">Параметры подключения.</param>
		public virtual void CopyTo(ProxyConnectionParams connParams)
		{
			#region Проверка параметров
			if (connParams == null)
			{
				throw new ArgumentNullException("connParams");
			}
			#endregion

			// The base call copies the URI parts and certificates first. The proxy-specific fields
			// follow.
			base.CopyTo(connParams);

			try
			{
				#region Заполнение свойств объекта
				connParams.Timeout = this.Timeout;
				connParams.UseProxy = this.UseProxy;
				connParams.Expect100Continue = this.Expect100Continue;

				if (this.Proxy != null
					&& connParams.Proxy != null
					)
				{
					// The proxy is copied into the target's existing proxy object, so the two do
					// not share an instance.
					this.Proxy.CopyTo(connParams.Proxy);
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Failures here are wrapped in a generic Exception, the same as in the base copy.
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
			if ((obj is ProxyConnectionParams) == false)
			{
				return false;
			}
			#endregion

			ProxyConnectionParams value = obj as ProxyConnectionParams;

			// Expect100Continue and certificates are not part of this comparison.
			bool result = base.Equals(value) && value.Timeout == this.Timeout
						&& value.UseProxy == this.UseProxy && value.Proxy.Equals(this.Proxy);

			if (result == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Создает параметры подключения. В случае ошибки выдает <see cref="Exception"/>.
		/// </summary>
		public static ProxyConnectionParams FromSettings(ConnectionSettings group)
		{
			try
			{
				ProxyConnectionParams connParams;
				if (String.IsNullOrEmpty(group.Address) == false
					)
				{
					// Задаем адрес сервера узла.
					connParams = new ProxyConnectionParams(group.Address);
				}
				else
				{
					connParams = new ProxyConnectionParams();

					connParams.Builder.Scheme = ProxyConnectionParams.DefaultScheme;
					connParams.Builder.Host = ProxyConnectionParams.DefaultHost;
					connParams.Builder.Port = ProxyConnectionParams.DefaultPort; // порт 80.
				}

				// Параметры соединения.
				connParams.Builder.UserName = group.Login;
				// User name and password come from the settings and override any credentials in
				// the address.
				connParams.Builder.Password = group.Password;

				// Таймаут на установку соединения.
				connParams.Timeout = group.Timeout;

				// Параметры прокси сервера.
				connParams.UseProxy = group.UseProxy;
				connParams.Proxy = ConnectionParams.CreateFrom(group.Proxy);

				return connParams;
			}
			catch (Exception ex)
			{
				// Any failure, including a malformed address, is rethrown wrapped in a single
				// Exception.
				throw new Exception("Ошибка при создании параметров подключения.", ex);
			}
		}
	}
}
