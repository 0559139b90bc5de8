/*
 * Shows a summary of an add-in job as HTML text and runs the job when OK is pressed. A caller
 * first picks the job with LoadRepositories, LoadPackages, PrepareUninstall,
 * PrepareScheduledUninstall or PrepareEnableDisable; each sets operation and fills labelInfo.
 * RunOperation then shows the progress area, hands the matching task to an OperationRunner through
 * Services.RunAndWait, and replaces the summary with any errors or warnings, while closeResult
 * decides what the next OK press does. If requested packages are missing, OnShown starts a
 * repository update and LoadPackages is repeated on the deduplicated request list.
 */
namespace App.Hierarchy
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using System.Web;
	using System.Windows.Forms;

	using App.Core;
	using App.Settings2;
	using Mono.Addins;
	using Mono.Addins.Setup;
	using API = Mono.Addins;
	using Mono.Addins.Setup.Properties;
	using Mono.Addins.Gui.WinForms;

	internal class InstallDialog : BaseDialog
	{
		/// <summary>
		/// Height in pixels above which the info area stops growing and scrolls instead.
		/// </summary>
		const int MaxInfoHeight = 350;

		enum Operation
		{
			None = 0,
			Install = 1,
			Uninstall = 2,
			UninstallScheduled = 3,
			Enable = 4,
			Disable = 5,
			Update = 6
		}

		/// <summary>
		/// Set by the Load and Prepare methods; RunOperation and OnCancelClicked branch on it, and
		/// None makes RunOperation do nothing.
		/// </summary>
		Operation operation = Operation.None;
		/// <summary>
		/// None makes OK run the operation; any other value makes OK close the dialog with that
		/// result.
		/// </summary>
		DialogResult closeResult;
		SetupService service;
		/// <summary>
		/// Exists only while RunOperation's job runs; the task methods and OnCancelClicked use it,
		/// and it is disposed and set to null afterwards.
		/// </summary>
		ProgressReporter progressStatus;
		PackageCollection packages;
		/// <summary>
		/// A deferred LINQ selection over the array given to PrepareUninstall, so the ids are read
		/// from its entries only when UninstallAddins runs.
		/// </summary>
		IEnumerable<string> uninstallIds;
		IEnumerable<API.Addin> toggledAddins;
		/// <summary>
		/// Set once the repository update has run; LoadPackages then reports missing packages as
		/// not found instead of as to be searched.
		/// </summary>
		bool repositoriesUpdated;
		/// <summary>
		/// The deduplicated request, kept so LoadPackages can repeat it after the update.
		/// </summary>
		string[] requestedPackages;
		/// <summary>
		/// True from just before RunAndWait until OperationRunner.Run's finally block;
		/// OnCancelClicked uses it to choose between asking and closing.
		/// </summary>
		bool running = false;
		IContainer components = null;

		Label labelMessage;
		Panel panel1;
		HtmlLabel labelInfo;
		Button buttonCancel;
		Button buttonOk;
		FlowLayoutPanel actionAreaBox;
		Label actionAreaSeparator;
		TableLayoutPanel progressBox;
		ProgressBar mainProgressBar;
		StatusLabel globalProgressLabel;
		Label progressSeparator;

		/// <summary>
		/// With no owner, the dialog is centred on the screen and keeps its own icon.
		/// </summary>
		public InstallDialog (Form parent, string title, SetupService service)
		{
			InitializeComponent ();

			buttonCancel.Text = GuiResources.Cancel;
			buttonOk.Text = GuiResources.Install;

			if (parent == null)
				StartPosition = FormStartPosition.CenterScreen;

			// Hides labelMessage, so it adds no height.
			MessageText = string.Empty;
			this.Text = title;
			Owner = parent;

			if (parent != null)
				Services.SetIcon (this, parent.Icon);

			this.service = service;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;

			labelInfo.BackColor = SystemColors.Control;
			globalProgressLabel.BackColor = SystemColors.Control;
            // The progress area appears only while a job runs, so this AdjustSize leaves its
            // height out.
            progressBox.Visible = false;

            AdjustSize ();
        }

		/// <summary>
		/// Null shows the default required-extensions text, empty hides the label, anything else is
		/// shown as given; every set resizes the dialog.
		/// </summary>
		public string MessageText
		{
			get
			{
				return labelMessage.Text;
			}
			set
			{
				if (value != null)
				{
					if (value != string.Empty)
					{
						labelMessage.Visible = true;
						labelMessage.Text = value;
					}
					else
					{
						labelMessage.Visible = false;
					}
				}
				else
				{
					labelMessage.Visible = true;
					labelMessage.Text = GuiResources.AdditionalExtensionsAreRequired;
				}

				AdjustSize ();
			}
		}

		/// <summary>
		/// Installs the packages from the given repository entries; FillSummaryInstall enables OK
		/// only if their dependencies resolve.
		/// </summary>
		public void LoadRepositories (API.Setup.AddinRepositoryEntry[] repo)
		{
			operation = Operation.Install;
			packages = PackageCollection.FromRepositories (repo, service);
			FillSummaryInstall ();
		}

		public bool LoadPackages (string[] addins)
		{
			// HashSet.Add returns false on repeats, so only first occurrences pass, in order: [a,
			// b, a] becomes [a, b].
			var uniqueAddins = new System.Collections.Generic.HashSet<string> ();
			requestedPackages = addins.Where (uniqueAddins.Add).ToArray ();

			packages = new PackageCollection ();
			List<string> notFounds = null;
			foreach (var i in requestedPackages) {
				// A null from Package.From counts the id as not found.
				Package p = Package.From (i, service);
				if (p == null) {
					if (notFounds == null)
						notFounds = new List<string> ();
					notFounds.Add (i);
				} else
					packages.Add (p);
			}
			// Any missing id turns the whole request into a repository update and drops the found
			// packages, so nothing is installed in part.
			if (notFounds != null && notFounds.Any ()) {
				operation = Operation.Update;
				packages.Clear ();

				var sb = new StringBuilder ();
				if (!repositoriesUpdated) {
					sb.Append ("<b>");
					sb.Append (GuiResources.FollowingPackagesWillBeSearched);
					sb.Append ("</b>\n");
					sb.Append ("\n");
				} else {
					sb.Append ("<b><span style=\"color: red\">");
					sb.Append (GuiResources.FollowingPackagesNotFound);
					sb.Append ("</span></b>\n");
					sb.Append ("\n");
				}
				foreach (var n in notFounds) {
					sb.Append (n);
					sb.Append ("\n");
				}
				// While the update is pending OK is disabled and closeResult is None, since
				// OnShown starts the update; once it has run, OK is enabled and closes the dialog
				// as Cancel.
				closeResult = repositoriesUpdated ? DialogResult.Cancel : DialogResult.None;
				buttonOk.Enabled = repositoriesUpdated;
				SetInfoText (sb.ToString ());
			} else {
				operation = Operation.Install;
				FillSummaryInstall ();
			}
			// False only when ids are still missing after the update: a first pass with a missing
			// id returns true (Update), a second pass still missing returns false, and a full
			// match returns true (Install).
			return operation != Operation.Update || !repositoriesUpdated;
		}

		/// <summary>
		/// Lists resolution errors and warnings and the packages, and only when non-empty the
		/// add-ins to remove and the unresolved dependencies; OK is enabled only if resolution
		/// succeeded.
		/// </summary>
		void FillSummaryInstall ()
		{
			PackageCollection toUninstall;
			API.Description.DependencyCollection criticalBrokenDeps;

			var sb = new StringBuilder ();

			bool resolved;
			using (var l = new ProgressReporter ())
			{
				// The temporary ProgressReporter only collects resolution messages. Its GetErrors()
				// and GetWarnings() lists are the ones OperationRunner reads as errors and warnings.
				resolved = service.ResolveDependencies (l, packages, out toUninstall, out criticalBrokenDeps);

				if (!resolved)
				{
					sb.Append ("<b><span style=\"color: red\">");
					sb.Append (GuiResources.CantBeInstalledBecauseDependencyConflicts);
					sb.Append ("</span></b>\n");
					foreach (var m in l.GetErrors ())
					{
						sb.Append ("<b><span style=\"color: red\">" + m + "</span></b>\n");
					}
					sb.Append ("\n");
				}

				// Warnings are shown even when resolution succeeded.
				if (l.GetWarnings ().Count != 0)
				{
					foreach (var m in l.GetWarnings ())
					{
						sb.Append ("<b><span style=\"color: red\">" + m + "</span></b>\n");
					}
					sb.Append ("\n");
				}
			}

			sb.Append ("<b>");
			sb.Append (GuiResources.FollowingPackagesWillBeInstalled);
			sb.Append ("</b>\n");
			sb.Append ("\n");
			foreach (Package p in packages)
			{
				sb.Append (p.Name);
				sb.Append ("\n");
			}

			sb.Append ("\n");

			if (toUninstall.Count > 0)
			{
				sb.Append ("<b>");
				sb.Append (GuiResources.FollowingAddinsNeedToBeUninstalled);
				sb.Append ("</b>\n");
				sb.Append ("\n");
				foreach (Package p in toUninstall)
				{
					sb.Append (p.Name + "\n");
				}

				sb.Append ("\n");
			}

			if (criticalBrokenDeps.Count > 0)
			{
				sb.Append ("<b>");
				sb.Append (GuiResources.FollowingDependenciesCouldNotBeResolved);
				sb.Append ("</b>\n");
				sb.Append ("\n");
				foreach (API.Description.Dependency dep in criticalBrokenDeps)
				{
					sb.Append (dep.Name + "\n");
				}
				sb.Append ("\n");
			}

			buttonOk.Enabled = resolved;
			SetInfoText (sb.ToString ());
		}

		protected override void OnShown (EventArgs e)
		{
			base.OnShown (e);

			// OK is disabled while an update is pending, so the search has to start here without a
			// click.
			if (operation == Operation.Update)
			{
				// Update all repositories
				RunOperation ();
			}
		}

		public void PrepareUninstall (API.Addin[] addins)
		{
			operation = Operation.Uninstall;
			buttonOk.Text = GuiResources.Uninstall;

			// Evaluated lazily over this same array, so ids come from its entries when the job
			// runs.
			uninstallIds = addins.Select (GetAddinId);

			FillSummaryUninstall (addins);

			return;
		}

		void FillSummaryUninstall (API.Addin[] addins)
		{
			var toUninstall = new System.Collections.Generic.HashSet<API.Addin> ();
			var sb = new StringBuilder ();

			sb.Append ("<b>");
			sb.Append (GuiResources.FollowingAddinsWillBeUninstalled);
			sb.Append ("</b>\n");
			sb.Append ("\n");
			foreach (var a in addins)
			{
				sb.Append (a.GetFullName () + "\n");
				// Dependents of every chosen add-in go into one set, so an add-in several of them
				// share is listed once.
				toUninstall.UnionWith (service.GetDependentAddins (a.Id, true));
			}

			// Don't list dependant add-ins already being uninstalled

			toUninstall.ExceptWith (addins);

			if (toUninstall.Count > 0)
			{
				sb.Append ("\n<b>");
				sb.Append (GuiResources.OtherAddinsDependOnPreviousWillAlsoBeUninstalled);
				sb.Append ("</b>\n");
				sb.Append ("\n");
				foreach (API.Addin a in toUninstall)
				{
					sb.Append (a.GetFullName () + "\n");
				}
			}

			SetInfoText (sb.ToString ());
		}

		public void PrepareScheduledUninstall ()
		{
			operation = Operation.UninstallScheduled;
			buttonOk.Text = GuiResources.Uninstall;
			FillSummaryScheduledUninstall ();

			return;
		}

		/// <summary>
		/// Lists each id from the registry's pending uninstalls by full name and gathers their
		/// dependents the same way FillSummaryUninstall does.
		/// </summary>
		void FillSummaryScheduledUninstall ()
		{
			var toUninstall = new System.Collections.Generic.HashSet<API.Addin> ();
			var sb = new StringBuilder ();

			sb.Append ("<b>");
			sb.Append (GuiResources.FollowingAddinsWereScheduledForUninstall);
			sb.Append ("</b>\n");
			sb.Append ("\n");

			foreach (string s in service.Registry.GetPendingUninstalls ())
			{
				sb.Append (service.Registry.GetAddin (s, true, true).GetFullName () + "\n");
				toUninstall.UnionWith (service.GetDependentAddins (s, true));
			}

			if (toUninstall.Count > 0)
			{
				sb.Append ("\n<b>");
				sb.Append (GuiResources.OtherAddinsDependOnPreviousWillAlsoBeUninstalled);
				sb.Append ("</b>\n");
				sb.Append ("\n");
				foreach (API.Addin a in toUninstall)
				{
					sb.Append (a.GetFullName () + "\n");
				}
			}

			SetInfoText (sb.ToString ());

			return;
		}

		/// <summary>
		/// depAddins are only listed; RunOperation toggles only addins, the ones kept in
		/// toggledAddins.
		/// </summary>
		public void PrepareEnableDisable (bool enable, API.Addin[] addins, API.Addin[] depAddins)
		{
			operation = enable ? Operation.Enable : Operation.Disable;
			buttonOk.Text = enable ? GuiResources.Enable : GuiResources.Disable;
			toggledAddins = addins;
			FillSummaryEnableDisable (depAddins);
		}

		void FillSummaryEnableDisable (API.Addin[] depAddins)
		{
			bool enable = (operation == Operation.Enable);
			var sb = new StringBuilder ();

			sb.Append ("<b>");
			sb.Append (enable ? GuiResources.FollowingAddinsWillBeEnabled : GuiResources.FollowingAddinsWillBeDisabled);
			sb.Append ("</b>\n");
			sb.Append ("\n");
			foreach (string t in toggledAddins.Select (GetAddinFullName))
			{
				sb.Append (t + "\n");
			}

			if (depAddins.Any ())
			{
				sb.Append ("\n<b>");
				sb.Append (enable ? GuiResources.OtherAddinsDependOnPreviousWillAlsoBeEnabled : GuiResources.OtherAddinsDependOnPreviousWillAlsoBeDisabled);
				sb.Append ("</b>\n");
				sb.Append ("\n");
				foreach (API.Addin a in depAddins)
				{
					sb.Append (a.GetFullName () + "\n");
				}
			}

			SetInfoText (sb.ToString ());
		}

		/// <summary>
		/// Text goes through Services.FormatWordWrap first; labelInfo's TextChanged handler then
		/// resizes the dialog.
		/// </summary>
		void SetInfoText (string msg)
		{
			labelInfo.Text = Services.FormatWordWrap (msg);
		}

		void AdjustSize ()
		{
			// The rounded height of labelInfo.A() decides scrolling: 500 gives a 350 area with
			// scrolling, and 200 gives a 200 area.
			int editHeight = Size.Round (labelInfo.A ()).Height;
			labelInfo.AutoScroll = editHeight > MaxInfoHeight;

			var w = ClientSize.Width;
			// Height is the sum of the visible parts. With designer sizes, no message, a 200 info
			// area and no progress area it is 0 + 20 padding + 200 + 0 + 2 + 29 = 251. Width is
			// kept.
			var h = (labelMessage.Visible ? labelMessage.Height : 0) + panel1.Padding.Vertical + (labelInfo.AutoScroll ? MaxInfoHeight : editHeight) + (progressBox.Visible ? progressBox.Height : 0) + actionAreaSeparator.Height + actionAreaBox.Height;

			ClientSize = new Size (w, h);
		}

		void OnOkClicked (object sender, EventArgs e)
		{
			// A non-None closeResult, set after a job reported problems or when packages stay
			// missing after the update, makes OK only close.
			if (closeResult != DialogResult.None)
				DialogResult = closeResult;
			else
				RunOperation ();
		}

		void OnCancelClicked (object sender, EventArgs e)
		{
			// While a job runs Cancel asks first; otherwise it closes the dialog as Cancel.
			if (running)
			{
				// Reporting pauses while the question is open and resumes in finally even if
				// asking throws; progressStatus.Cancel() is called only on a yes.
				progressStatus.SuspendReporting ();
				try
				{
					var job =
						operation == Operation.Update ? GuiResources.UpdateOperation :
						operation == Operation.Install ? GuiResources.InstallationOperation :
						operation == Operation.Uninstall || operation == Operation.UninstallScheduled ? GuiResources.UninstallationOperation : GuiResources.UnknownOperation;

					if (Services.AskQuestion (string.Format (GuiResources.AreYouSureWantToCancelOperation, job), this.Text))
						progressStatus.Cancel ();
				}
				finally
				{
					progressStatus.ResumeReporting ();
				}
			}
			else
				DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Wired to TextChanged of both labelInfo and globalProgressLabel, so progress messages
		/// also resize the dialog.
		/// </summary>
		void OnContentTextChanged (object sender, EventArgs e)
		{
			// This window is not being used as a form with client and non-client part, therefore we need
			// to update the window size if the contents change.
			AdjustSize ();
		}

		void RunOperation ()
		{
			if (operation == Operation.None)
				return;
			// Enabling or disabling needs no background job: each add-in in toggledAddins is
			// switched here and the dialog closes as OK.
			if (operation == Operation.Enable || operation == Operation.Disable)
			{
				bool enable = (operation == Operation.Enable);
				foreach (API.Addin ad in toggledAddins)
				{
					ad.Enabled = enable;
				}
				DialogResult = DialogResult.OK;
				return;
			}

			// OK stays disabled during the job, and Cancel becomes visible so the job can be asked
			// to stop.
			buttonOk.Enabled = false;
			buttonCancel.Visible = true;
			buttonCancel.Enabled = true;
			progressBox.Visible = true;

			AdjustSize ();

			Action task = null;
			string jobDesc = null;
			string successMessage = null;
			string failedMessage = null;

			if (operation == Operation.Update)
			{
				task = UpdateRepositories;
				jobDesc = GuiResources.UpdateRepositories;
				failedMessage = GuiResources.FailedToUpdateRepositories;
				successMessage = GuiResources.UpdateRepositoriesHasCompletedWithWarnings;
			}
			else if (operation == Operation.Install)
			{
				task = InstallPackages;
				jobDesc = GuiResources.InstallingAddins;
				failedMessage = GuiResources.InstallationFailed;
				successMessage = GuiResources.InstallationHasCompletedWithWarnings;
			}
			else if (operation == Operation.Uninstall)
			{
				task = UninstallAddins;
				jobDesc = GuiResources.UninstallingAddins;
				failedMessage = GuiResources.UninstallationFailed;
				successMessage = GuiResources.UninstallationHasCompletedWithWarnings;
			}
			else if (operation == Operation.UninstallScheduled)
			{
				task = UpdateRegistry;
				jobDesc = GuiResources.UninstallingAddins;
				failedMessage = GuiResources.UninstallationFailed;
				successMessage = GuiResources.UninstallationHasCompletedWithWarnings;
			}

			// The task methods read progressStatus, so it must exist before the runner starts.
			progressStatus = new ProgressReporter (globalProgressLabel, mainProgressBar, jobDesc);
			var runner = new OperationRunner ();
			runner.owner = this;
			runner.action = task;
			// Empty placeholders; Run's finally block replaces them with the reporter's lists.
			runner.warnings = new StringCollection ();
			runner.errors = new StringCollection ();
			running = true;

			Services.RunAndWait (runner.Run);

			// Released only here, after a Cancel question that was open when the job ended has
			// been answered.
			progressStatus.Dispose ();
			progressStatus = null;

			buttonCancel.Visible = false;
			buttonOk.Text = GuiResources.Close;

			// After an update the request is loaded again. If every id is now found, operation
			// becomes Install and a nested RunOperation installs and reports on its own, so this
			// call returns. If ids are still missing, the not-found list stays unless the update
			// reported errors, which then replace it below.
			if (operation == Operation.Update)
			{
				repositoriesUpdated = true;
				if (LoadPackages (requestedPackages))
					RunOperation ();

				// When packages are still missing, the errors of the update say why.
				if (operation != Operation.Update || runner.errors.Count == 0)
					return;
			}

			// A run with no errors and no warnings closes the dialog with OK at once.
			if (runner.errors.Count == 0 && runner.warnings.Count == 0)
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				string msg;

				// With only warnings, OK then closes as OK; with errors, warnings are not shown
				// and OK closes as Cancel.
				if (runner.errors.Count == 0)
				{
					msg = "<b>" + successMessage + "</b>\n\n";
					// Messages are HTML-encoded because labelInfo renders markup, so "<x>" is
					// shown literally rather than read as a tag.
					foreach (string s in runner.warnings)
						msg += HttpUtility.HtmlEncode (s) + "\n";

					closeResult = DialogResult.OK;
				}
				else
				{
					msg = "<span style=\"color: red\"><b>" + failedMessage + "</b></span>\n\n";
					foreach (string s in runner.errors)
						msg += HttpUtility.HtmlEncode (s) + "\n";
					closeResult = DialogResult.Cancel;
					buttonCancel.Text = GuiResources.Close;
				}

				buttonOk.Enabled = true;

				SetInfoText (msg);
			}
		}

		/// <summary>
		/// The task methods run inside OperationRunner.Run and use progressStatus, which exists
		/// only during RunOperation's job.
		/// </summary>
		void InstallPackages()
		{
			service.Install (progressStatus, packages);
		}

		void UninstallAddins()
		{
			service.Uninstall (progressStatus, uninstallIds);
		}

		void UpdateRegistry()
		{
			service.Registry.Update (progressStatus, null);
		}

		void UpdateRepositories()
		{
			service.Repositories.UpdateAllRepositories (progressStatus);
		}

		static string GetAddinId (API.Addin addin)
		{
			return addin.Id;
		}

		static string GetAddinFullName (API.Addin addin)
		{
			return addin.GetFullName ();
		}

		/// <summary>
		/// Carries one task and the owner dialog; after Run, warnings and errors hold the
		/// reporter's lists for RunOperation to read.
		/// </summary>
		sealed class OperationRunner
		{
			public Action action;
			public StringCollection warnings;
			public StringCollection errors;
			public InstallDialog owner;

			public void Run ()
			{
				try
				{
					action ();
				}
				catch (Exception e)
				{
					// An exception is added to the GetErrors() list, so it is reported like any
					// other error.
					owner.progressStatus.GetErrors ().Add (e.Message);
				}
				finally
				{
					// Cleared in finally, so running is false even when the task threw.
					owner.running = false;
					warnings = owner.progressStatus.GetWarnings ();
					errors = owner.progressStatus.GetErrors ();
				}
			}
		}

		#region IDisposable utilities

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#endregion

		void InitializeComponent ()
		{
			this.labelMessage = new Label ();
			this.panel1 = new Panel ();
			this.labelInfo = new HtmlLabel ();
			this.buttonCancel = new Button ();
			this.buttonOk = new Button ();
			this.actionAreaBox = new FlowLayoutPanel ();
			this.actionAreaSeparator = new Label ();
			this.progressBox = new TableLayoutPanel ();
			this.mainProgressBar = new ProgressBar ();
			this.globalProgressLabel = new StatusLabel ();
			this.progressSeparator = new Label ();
			this.panel1.SuspendLayout ();
			this.actionAreaBox.SuspendLayout ();
			this.progressBox.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.Dock = DockStyle.Top;
			this.labelMessage.Location = new Point (0, 0);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Padding = new Padding (10, 5, 10, 5);
			this.labelMessage.Size = new Size (92, 23);
			this.labelMessage.TabIndex = 11;
			this.labelMessage.Text = "labelMessage";
			// 
			// panel1
			// 
			this.panel1.Controls.Add (this.labelInfo);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point (0, 23);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new Padding (10);
			this.panel1.Size = new Size (478, 178);
			this.panel1.TabIndex = 14;
			// 
			// labelInfo
			// 
			this.labelInfo.Zx = null;
			this.labelInfo.Dock = DockStyle.Fill;
			this.labelInfo.Location = new Point (10, 10);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new Size (458, 158);
			this.labelInfo.TabIndex = 8;
			this.labelInfo.Text = "labelInfo";
			this.labelInfo.TextChanged += new EventHandler (this.OnContentTextChanged);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new Point (319, 3);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size (75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler (this.OnCancelClicked);
			// 
			// buttonOk
			// 
			this.buttonOk.Location = new Point (400, 3);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new Size (75, 23);
			this.buttonOk.TabIndex = 0;
			this.buttonOk.Text = "Install";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new EventHandler (this.OnOkClicked);
			// 
			// actionAreaBox
			// 
			this.actionAreaBox.Controls.Add (this.buttonOk);
			this.actionAreaBox.Controls.Add (this.buttonCancel);
			this.actionAreaBox.Dock = DockStyle.Bottom;
			// Right to left puts buttonOk, added first, at the right edge with buttonCancel to its
			// left.
			this.actionAreaBox.FlowDirection = FlowDirection.RightToLeft;
			this.actionAreaBox.Location = new Point (0, 172);
			this.actionAreaBox.Name = "actionAreaBox";
			this.actionAreaBox.Size = new Size (478, 29);
			this.actionAreaBox.TabIndex = 17;
			// 
			// actionAreaSeparator
			// 
			this.actionAreaSeparator.BorderStyle = BorderStyle.Fixed3D;
			this.actionAreaSeparator.Dock = DockStyle.Bottom;
			this.actionAreaSeparator.Location = new Point (0, 170);
			this.actionAreaSeparator.Name = "actionAreaSeparator";
			this.actionAreaSeparator.Size = new Size (478, 2);
			this.actionAreaSeparator.TabIndex = 19;
			// 
			// progressBox
			// 
			this.progressBox.AutoSize = true;
			this.progressBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.progressBox.ColumnCount = 1;
			this.progressBox.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 100F));
			// Rows run separator, status label, then progress bar from top to bottom.
			this.progressBox.Controls.Add (this.mainProgressBar, 0, 2);
			this.progressBox.Controls.Add (this.globalProgressLabel, 0, 1);
			this.progressBox.Controls.Add (this.progressSeparator, 0, 0);
			this.progressBox.Dock = DockStyle.Bottom;
			this.progressBox.Location = new Point (0, 122);
			this.progressBox.Name = "progressBox";
			this.progressBox.RowCount = 3;
			this.progressBox.RowStyles.Add (new RowStyle (SizeType.Absolute, 2F));
			this.progressBox.RowStyles.Add (new RowStyle (SizeType.Percent, 100F));
			this.progressBox.RowStyles.Add (new RowStyle ());
			this.progressBox.RowStyles.Add (new RowStyle (SizeType.Absolute, 20F));
			this.progressBox.Size = new Size (478, 48);
			this.progressBox.TabIndex = 20;
			// 
			// mainProgressBar
			// 
			this.mainProgressBar.Dock = DockStyle.Fill;
			this.mainProgressBar.Location = new Point (3, 25);
			this.mainProgressBar.Name = "mainProgressBar";
			this.mainProgressBar.Size = new Size (472, 20);
			this.mainProgressBar.TabIndex = 0;
			// 
			// globalProgressLabel
			// 
			this.globalProgressLabel.AutoSize = false;
			this.globalProgressLabel.Zn = true;
			this.globalProgressLabel.Zm = null;
			this.globalProgressLabel.Location = new Point (10, 12);
			this.globalProgressLabel.Margin = new Padding (10);
			this.globalProgressLabel.Name = "globalProgressLabel";
			this.globalProgressLabel.Size = new Size (458, 0);
			this.globalProgressLabel.TabIndex = 1;
			this.globalProgressLabel.Text = null;
			this.globalProgressLabel.TextChanged += new EventHandler (this.OnContentTextChanged);
			// 
			// progressSeparator
			// 
			this.progressSeparator.BorderStyle = BorderStyle.Fixed3D;
			this.progressSeparator.Dock = DockStyle.Fill;
			this.progressSeparator.Location = new Point (3, 0);
			this.progressSeparator.Name = "progressSeparator";
			this.progressSeparator.Size = new Size (472, 2);
			this.progressSeparator.TabIndex = 2;
			// 
			// InstallDialog
			// 
			this.AutoScaleDimensions = new SizeF (6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size (478, 201);
			this.Controls.Add (this.progressBox);
			this.Controls.Add (this.actionAreaSeparator);
			this.Controls.Add (this.actionAreaBox);
			this.Controls.Add (this.panel1);
			this.Controls.Add (this.labelMessage);
			this.Name = "InstallDialog";
			this.Text = "InstallDialog";
			this.panel1.ResumeLayout (false);
			this.actionAreaBox.ResumeLayout (false);
			this.progressBox.ResumeLayout (false);
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
	}
}
