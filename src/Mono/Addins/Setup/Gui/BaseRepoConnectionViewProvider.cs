namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// A provider whose views are of type T.
	/// </summary>
	public abstract class BaseRepoConnectionViewProvider<T> : IRepoConnectionViewProvider where T : class, IRepoConnectionView, new ()
	{
		public abstract string RepoType { get; }
		
		public abstract bool IsSupportedUrl (string url);
		
		public IRepoConnectionView CreateView ()
		{
			return new T ();
		}
	}
}
