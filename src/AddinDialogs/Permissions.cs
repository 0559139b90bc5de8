/*
 * Permissions as bit flags that combine.
 */
using System;

namespace AddinDialogs
{
	[Flags]
	public enum Permissions
	{
		None = 0,
		Read = 1,
		Write = 2,
		Append = 4,
		Delete = 8,
		Execute = 0x10,
		Search = 0x20,
		Control = 0x40,
		Special = 0x80,
		/// <summary>
		/// Sets all 16 low bits, more than the named flags cover.
		/// </summary>
		All = 0xFFFF
	}
}
