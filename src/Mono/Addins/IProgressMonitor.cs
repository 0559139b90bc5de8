namespace Mono.Addins
{
	/// <summary>
	/// Progress of a download, handed to the repository downloaders.
	/// </summary>
	public interface IProgressMonitor: IProgressStatus
	{
	}
}
