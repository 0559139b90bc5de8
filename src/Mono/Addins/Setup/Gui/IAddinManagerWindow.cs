using System.Drawing;

namespace Mono.Addins.Setup.Gui
{
	/// <summary>
	/// An add-in manager window of a GUI toolkit, whose windows are of type T.
	/// </summary>
	public interface IAddinManagerWindow<T> where T : class
	{
		AddinTabPages AddinTabPages { get; set; }
		
		AllowPermissions AllowPermissions { get; set; }
		
		Image DefaultIcon { get; set; }
		
		/// <summary>
		/// Shows the window modally.
		/// </summary>
		void Run (SetupService service, T parent);
		
		T Show (SetupService service, T parent);
		
		/// <summary>
		/// Runs the window as the application's main window.
		/// </summary>
		void ApplicationRun (SetupService service);
	}
}
