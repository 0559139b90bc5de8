using System;

namespace Mono.Addins.Setup.Reflection
{
	/// <summary>
	/// How AssemblyScanner.ScanAllTypes scans; None scans every assembly outside the global
	/// assembly cache.
	/// </summary>
	[Flags]
	public enum AssemblyScanOptions
	{
		None = 0
	}
}
