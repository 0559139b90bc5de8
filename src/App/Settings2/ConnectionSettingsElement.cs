/*
 * Holds connection settings as three configuration attributes, Address, Login and Password, which
 * are read and written through the element's string-keyed indexer and carry PropertyOrder values
 * 10, 20 and 30. CopyFrom writes this element's values into its argument, and CreateCopy and Clone
 * rely on that direction to fill a new element.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using App.Core;
using App.Settings2;

namespace App.Settings2
{
	/// <summary>
	/// Настройки соединения.
	/// </summary>
	[TypeConverter(typeof(PropertyOrderConverter))]
	internal class ConnectionSettingsElement : ConfigElementBase
	{
		#region Конструктор
		public ConnectionSettingsElement()
			: base()
		{
		}
		#endregion

		#region Настройки

		#region Url адрес
		/// <summary>
		/// Url адрес.
		/// </summary>
		[PropertyOrder(10)]
		[Browsable(true)]
		[DisplayName("Адрес")]
		[Description("Url адрес.")]
		[ConfigurationProperty("Address", DefaultValue = "", IsRequired = false)]
		public string Address
		{
			get
			{
				// Any exception from the indexer becomes a null result, so callers get null rather
				// than an error; Login and Password behave the same way.
				try
				{
					return (string)this["Address"];
				}
				catch
				{
					return null;
				}
			}
			set
			{
				this["Address"] = value;
			}
		}
		#endregion
		#region Имя пользователя
		/// <summary>
		/// Имя пользователя.
		/// </summary>
		[PropertyOrder(20)]
		[Browsable(true)]
		[DisplayName("Имя")]
		[Description("Имя пользователя.")]
		[ConfigurationProperty("Login", DefaultValue = null, IsRequired = false)]
		public string Login
		{
			get
			{
				try
				{
					return (string)this["Login"];
				}
				catch
				{
					return null;
				}
			}
			set
			{
				this["Login"] = value;
			}
		}
		#endregion
		#region Пароль пользователя
		/// <summary>
		/// Пароль пользователя.
		/// </summary>
		[PropertyOrder(30)]
		[Browsable(true)]
		[PasswordPropertyText(true)]
		[DisplayName("Пароль")]
		[Description("Пароль пользователя.")]
		[ConfigurationProperty("Password", DefaultValue = null, IsRequired = false)]
		public string Password
		{
			get
			{
				try
				{
					return (string)this["Password"];
				}
				catch
				{
					return null;
				}
			}
			set
			{
				this["Password"] = value;
			}
		}
		#endregion

		#endregion

		#region Методы
		public override void CopyFrom(ConfigElementBase value)
		{
			try
			{
				#region Проверка параметров
				// A null argument is replaced by a new element, so the values go into an object
				// the caller never sees and the call returns without error.
				if (value == null)
				{
					value = new ConnectionSettingsElement();
				}
				// Создадим клон конфигурационного элемента.
				ConnectionSettingsElement oClone = value as ConnectionSettingsElement;
				if (oClone != null
					)
				{
					// Values flow from this element into the argument.
					oClone.Address = this.Address;
					oClone.Login = this.Login;
					oClone.Password = this.Password;
				}
				else
				{
					throw new ArgumentException(
						"Параметр должен иметь тип 'BaseConnectionSettingsConfigurationElement'.",
						"settings");
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Both the ArgumentException for a wrong type and any failure while setting the
				// values reach the caller as the inner exception of this one.
				throw new Exception("Ошибка при копировании настроек соединения.", ex);
			}
		}
		public override ConfigElementBase CreateCopy()
		{
			ConnectionSettingsElement conf = new ConnectionSettingsElement();
			// Because CopyFrom writes into its argument, this fills the new element with this
			// element's address, login and password.
			this.CopyFrom(conf);
			return conf;
		}

		public override object Clone()
		{
			return this.CreateCopy();
		}

		/// <summary>
		/// Type and null checks run first. Two elements are equal when all three strings match,
		/// the address and login ignoring case.
		/// </summary>
		public override bool Equals(object obj)
		{
			#region Проверка параметров
			if (obj == null)
			{
				return false;
			}
			// Приведем входной объект к требуемому.
			ConnectionSettingsElement value = obj as ConnectionSettingsElement;
			if (value == null
				)
			{
				return false;
			}
			#endregion
			if (base.Equals(obj) == true)
			{
				return true;
			}
			return string.Equals(value.Address, this.Address, StringComparison.CurrentCultureIgnoreCase)
					&& string.Equals(value.Login, this.Login, StringComparison.CurrentCultureIgnoreCase)
					&& string.Equals(value.Password, this.Password, StringComparison.Ordinal);
		}

		public override string ToString()
		{
			// Returns the address, which is null when reading the attribute failed.
			return this.Address;
		}
		#endregion
	}
}
