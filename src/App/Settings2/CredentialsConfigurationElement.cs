/*
 * Configuration element that holds a user name and a password in the base indexer under keys of
 * the same names, both defaulting to empty, with attributes that order and label them for a
 * property grid. CopyFrom and CreateCopy duplicate the values, Equals compares them, and ToString
 * masks the password.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Xml.Serialization;
using App.Core;

namespace App.Settings2
{
	[TypeConverter(typeof(PropertyOrderConverter))]
	internal sealed class CredentialsConfigurationElement : ConfigElementBase
	{
		public CredentialsConfigurationElement()
		{
		}

		[ConfigurationProperty("UserName", DefaultValue = "", Options = ConfigurationPropertyOptions.None)]
		[PropertyOrder(10)]
		[DisplayName("Имя пользователя")]
		[Browsable(true)]
		[Description("Имя пользователя.")]
		public string UserName
		{
			get
			{
				return (string)this["UserName"];
			}
			set
			{
				this["UserName"] = value;
			}
		}

		[PropertyOrder(20)]
		[ConfigurationProperty("Password", DefaultValue = "", Options = ConfigurationPropertyOptions.None)]
		[DisplayName("Пароль пользователя")]
		[Description("Пароль пользователя.")]
		[Browsable(true)]
		public string Password
		{
			get
			{
				return (string)this["Password"];
			}
			set
			{
				this["Password"] = value;
			}
		}

		/// <summary>
		/// Copies this element's values into the argument, not the other way round. A null argument
		/// is replaced by a new local element, so nothing outside receives the values. Any other
		/// element type raises ArgumentException, which is wrapped, like every other failure, in a
		/// general Exception.
		/// </summary>
		public override void CopyFrom(ConfigElementBase settings)
		{
			try
			{
				if (settings == null)
				{
					settings = new CredentialsConfigurationElement();
				}

				CredentialsConfigurationElement target;
				if (settings is CredentialsConfigurationElement)
				{
					target = settings as CredentialsConfigurationElement;
					target.UserName = this.UserName;
					target.Password = this.Password;
				}
				else
				{
					throw new ArgumentException("Параметр должен иметь тип 'CredentialsConfigurationElement'.", "settings");
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Ошибка при копировании настроек.", ex);
			}
		}

		public override ConfigElementBase CreateCopy()
		{
			CredentialsConfigurationElement copy = new CredentialsConfigurationElement();
			// Because CopyFrom writes into its argument, this fills the new element from the
			// current one.
			this.CopyFrom(copy);
			return copy;
		}

		public override bool Equals(object obj)
		{
			CredentialsConfigurationElement other;
			bool result;

			if (obj == null)
			{
				result = false;
			}
			else if (!(obj is CredentialsConfigurationElement))
			{
				result = false;
			}
			else if (base.Equals(obj))
			{
				result = true;
			}
			else
			{
				other = obj as CredentialsConfigurationElement;

				// User names match ignoring case; passwords must match exactly.
				if (!other.UserName.Equals(UserName, StringComparison.CurrentCultureIgnoreCase) ||
					other.Password != Password)
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		public override string ToString()
		{
			// The password is masked so it does not appear in logs or messages.
			return string.Format("UserName:{0} Password:******", UserName);
		}
	}
}
