namespace Mono.Addins.Setup
{
	/// <summary>
	/// A repository index that another index links to.
	/// </summary>
	public class TimestampHolder: RepositoryEntry
	{
	}
}
