namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// The fields of one kind of repository, in the add and edit dialog: they show and give the
	/// connection settings, and tell the host whether they can be taken.
	/// </summary>
	public interface IRepoConnectionView
	{
		ConnectionSettings ConnectionSettings { get; set; }
		
		IHostRepoConnectionView Host { get; set; }
	}
}
