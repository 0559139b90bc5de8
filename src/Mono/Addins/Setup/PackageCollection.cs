using System.Collections.ObjectModel;
using System.Linq;

namespace Mono.Addins.Setup
{
	public class PackageCollection: Collection<Package>
	{
		/// <summary>
		/// One package for each add-in version among the entries.
		/// </summary>
		public static PackageCollection FromRepositories (AddinRepositoryEntry[] entries, SetupService service)
		{
			PackageCollection packages = new PackageCollection ();
			foreach (var group in entries.GroupBy (e => e.Addin.Id))
				packages.Add (Package.FromRepositories (group.ToArray (), service));
			return packages;
		}
	}
}
