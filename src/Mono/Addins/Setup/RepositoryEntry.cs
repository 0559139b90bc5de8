namespace Mono.Addins.Setup
{
	/// <summary>
	/// An item of a repository index; its Url is relative to the index file.
	/// </summary>
	public abstract class RepositoryEntry
	{
		public string Url { get; set; }
		
		internal Repository Repository { get; set; }
	}
}
