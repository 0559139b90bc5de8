using System;
using System.Security.Cryptography;
using System.Text;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Protects the passwords kept in the repository settings with the current user's data
	/// protection key. Null stays null.
	/// </summary>
	public static class CryptoUtils
	{
		public static string Encrypt (string text)
		{
			if (text == null)
				return null;
			return Convert.ToBase64String (ProtectedData.Protect (Encoding.UTF8.GetBytes (text), null, DataProtectionScope.CurrentUser));
		}
		
		public static string Decrypt (string text)
		{
			if (text == null)
				return null;
			return Encoding.UTF8.GetString (ProtectedData.Unprotect (Convert.FromBase64String (text), null, DataProtectionScope.CurrentUser));
		}
	}
}
