/*
 * Shows the add-in manager as a WinForms dialog, either modeless, modal, or as the application's
 * main window. Each entry point builds a fresh dialog and passes it through Init, which applies
 * the tab pages, permission setting, icon and placement.
 */
using System.Drawing;
using Mono.Addins.Setup.Gui;
using Mono.Addins.Setup;
using System.Windows.Forms;

namespace Mono.Addins.Gui.WinForms
{
	public class AddinManagerWindow : BaseAddinManagerWindow<Form>
	{
		void Init (AddinManagerDialog d, IWin32Window transientFor)
		{
			d.AddTabPages (AddinTabPages);
			d.AllowPermissions = AllowPermissions;
			// The icon is replaced only while the dialog still has the stock form icon and a
			// DefaultIcon is set.
			if (d.Icon == Services.DefaultFormIcon && DefaultIcon != null)
				d.Icon = Services.CreateIcon (DefaultIcon);
			
			// With no parent, the dialog centers on screen and gets its own taskbar entry.
			d.StartPosition = (transientFor != null) ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
			d.ShowInTaskbar = (transientFor == null);
		}

		public override Form Show (SetupService service, Form parent = null)
		{
			AddinManagerDialog d = new AddinManagerDialog (service, true);
			Init (d, parent);
			d.Show (parent);
			return d;
		}

		public override void Run (SetupService service, Form parent = null)
		{
			AddinManagerDialog d = new AddinManagerDialog (service, true);
			try {
				Init (d, parent);
				d.ShowDialog (parent);
			} finally {
				// A form shown with ShowDialog is not disposed on close, so it is disposed here.
				d.Dispose ();
			}
		}

		public override void ApplicationRun (SetupService service)
		{
			AddinManagerDialog d = new AddinManagerDialog (service, true);
			Init (d, null);
			System.Windows.Forms.Application.Run (d);
		}
	}
}
