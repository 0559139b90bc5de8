namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// One kind of repository that can be registered: its name, the addresses it takes and the
	/// view of its fields.
	/// </summary>
	public interface IRepoConnectionViewProvider
	{
		string RepoType { get; }
		
		bool IsSupportedUrl (string url);
		
		IRepoConnectionView CreateView ();
	}
}
