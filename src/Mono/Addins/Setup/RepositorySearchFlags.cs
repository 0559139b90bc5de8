using System;

namespace Mono.Addins.Setup
{
	[Flags]
	public enum RepositorySearchFlags
	{
		None = 0,
		/// <summary>
		/// Only the highest version of each add-in.
		/// </summary>
		LatestVersionsOnly = 1
	}
}
