namespace Mono.Addins.Setup
{
	/// <summary>
	/// Outcome of a setup tool command; its value is the exit code.
	/// </summary>
	public enum CommandResult
	{
		Success = 0,
		Error = 1
	}
}
