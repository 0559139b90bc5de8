using System;
using System.IO;
using System.Reflection;

namespace Mono.Addins.Database
{
	/// <summary>
	/// File helpers of the add-in database (the package keeps its own internal).
	/// </summary>
	internal static class Util
	{
		/// <summary>
		/// True for a .NET assembly; false for native libraries and other files.
		/// </summary>
		public static bool IsManagedAssembly (string file)
		{
			try {
				AssemblyName.GetAssemblyName (file);
				return true;
			} catch (BadImageFormatException) {
				return false;
			} catch (FileLoadException) {
				return true;
			}
		}
	}
}
