/*
 * Treats enum values as 32-bit integers, boxing them to object and unboxing as int, to test, add
 * and remove flags with bitwise arithmetic. The test methods return false when either side can't
 * be unboxed as int, while AddFlag and RemoveFlag wrap that failure in an ArgumentException naming
 * T.
 */
using System;

namespace App.Core
{
	internal static class EnumFlagExtensions
	{
		public static bool HasAllFlags<T>(this Enum value, T flag)
		{
			bool result;
			try
			{
				// For example, value 6 with flag 2 gives 6 & 2 = 2, so it is true; with flag 3, 6
				// & 3 = 2 ≠ 3, so it is false.
				result = ((int)((object)value) & (int)((object)flag)) == (int)((object)flag);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public static bool IsSameValue<T>(this Enum value, T flag)
		{
			bool result;
			try
			{
				result = (int)((object)value) == (int)((object)flag);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public static T AddFlag<T>(this Enum value, T flag)
		{
			try
			{
				return (T)((object)((int)((object)value) | (int)((object)flag)));
			}
			catch (Exception ex)
			{
				string name = typeof(T).Name;
				throw new ArgumentException(string.Format("Could not append value from enum type '{0}'.", name), ex);
			}
		}

		public static T RemoveFlag<T>(this Enum value, T flag)
		{
			try
			{
				// For example, value 6 with flag 2 gives 6 & ~2 = 4.
				return (T)((object)((int)((object)value) & ~(int)((object)flag)));
			}
			catch (Exception ex)
			{
				string name = typeof(T).Name;
				throw new ArgumentException(string.Format("Could not remove value from enum type '{0}'.", name), ex);
			}
		}
	}
}
