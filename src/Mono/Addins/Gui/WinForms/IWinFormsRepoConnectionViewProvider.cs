using Mono.Addins.Setup.Gui;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// A provider whose views are Windows Forms controls.
	/// </summary>
	public interface IWinFormsRepoConnectionViewProvider : IRepoConnectionViewProvider
	{
	}
}
