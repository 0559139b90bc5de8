/*
 * Converts any object to T, returning it unchanged when it already is a T and otherwise working
 * from its string form. String targets take ToString, while int, long, bool and enum targets,
 * including their nullable forms, are parsed, and a failed parse yields the default. Any other
 * target type throws NotSupportedException.
 */
using System;

namespace App.Core
{
	internal static class ValueConverterExtensions
	{
		public static T ConvertTo<T>(this object value)
		{
			return ValueConverterExtensions.ConvertTo<T>(value, default(T));
		}

		public static T ConvertTo<T>(this object value, T defaultValue)
		{
			if (value == null)
			{
				// Null returns the default before any type check, so the one-argument form gives
				// null for int? and 0 for int.
				return defaultValue;
			}
			if (value is T)
			{
				return (T)value;
			}
			Type targetType = typeof(T);
			if (targetType == typeof(string))
			{
				return (T)((object)value.ToString());
			}
			Type underlyingType = Nullable.GetUnderlyingType(targetType);
			if (underlyingType != null)
			{
				return ValueConverterExtensions.ParseValue<T>(value, defaultValue, underlyingType);
			}
			return ValueConverterExtensions.ParseValue<T>(value, defaultValue, targetType);
		}

		private static T ParseValue<T>(object value, T defaultValue, Type targetType)
		{
			if (targetType == typeof(int))
			{
				int result;
				if (int.TryParse(value.ToString(), out result))
				{
					return (T)((object)result);
				}
				return defaultValue;
			}
			if (targetType == typeof(long))
			{
				long result;
				if (long.TryParse(value.ToString(), out result))
				{
					return (T)((object)result);
				}
				return defaultValue;
			}
			if (targetType == typeof(bool))
			{
				bool result;
				if (bool.TryParse(value.ToString(), out result))
				{
					return (T)((object)result);
				}
				return defaultValue;
			}
			if (targetType.IsEnum)
			{
				// A number, of any integer type or as text, is checked as a value of the enum, and
				// other text as a name.
				string text = value.ToString();
				long number;
				object enumValue = long.TryParse(text, out number) ? Enum.ToObject(targetType, number) : text;
				if (Enum.IsDefined(targetType, enumValue))
				{
					// For example, with Red = 1, both "1" and "Red" pass and parse to Red, while
					// "5" fails IsDefined and returns the default.
					return (T)Enum.Parse(targetType, text);
				}
				return defaultValue;
			}
			throw new NotSupportedException(string.Format("Couldn't parse to Type {0}", typeof(T)));
		}
	}
}
