using System;
using System.Diagnostics;
using App.Core;
using App.Settings2;

namespace App.Core
{
	/// <summary>
	/// Данные о пользователя.
	/// </summary>
	[Serializable]
	internal class ClientInfo
	{
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public ClientInfo()
		{
		}

		/// <summary>
		/// Имя рабочей станции, на которой выполняется в данный момент этот процесс.
		/// </summary>
		private string machineName;
		/// <summary>
		/// Имя рабочей станции, на которой выполняется в данный момент этот процесс.
		/// </summary>
		public string GetMachineName()
		{
			// This value is set only by the setter or by CreateCurrent. The default is null.
			return machineName;
		}
		/// <summary>
		/// Имя рабочей станции, на которой выполняется в данный момент этот процесс.
		/// </summary>
		public void SetMachineName(string value)
		{
			machineName = value;
		}

		/// <summary>
		/// Сетевой домен пользователя, запустившего процесс.
		/// </summary>
		private string userDomain;
		/// <summary>
		/// Сетевой домен пользователя, запустившего процесс.
		/// </summary>
		public string GetUserDomain()
		{
			return this.userDomain;
		}
		/// <summary>
		/// Сетевой домен пользователя, запустившего процесс.
		/// </summary>
		public void SetUserDomain(string value)
		{
			this.userDomain = value;
		}

		/// <summary>
		/// Имя учетной записи пользователя, который запустил процесс.
		/// </summary>
		private string userName;
		/// <summary>
		/// Имя учетной записи пользователя, который запустил процесс.
		/// </summary>
		public string GetUserName()
		{
			return this.userName;
		}
		/// <summary>
		/// Имя учетной записи пользователя, который запустил процесс.
		/// </summary>
		public void SetUserName(string value)
		{
			this.userName = value;
		}

		/// <summary>
		/// Полная версия открытой платформы.
		/// </summary>
		private Version version;
		/// <summary>
		/// Полная версия открытой платформы.
		/// </summary>
		public Version GetVersion()
		{
			return this.version;
		}
		/// <summary>
		/// Полная версия открытой платформы.
		/// </summary>
		public void SetVersion(Version value)
		{
			this.version = value;
		}

		/// <summary>
		/// Версия операционной системы.
		/// </summary>
		private string osVersion;
		/// <summary>
		/// Версия операционной системы.
		/// </summary>
		public string GetOsVersion()
		{
			return this.osVersion;
		}
		/// <summary>
		/// Версия операционной системы.
		/// </summary>
		public void SetOsVersion(string value)
		{
			this.osVersion = value;
		}

		/// <summary>
		/// Возвращает уникальный идентификатор открытого процесса.
		/// </summary>
		private int processId;
		/// <summary>
		/// Возвращает уникальный идентификатор открытого процесса.
		/// </summary>
		public int GetProcessId()
		{
			return this.processId;
		}
		/// <summary>
		/// Возвращает уникальный идентификатор открытого процесса.
		/// </summary>
		public void SetProcessId(int value)
		{
			this.processId = value;
		}

		/// <summary>
		/// Наименование файла с разширением, в котором выполняется текущий процесс.
		/// </summary>
		private string moduleName;
		/// <summary>
		/// Наименование файла с разширением, в котором выполняется текущий процесс.
		/// </summary>
		public string GetModuleName()
		{
			return this.moduleName;
		}
		/// <summary>
		/// Наименование файла с разширением, в котором выполняется текущий процесс.
		/// </summary>
		public void SetModuleName(string value)
		{
			this.moduleName = value;
		}

		/// <summary>
		/// Возвращает текущую учетную запись пользователя.
		/// </summary>
		public static ClientInfo CreateCurrent()
		{
			// Takes a snapshot of the environment at call time. Later changes to it are not
			// reflected.
			ClientInfo context = new ClientInfo();
			context.SetMachineName(Environment.MachineName);
			// Environment.Version is the version of the common language runtime.
			context.SetVersion(Environment.Version);
			context.SetUserName(Environment.UserName);
			context.SetOsVersion(Environment.OSVersion.VersionString);
			context.SetUserDomain(Environment.UserDomainName);
			using (Process process = Process.GetCurrentProcess())
			{
				context.SetProcessId(process.Id);

				// MainModule can throw if the module information cannot be read. In that case, no
				// ClientInfo is returned.
				context.SetModuleName(process.MainModule.ModuleName);
			}
			return context;
		}

		public override string ToString()
		{
			// The format is domain.machine@user, for example "DOMAIN.HOST@user".
			return String.Format("{0}.{1}@{2}", this.GetUserDomain(), this.GetMachineName(), this.GetUserName());
		}
	}
}
