using System;

namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// What the add-in manager window lets the user do.
	/// </summary>
	[Flags]
	public enum AllowPermissions
	{
		None = 0,
		Install = 1,
		Uninstall = 2,
		EnableDisable = 4,
		Update = 8,
		InstallFromFile = 16,
		ManageRepositories = 32,
		All = Install | Uninstall | EnableDisable | Update | InstallFromFile | ManageRepositories
	}
}
