/*
 * Bit flags for scan options, combined with bitwise OR; None is zero.
 */
using System;

namespace AddinDialogs
{
	[Flags]
	internal enum ScanOptions
	{
		None = 0,
		Recursive = 1,
		IncludeHidden = 2,
		FollowLinks = 4
	}
}
