/*
 * Drives the WinForms add-in manager and the install dialogs against a fresh TestApp whose local
 * repository, holding Base and Ext, is packed, indexed and registered in the constructor. Open
 * builds an AddinManagerWindow over a SetupService from Service, and the tests work it through the
 * Gui helpers: they select an item on a tab, click a button and answer the text of the question
 * that the click raises. CheckInstalled goes through an AddinEngine with an AddinInstaller
 * instead, and a 50 ms timer hands the visible InstallDialog to a callback while the engine waits.
 * Results are checked by opening the registry again afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Hierarchy;
using Mono.Addins;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;
using Xunit;
using Application = System.Windows.Forms.Application;

namespace Program.Tests
{
	/// <summary>
	/// The add-in manager window and the install dialogs, driven as a user would: the tests
	/// select items, click buttons and answer the InstallDialog that opens. They need a display
	/// (.ci/run starts Xvfb).
	/// </summary>
	public class WindowTests: IDisposable
	{
		readonly TestApp app = new TestApp ();
		
		public WindowTests ()
		{
			app.MakeRepository ();
		}
		
		public void Dispose ()
		{
			app.Dispose ();
		}
		
		SetupService Service ()
		{
			AddinRegistry registry = app.OpenRegistry ();
			// A registry that reports no add-in roots is updated first, so the root Demo.App in
			// AppDir is known before a window queries it.
			if (registry.GetAddinRoots ().Length == 0)
				registry.Update ();
			return new SetupService (registry);
		}
		
		/// <summary>
		/// By default every tab and permission is enabled; the returned Form is disposed by the
		/// caller.
		/// </summary>
		Form Open (AddinTabPages pages = AddinTabPages.All, AllowPermissions permissions = AllowPermissions.All)
		{
			var window = new AddinManagerWindow { AddinTabPages = pages, AllowPermissions = permissions };
			return window.Show (Service (), null);
		}
		
		/// <summary>
		/// An engine with the window installer checks that Demo.Ext is installed, while handle
		/// works the InstallDialog that this opens.
		/// </summary>
		void CheckInstalled (Action<InstallDialog> handle)
		{
			var engine = new AddinEngine ();
			engine.Initialize (Service ().Registry);
			engine.DefaultInstaller = new AddinInstaller ();
			// A Windows Forms timer raises Tick from the message loop, so the handler runs while
			// the dialog opened inside engine.CheckInstalled processes messages, and it runs again
			// every 50 ms, so handle must cope with repeated calls on the same dialog.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				InstallDialog dialog = Application.OpenForms.OfType<InstallDialog> ().FirstOrDefault (d => d.Visible);
				if (dialog != null)
					handle (dialog);
			};
			timer.Start ();
			try {
				engine.CheckInstalled ("Needed by the test", "Demo.Ext");
			} finally {
				// The timer and the engine are released even when CheckInstalled throws.
				timer.Dispose ();
				engine.Shutdown ();
			}
		}
		
		static void ClickOk (InstallDialog dialog)
		{
			// A disabled OK button is not clicked; with CheckInstalled the next tick tries again.
			Button ok = Gui.Find<Button> (dialog, b => b.Name == "buttonOk" && b.Enabled);
			if (ok != null)
				ok.PerformClick ();
		}
		
		[Fact]
		public void TabPagesAndPermissionsAreHonoured ()
		{
			using (Form window = Open (AddinTabPages.Installed | AddinTabPages.Gallery, AllowPermissions.Install)) {
				TabControl tabs = Gui.Find<TabControl> (window, t => true);
				// Only the two requested tabs exist, and with only the Install permission neither
				// Uninstall nor installing from a file is offered.
				Assert.Equal (new [] { "installed", "gallery" }, tabs.TabPages.Cast<TabPage> ().Select (p => p.Name));
				Assert.NotNull (Gui.ButtonOf (window, "Install"));
				Assert.Null (Gui.ButtonOf (window, "Uninstall"));
				Assert.Null (Gui.ButtonOf (window, "Install from file..."));
			}
		}
		
		[Fact]
		public void GalleryInstallsWithTheDependency ()
		{
			using (Form window = Open ()) {
				Gui.Select (window, "gallery", "Ext tools");
				// Ext depends on Base, so the confirmation text lists Base tools 1.0 as well.
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Install"), text => {
					Assert.Contains ("Base tools 1.0", text);
					return "Install";
				});
			}
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
		}
		
		[Fact]
		public void UninstallListsTheDependents ()
		{
			// Installing Ext through the console also installs Base, so the Installed tab shows
			// both before the window opens.
			app.Ok ("install", "-y", "Demo.Ext");
			using (Form window = Open ()) {
				Gui.Select (window, "installed", "Base tools");
				ListView list = Gui.Find<ListView> (window, l => l.Parent.Parent.Parent.Name == "installed");
				Assert.Contains ("Tools", list.Items [0].Text);
				// The details text is built with <br> markup.
				Assert.Contains ("Version: 1.0<br><br>Requires: Demo.App,1.0", Gui.Find<Control> (window, c => c.Name == "details" && c.Visible).Text);
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Uninstall"), text => {
					Assert.Contains ("which will also be uninstalled:</b><br><br>Ext tools 1.0", text);
					return "Uninstall";
				});
				Assert.DoesNotContain (list.Items.Cast<ListViewItem> (), i => i.Tag != null);
			}
			// Both add-ins are gone: uninstalling Base also removed its dependent Ext.
			Assert.Empty (app.OpenRegistry ().GetAddins ());
		}
		
		[Fact]
		public void DisableListsTheRelatedAddins ()
		{
			app.Ok ("install", "-y", "Demo.Ext");
			using (Form window = Open ()) {
				Gui.Select (window, "installed", "Base tools");
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Disable"), text => {
					Assert.Contains ("which will also be disabled:</b><br><br>Ext tools 1.0", text);
					return "Disable";
				});
			}
			Assert.False (app.OpenRegistry ().GetAddin ("Demo.Ext").Enabled);
		}
		
		[Fact]
		public void PendingUninstallsRun ()
		{
			app.Ok ("install", "-y", "Demo.Base");
			AddinRegistry registry = app.OpenRegistry ();
			Addin addin = registry.GetAddin ("Demo.Base");
			// Every file in Base's folder is scheduled for removal, which makes the window offer
			// "Run pending uninstalls"; once run, the button disappears and the manifest is
			// deleted.
			registry.RegisterForUninstall (addin.Id, Directory.GetFiles (addin.Description.BasePath));
			using (Form window = Open ()) {
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Run pending uninstalls"), text => {
					Assert.Contains ("scheduled for uninstall:</b><br><br>Base tools 1.0", text);
					return "Uninstall";
				});
				Assert.Null (Gui.ButtonOf (window, "Run pending uninstalls"));
			}
			Assert.False (File.Exists (Path.Combine (app.AddinsDir, "Demo.Base_1.0", "Base.addin.xml")));
		}
		
		[Fact]
		public void UpdateAllInstallsTheNewVersion ()
		{
			app.Ok ("install", "-y", "Demo.Base");
			// Base 2.0 is written to src/Base-2.0 and packed next to 1.0, and after the index is
			// rebuilt and refreshed, the installed 1.0 has one update, which must replace it.
			app.Ok ("pack", app.WriteAddin ("Base", "2.0"), "-d:" + app.RepoDir);
			app.Ok ("rep-build", app.RepoDir);
			app.Ok ("rep-update");
			using (Form window = Open ()) {
				Assert.Equal ("Updates (1)", Gui.Find<TabControl> (window, t => true).TabPages ["updates"].Text);
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Update all"), text => {
					Assert.Contains ("Base tools 2.0", text);
					Assert.Contains ("need to be uninstalled:</b><br><br>Base tools 1.0", text);
					return "Install";
				});
			}
			Assert.Equal ("2.0", app.OpenRegistry ().GetAddin ("Demo.Base").Version);
		}
		
		[Fact]
		public void CancelConfirmedAfterTheJobEndedIsHarmless ()
		{
			// The update of the repositories that the installer starts waits for the gate, so the
			// job ends while the question whether to cancel it is open.
			var gate = new System.Threading.ManualResetEvent (false);
			string url;
			// The repository registered by MakeRepository is removed, leaving the gated http
			// server as the only source.
			app.Ok ("rep-remove", "0");
			using (TestApp.Serve (app.RepoDir, out url, gate)) {
				app.Ok ("rep-add", url);
				Exception error = null;
				bool asked = false;
				CheckInstalled (dialog => {
					Button cancel = Gui.Find<Button> (dialog, b => b.Name == "buttonCancel");
					Form question = Application.OpenForms.Cast<Form> ().FirstOrDefault (f => f.Visible && f.GetType ().Name == "MessageBoxForm");
					if (!asked && cancel.Visible && cancel.Enabled) {
						asked = true;
						// BeginInvoke posts the click so the tick handler returns at once; an
						// exception thrown by the click is kept in error instead of escaping the
						// message loop.
						dialog.BeginInvoke ((Action) (() => {
							try {
								cancel.PerformClick ();
							} catch (Exception ex) {
								error = ex;
							}
						}));
					} else if (question != null) {
						gate.Set ();
						// The InstallDialog field "running" is read by reflection, and Yes is
						// clicked only once it is false, so the cancel is confirmed after the job
						// has ended.
						if (!(bool) typeof (InstallDialog).GetField ("running", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (dialog))
							Gui.Find<Button> (question, b => b.Text == "Yes").PerformClick ();
					} else if (asked)
						ClickOk (dialog);
				});
				// Confirming the cancel of a finished job must not throw.
				Assert.Null (error);
			}
		}
		
		[Fact]
		public void InstallFromFileGoesThroughTheDialog ()
		{
			using (Form window = Open ()) {
				// InstallFromFiles opens the dialog directly, so this test has its own timer, and
				// the shown check makes it read the label and click OK only once.
				var timer = new Timer { Interval = 50 };
				string shown = null;
				timer.Tick += (s, e) => {
					InstallDialog dialog = Application.OpenForms.OfType<InstallDialog> ().FirstOrDefault (d => d.Visible);
					if (dialog != null && shown == null) {
						shown = Gui.Find<Control> (dialog, c => c.Name == "labelInfo").Text;
						Gui.Find<Button> (dialog, b => b.Name == "buttonOk").PerformClick ();
					}
				};
				timer.Start ();
				((AddinManagerDialog) window).InstallFromFiles (new [] { Path.Combine (app.RepoDir, "Demo.Base_1.0.mpack") });
				timer.Dispose ();
				Assert.Contains ("Base tools 1.0", shown);
			}
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Base"));
		}
		
		[Fact]
		public void MissingDependencyShowsTheConflictAndKeepsOkDisabled ()
		{
			// Orphan depends on Demo.Missing, which no repository offers.
			app.Ok ("pack", app.WriteAddin ("Orphan", "1.0", "Missing"), "-d:" + app.RepoDir);
			app.Ok ("rep-build", app.RepoDir);
			app.Ok ("rep-update");
			using (Form window = Open ()) {
				Gui.Select (window, "gallery", "Orphan tools");
				Gui.ClickAndAnswer (Gui.ButtonOf (window, "Install"), text => {
					Assert.Contains ("dependency conflicts", text);
					Assert.Contains ("Demo.Missing,1.0", text);
					InstallDialog dialog = Application.OpenForms.OfType<InstallDialog> ().Single ();
					// With an unresolved dependency the OK button stays disabled, and answering
					// Cancel leaves Orphan uninstalled.
					Assert.False (Gui.Find<Button> (dialog, b => b.Name == "buttonOk").Enabled);
					return "Cancel";
				});
			}
			Assert.Null (app.OpenRegistry ().GetAddin ("Demo.Orphan"));
		}
		
		[Fact]
		public void AddinInstallerFindsAndInstallsAMissingAddin ()
		{
			// ClickOk is retried on every tick until the dialog's OK button is enabled.
			CheckInstalled (ClickOk);
			Assert.NotNull (app.OpenRegistry ().GetAddin ("Demo.Ext"));
		}
	}
}
