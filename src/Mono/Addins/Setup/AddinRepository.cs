namespace Mono.Addins.Setup
{
	/// <summary>
	/// A registered repository.
	/// </summary>
	public interface AddinRepository
	{
		string Name { get; }
		
		ConnectionSettings ConnectionSettings { get; }
	}
}
