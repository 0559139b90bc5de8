using System;

namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// The pages of the add-in manager window.
	/// </summary>
	[Flags]
	public enum AddinTabPages
	{
		Installed = 1,
		Updates = 2,
		Gallery = 4,
		All = Installed | Updates | Gallery
	}
}
