/*
 * Collects the progress of an add-in setup operation without owning a window. Descriptions and
 * progress values go to an optional status label and progress bar, each update running on that
 * control's thread. Info, warning and error texts are kept in three de-duplicated lists that
 * callers read back afterwards. Cancellation and reporting suspension are handed to one
 * ProgressStatusListenerHelper, created in each constructor and released by Dispose.
 */
using App.Core;
using App.Hierarchy;
using Mono.Addins.Setup.Gui;
using System;
using Mono.Addins.Setup.Properties;
using System.Collections.Specialized;
using Mono.Addins.Setup;
using System.Windows.Forms;

namespace App.Core
{
	internal class ProgressReporter: Mono.Addins.IProgressStatusListener, System.ICloneable, System.IDisposable
	{
		/// <summary>
		/// Both controls stay null when the parameterless constructor is used, and SetDescription
		/// and SetProgress then show nothing.
		/// </summary>
		private global::App.Settings2.StatusLabel statusLabel;
		private System.Windows.Forms.ProgressBar progressBar;
		private string title;
		/// <summary>
		/// Starts at 1; the code here only stores and returns it.
		/// </summary>
		private int logLevel = 1;
		private Mono.Addins.Setup.ProgressStatusListenerHelper helper;
		private System.Collections.Specialized.StringCollection infoMessages = new System.Collections.Specialized.StringCollection ();
		private System.Collections.Specialized.StringCollection warnings = new System.Collections.Specialized.StringCollection ();
		private System.Collections.Specialized.StringCollection errors = new System.Collections.Specialized.StringCollection ();
		public ProgressReporter (global::App.Settings2.StatusLabel label, System.Windows.Forms.ProgressBar bar, string caption)
		{
			statusLabel = label;
			progressBar = bar;
			title = caption;
			helper = new Mono.Addins.Setup.ProgressStatusListenerHelper ();
		}
		/// <summary>
		/// A reporter without a label or bar: it only keeps the messages and the cancel state.
		/// </summary>
		public ProgressReporter ()
		{
			helper = new Mono.Addins.Setup.ProgressStatusListenerHelper ();
		}
		public void SetDescription (string description)
		{
			// The updater captures the text and this reporter so the callback can read them later
			// on the label's thread. Invoke waits until that thread has applied the change, so a
			// caller on a worker thread blocks briefly.
			ProgressReporter.DescriptionUpdater updater = new ProgressReporter.DescriptionUpdater ();
			updater.Description = description;
			updater.Owner = this;
			if (statusLabel != null) {
				statusLabel.Invoke (new System.Windows.Forms.MethodInvoker (updater.ApplyDescription));
			}
		}
		public void SetProgress (double progress)
		{
			ProgressReporter.ProgressUpdater updater = new ProgressReporter.ProgressUpdater ();
			updater.Value = progress;
			updater.Owner = this;
			if (progressBar != null) {
				progressBar.Invoke (new System.Windows.Forms.MethodInvoker (updater.ApplyProgress));
			}
		}
		public void ReportInfo (string message)
		{
			// Only the text is kept, and a message already in the list is not added again, so a
			// repeated report appears once.
			if (!infoMessages.Contains (message)) {
				infoMessages.Add (message);
			}
		}
		public void ReportWarning (string message)
		{
			if (!warnings.Contains (message)) {
				warnings.Add (message);
			}
		}
		public void ReportError (string message, System.Exception exception)
		{
			// The exception is not stored; only the message text goes into the error list,
			// de-duplicated like the other lists.
			if (!errors.Contains (message)) {
				errors.Add (message);
			}
		}
		public void SuspendReporting ()
		{
			helper.Suspend ();
		}
		public void ResumeReporting ()
		{
			helper.Resume ();
		}
		public bool IsCanceled {
			get {
				return helper.IsCanceled;
			}
		}
		/// <summary>
		/// Returns the live collection rather than a copy, so messages reported later appear in it
		/// and changes made by the caller alter the reporter's own lists.
		/// </summary>
		public System.Collections.Specialized.StringCollection GetInfoMessages ()
		{
			return infoMessages;
		}
		public System.Collections.Specialized.StringCollection GetWarnings ()
		{
			return warnings;
		}
		public System.Collections.Specialized.StringCollection GetErrors ()
		{
			return errors;
		}
		public void Cancel ()
		{
			helper.Cancel ();
		}
		public void DenyCancel ()
		{
			helper.DenyCancel ();
		}
		public int LogLevel {
			get {
				return logLevel;
			}
			set {
				logLevel = value;
			}
		}
		public bool HasNoErrors ()
		{
			// True until the first ReportError; warnings do not count.
			return errors.Count == 0;
		}
		public object Clone ()
		{
			// The clone shares the label, bar and title but gets a new helper and empty message
			// lists.
			return new ProgressReporter (statusLabel, progressBar, title);
		}
		public void Dispose ()
		{
			if (helper != null) {
				helper.Dispose ();
			}
		}
		private sealed class DescriptionUpdater
		{
			public ProgressReporter Owner;
			public string Description;
			public DescriptionUpdater ()
			{
			}
			public void ApplyDescription ()
			{
				// Title and description are HTML-encoded before they are placed in the markup, so
				// characters such as < or & are shown as text and not read as tags. The title is
				// bold on the first line and the description follows on the next.
				Owner.statusLabel.Text = Mono.Addins.Gui.WinForms.Services.FormatWordWrap (string.Format ("<b>{0}</b>\n{1}", System.Web.HttpUtility.HtmlEncode (Owner.title), System.Web.HttpUtility.HtmlEncode (Description)));
			}
		}
		private sealed class ProgressUpdater
		{
			public ProgressReporter Owner;
			public double Value;
			public ProgressUpdater ()
			{
			}
			public void ApplyProgress ()
			{
				// The fraction is scaled and truncated toward zero, so 0.456 becomes 45 and 1.0
				// becomes 100.
				Owner.progressBar.Value = (int)(Value * 100.0);
			}
		}
	}
}
