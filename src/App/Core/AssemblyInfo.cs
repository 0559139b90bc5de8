using System.IO;
using System.Reflection;

namespace App.Core
{
	/// <summary>
	/// Reads product, version and company details from the entry assembly, falling back to the
	/// executing assembly when there is no entry assembly (for example when hosted by another
	/// process). A missing attribute yields an empty string.
	/// </summary>
	internal static class AssemblyInfo
	{
		public static string Product()
		{
			object[] customAttributes;
			// GetEntryAssembly returns null when unmanaged code started the process, so every
			// member checks it before use.
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			}
			string result;
			// Without the attribute the array is empty; only the first element is read, since
			// these attributes allow a single instance.
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyProductAttribute)customAttributes[0]).Product;
			}
			return result;
		}

		public static string Title()
		{
			object[] customAttributes;
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
			}
			string result;
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyTitleAttribute)customAttributes[0]).Title;
			}
			return result;
		}

		public static string Copyright()
		{
			object[] customAttributes;
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			}
			string result;
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
			}
			return result;
		}

		public static string Company()
		{
			object[] customAttributes;
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
			}
			string result;
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyCompanyAttribute)customAttributes[0]).Company;
			}
			return result;
		}

		public static string Description()
		{
			object[] customAttributes;
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			}
			string result;
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyDescriptionAttribute)customAttributes[0]).Description;
			}
			return result;
		}

		/// <summary>
		/// Returns the absolute path of the assembly file; FileInfo normalises the Location string.
		/// </summary>
		public static string FilePath()
		{
			string fullName;
			if (Assembly.GetEntryAssembly() == null)
			{
				fullName = new FileInfo(Assembly.GetExecutingAssembly().Location).FullName;
			}
			else
			{
				fullName = new FileInfo(Assembly.GetEntryAssembly().Location).FullName;
			}
			return fullName;
		}

		public static string Version()
		{
			string text;
			if (Assembly.GetEntryAssembly() == null)
			{
				text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			else
			{
				text = Assembly.GetEntryAssembly().GetName().Version.ToString();
			}
			return text;
		}

		/// <summary>
		/// Returns the text exactly as written in the attribute, without parsing it.
		/// </summary>
		public static string FileVersion()
		{
			object[] customAttributes;
			if (Assembly.GetEntryAssembly() == null)
			{
				customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
			}
			else
			{
				customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
			}
			string result;
			if (customAttributes.Length == 0)
			{
				result = string.Empty;
			}
			else
			{
				result = ((AssemblyFileVersionAttribute)customAttributes[0]).Version;
			}
			return result;
		}
	}
}
