/*
 * Shows an add-in operation's progress in a form with a description label, a progress bar, a
 * collapsible details panel holding a text log, and a cancel button. Worker threads call the
 * listener methods. Each method packs its arguments into a small nested helper object and runs
 * that helper's method on the dialog's UI thread through Invoke before it touches a control.
 * Warnings and errors go into the same log with a prefix. An error also opens an error display and
 * sets the flag read by HasError. Cancellation is recorded on the UI thread, and DenyCancel
 * overrides it.
 */
using App.Core;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace App.Hierarchy
{
	internal partial class ProgressDialog: BaseDialog, Mono.Addins.IProgressStatusListener, System.ICloneable
	{
		private bool canceled;
		private bool cancelDenied;
		private bool hasError;
		private System.ComponentModel.IContainer components;
		private int logLevel = 1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label descriptionLabel;
		private Mono.Addins.Gui.WinForms.ExpandCollapsePanel detailsPanel;
		private System.Windows.Forms.TextBox logTextBox;
		private System.Windows.Forms.FlowLayoutPanel buttonPanel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label separatorLabel;
		public ProgressDialog (System.Windows.Forms.Form owner)
		{
			this.InitializeComponent ();
			Owner = owner;
			if (owner != null) {
				Services.SetIcon (this, owner.Icon);
			}
			this.Text = GuiResources.Progress;
			detailsPanel.Text = GuiResources.Details;
			cancelButton.Text = GuiResources.Cancel;
			detailsPanel.IsExpanded = false;
			detailsPanel.ExpandCollapse += new System.EventHandler<ExpandCollapseEventArgs> (this.OnExpandCollapse);
		}
		public bool IsCanceled {
			get {
				// A denied cancel wins: once DenyCancel has run, this stays false whether the user
				// pressed cancel before or after.
				return !cancelDenied && canceled;
			}
		}
		public int LogLevel {
			get {
				return logLevel;
			}
			set {
				logLevel = value;
			}
		}
		public bool HasError ()
		{
			return hasError;
		}
		public void SetDescription (string description)
		{
			ProgressDialog.LabelTextUpdater updater = new ProgressDialog.LabelTextUpdater ();
			updater.Text = description;
			updater.Owner = this;
			if (descriptionLabel != null) {
				descriptionLabel.Invoke (new System.Windows.Forms.MethodInvoker (updater.ApplyText));
			}
		}
		public void SetProgress (double progress)
		{
			ProgressDialog.ProgressBarUpdater updater = new ProgressDialog.ProgressBarUpdater ();
			updater.Value = progress;
			updater.Owner = this;
			if (progressBar != null) {
				progressBar.Invoke (new System.Windows.Forms.MethodInvoker (updater.ApplyProgress));
			}
		}
		public void ReportInfo (string message)
		{
			ProgressDialog.LogAppender appender = new ProgressDialog.LogAppender ();
			appender.Message = message;
			appender.Owner = this;
			if (logTextBox != null) {
				logTextBox.Invoke (new System.Windows.Forms.MethodInvoker (appender.AppendMessage));
			}
		}
		public void ReportWarning (string message)
		{
			// Warnings have no separate store; they go into the log with a prefix.
			ReportInfo ("Warning: " + message);
		}
		public void ReportError (string message, System.Exception exception)
		{
			ProgressDialog.ErrorDisplayer displayer = new ProgressDialog.ErrorDisplayer ();
			displayer.Message = message;
			displayer.Error = exception;
			displayer.Owner = this;
			// The message and, when present, the full exception text are logged before the error
			// display opens. The flag is set only after Invoke returns.
			ReportInfo ("Error: " + displayer.Message);
			if (displayer.Error != null) {
				ReportInfo (displayer.Error.ToString ());
			}
			this.Invoke (new System.Windows.Forms.MethodInvoker (displayer.ShowError));
			hasError = true;
		}
		public void Cancel ()
		{
			// MarkCanceled runs on the dialog's thread so the button can be disabled from the
			// thread that owns it.
			this.Invoke (new System.Windows.Forms.MethodInvoker (this.MarkCanceled));
		}
		public void DenyCancel ()
		{
			cancelDenied = true;
		}
		public object Clone ()
		{
			// Only the owner and the log level carry over; the copy starts uncanceled with an
			// empty log.
			ProgressDialog dialog = new ProgressDialog (Owner);
			dialog.logLevel = logLevel;
			return dialog;
		}
		private void OnCancelClicked (object sender, System.EventArgs e)
		{
			Cancel ();
		}
		private void OnExpandCollapse (object sender, ExpandCollapseEventArgs e)
		{
			// Expanding or collapsing the details panel resizes the window to fit the new panel
			// height.
			this.UpdateClientSize ();
		}
		private void OnLayoutChanged (object sender, System.EventArgs e)
		{
			this.UpdateClientSize ();
		}
		private void UpdateClientSize ()
		{
			// The height is the sum of the stacked parts, and the details panel counts only while
			// visible, at its expanded or collapsed height. Example: table 60, expanded details
			// 200, separator 2 and buttons 35 give 297. The width is left unchanged.
			ClientSize = new System.Drawing.Size (ClientSize.Width, tableLayoutPanel.Height + ((!detailsPanel.Visible) ? 0 : ((!detailsPanel.IsExpanded) ? detailsPanel.CollapsedHeight : detailsPanel.ExpandedHeight)) + separatorLabel.Height + buttonPanel.Height);
		}
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
		private void MarkCanceled ()
		{
			canceled = true;
			// Disabling the button stops a second click from calling Cancel again.
			cancelButton.Enabled = false;
		}
		private sealed class LabelTextUpdater
		{
			public ProgressDialog Owner;
			public string Text;
			public LabelTextUpdater ()
			{
			}
			public void ApplyText ()
			{
				Owner.descriptionLabel.Text = Text;
			}
		}
		private sealed class ProgressBarUpdater
		{
			public ProgressDialog Owner;
			public double Value;
			public ProgressBarUpdater ()
			{
			}
			public void ApplyProgress ()
			{
				Owner.progressBar.Value = (int)(Value * 100.0);
			}
		}
		private sealed class LogAppender
		{
			public ProgressDialog Owner;
			public string Message;
			public LogAppender ()
			{
			}
			public void AppendMessage ()
			{
				System.Windows.Forms.TextBox box = Owner.logTextBox;
				// Each message ends with a newline and the whole text is reassigned, so the box
				// grows by one line per report.
				box.Text = box.Text + Message + "\n";
			}
		}
		private sealed class ErrorDisplayer
		{
			public ProgressDialog Owner;
			public string Message;
			public System.Exception Error;
			public ErrorDisplayer ()
			{
			}
			public void ShowError ()
			{
				// Runs on the UI thread, with the dialog as owner of the error display.
				Services.ShowError (Error, Message, Owner, true);
			}
		}
	}
}
