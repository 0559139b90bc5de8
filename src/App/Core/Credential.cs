/*
 * Carries a user name and password pair, built directly or copied from a
 * CredentialsConfigurationElement. ToString shows only the user name and masks the password with a
 * fixed row of asterisks.
 */
using System;
using App.Settings2;

namespace App.Core
{
	[Serializable]
	internal class Credential
	{
		private string userName;

		private string password;

		public Credential() : this(string.Empty, string.Empty)
		{
		}

		public Credential(string userName, string password)
		{
			this.SetUserName(userName);
			this.SetPassword(password);
		}

		public string GetUserName()
		{
			return this.userName;
		}

		public void SetUserName(string value)
		{
			this.userName = value;
		}

		public string GetPassword()
		{
			return this.password;
		}

		public void SetPassword(string value)
		{
			this.password = value;
		}

		public static Credential CreateFrom(CredentialsConfigurationElement element)
		{
			try
			{
				Credential credential = new Credential();
				credential.SetUserName(element.UserName);
				credential.SetPassword(element.Password);
				return credential;
			}
			catch (Exception innerException)
			{
				// Any failure while reading the element, such as a null element, is rethrown as a
				// general Exception that keeps the original as its inner exception.
				throw new Exception("Ошибка при создании удостоверения безопасности.", innerException);
			}
		}

		public override string ToString()
		{
			return string.Format("UserName: {0}, Password: ******", this.GetUserName());
		}
	}
}
