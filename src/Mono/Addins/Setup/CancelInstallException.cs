using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// The user declined to go on with an installation.
	/// </summary>
	public class CancelInstallException: InstallException
	{
		public CancelInstallException (): base (Resources.InstallInstallationCancelled)
		{
		}
	}
}
