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
			Mono.Addins.Setup.SetupService s = new Mono.Addins.Setup.SetupService (reg);
			s.ApplicationNamespace = ApplicationNamespace;

			string title = Mono.Addins.Setup.Properties.GuiResources.Install;

			using (InstallDialog monitor = new InstallDialog (null, title, s)) {
				monitor.ShowInTaskbar = false;
				// Without a default icon, the dialog keeps its standard window icon.
				if (DefaultIcon != null)
					monitor.Icon = Mono.Addins.Gui.WinForms.Services.CreateIcon (DefaultIcon);
				monitor.MessageText = message;

				// LoadPackages shows what will be installed; installation starts when the user presses
				// OK. ShowDialog blocks until the dialog closes, and the using block disposes the monitor.
				monitor.LoadPackages (addins);
				monitor.ShowDialog ();
			}
		}
	}
}
