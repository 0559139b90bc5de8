/*
 * Abstract base for add-in manager windows that holds the settings every implementation shares:
 * which tab pages to show, which permissions to allow, and a default icon. The one-argument Run
 * and Show overloads pass default(T) as the parent to the abstract overloads that subclasses
 * implement.
 */
using System.Drawing;

namespace Mono.Addins.Setup.Gui
{
	public abstract class BaseAddinManagerWindow<T> : IAddinManagerWindow<T> where T : class
	{
		AddinTabPages tabPages = AddinTabPages.All;
		AllowPermissions allowPermissions = AllowPermissions.All;
		protected BaseAddinManagerWindow()
		{
		}

		public AddinTabPages AddinTabPages {
			get { return tabPages; }
			set { tabPages = value; }
		}
		public void Run (SetupService service)
		{
			// Because T is constrained to a class, default(T) is null, so the window opens with no
			// parent.
			Run (service, default (T));
		}

		public void Show (SetupService service)
		{
			Show (service, default (T));
		}
		public abstract void Run (SetupService service, T parent);
		public abstract T Show (SetupService service, T parent);
		public AllowPermissions AllowPermissions {
			get { return allowPermissions; }
			set { allowPermissions = value; }
		}
		/// <summary>
		/// An empty prefix makes GetImage look up the bare name, and false returns the decoded
		/// image without making a non-indexed copy.
		/// </summary>
		Image defaultIcon = ImageServices.GetImage("plugin-16.png", System.Reflection.Assembly.GetExecutingAssembly(), string.Empty, false);

		public Image DefaultIcon {
			get { return defaultIcon; }
			set { defaultIcon = value; }
		}

		public abstract void ApplicationRun (SetupService service);
	}
}
