using App.Hierarchy;

namespace Mono.Addins.Gui.WinForms
{
	public class AddinInstaller: Setup.BaseAddinInstaller
	{
		System.Drawing.Image defaultIcon;
		
		public System.Drawing.Image DefaultIcon {
			get {
				return defaultIcon;
			}
			set {
				defaultIcon = value;
			}
		}
		
		public override void InstallAddins (AddinRegistry reg, string message, string[] addins)
		{
			Mono.Addins.Setup.SetupService service = new Mono.Addins.Setup.SetupService (reg);
			service.ApplicationNamespace = ApplicationNamespace;

			string title = Mono.Addins.Setup.Properties.GuiResources.Install;

			using (InstallDialog dialog = new InstallDialog (null, title, service)) {
				dialog.ShowInTaskbar = false;
				// Without a default icon, the dialog keeps its standard window icon.
				if (DefaultIcon != null)
					dialog.Icon = Mono.Addins.Gui.WinForms.Services.CreateIcon (DefaultIcon);
				dialog.MessageText = message;

				// LoadPackages shows what will be installed; installation starts when the user presses
				// OK. ShowDialog blocks until the dialog closes, and the using block disposes the dialog.
				dialog.LoadPackages (addins);
				dialog.ShowDialog ();
			}
		}
	}
}
