namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// The dialog that hosts an IRepoConnectionView.
	/// </summary>
	public interface IHostRepoConnectionView
	{
		/// <summary>
		/// Whether the view's settings can be taken, which enables OK.
		/// </summary>
		void Admit (bool admit);
	}
}
