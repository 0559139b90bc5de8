/*
 * Lets the user type or browse for a local add-in repository and tells the host whether the entry
 * names one. Each edit of the text box runs a validity check and passes the result to Host.Admit.
 * The Browse button fills the box with the chosen folder plus main.mrep. ConnectionSettings
 * converts between the box's text and a connection address in both directions. The provider class
 * at the end exposes this control through a generic base provider.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Mono.Addins.Setup;
using Mono.Addins.Setup.Gui;
using Mono.Addins.Setup.Properties;

namespace Mono.Addins.Gui.WinForms
{
	public class LocalRepoConnectionView: UserControl, IRepoConnectionView
	{
		/// <summary>
		/// Static, so every instance shares it: a folder picked while the entry was empty becomes
		/// the start folder for later browses in any view.
		/// </summary>
		private static string lastFolder;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.TextBox pathEntry;
		private System.Windows.Forms.Button browseButton;
		private IHostRepoConnectionView host;
		public LocalRepoConnectionView ()
		{
			this.InitializeComponent ();
			// Runs after InitializeComponent, so these resource strings replace the literal texts
			// set there.
			pathLabel.Text = Mono.Addins.Setup.Properties.GuiResources.Path;
			browseButton.Text = Mono.Addins.Setup.Properties.GuiResources.Browse;
		}
		public IHostRepoConnectionView Host {
			get {
				return host;
			}
			set {
				host = value;
			}
		}
		public Mono.Addins.Setup.ConnectionSettings ConnectionSettings {
			get {
				// The address is the raw text of the box, with no conversion to a URI here.
				return new Mono.Addins.Setup.ConnectionSettings.Builder ().Address (pathEntry.Text).Build ();
			}
			set {
				pathEntry.Text = ((value == null) ? string.Empty : new System.Uri (value.Address).LocalPath);
			}
		}
		private void OnBrowseClick (object sender, System.EventArgs e)
		{
			// The working directory is saved here and restored after the dialog closes, so
			// browsing leaves the process's current directory as it was.
			string previousDirectory = System.Environment.CurrentDirectory;
			using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog ()) {
				dialog.Description = Mono.Addins.Setup.Properties.GuiResources.SelectRepositoryFolder;
				bool isEmpty = string.IsNullOrEmpty (pathEntry.Text);
				string initialPath;
				if (!isEmpty) {
					// The entry normally names a main.mrep file, so browsing starts in that file's
					// folder; C:\repo\main.mrep starts in C:\repo.
					initialPath = System.IO.Path.GetDirectoryName (pathEntry.Text);
				} else {
					initialPath = ((lastFolder == null) ? System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal) : lastFolder);
				}
				dialog.SelectedPath = initialPath;
				System.Windows.Forms.DialogResult result = dialog.ShowDialog (this);
				// With an empty entry, the chosen folder is where the next browse starts.
				if (isEmpty && result == System.Windows.Forms.DialogResult.OK) {
					lastFolder = dialog.SelectedPath;
				}
				System.Environment.CurrentDirectory = previousDirectory;
				if (result == System.Windows.Forms.DialogResult.OK) {
					// The chosen folder becomes a path to its main.mrep, so C:\repo turns into
					// C:\repo\main.mrep. A cancelled dialog leaves the entry unchanged.
					pathEntry.Text = System.IO.Path.Combine (dialog.SelectedPath, "main.mrep");
				}
			}
		}
		private void OnPathChanged (object sender, System.EventArgs e)
		{
			System.Uri uri;
			// Text that does not parse as an absolute URI, such as a relative path, is rejected.
			if (System.Uri.TryCreate (pathEntry.Text, System.UriKind.Absolute, out uri)) {
				string localPath = uri.LocalPath;
				// The path is accepted when it is either a folder containing main.mrep or an
				// existing file whose extension is exactly .mrep. The extension comparison is
				// case-sensitive, so .MREP does not match.
				Host.Admit (!string.IsNullOrEmpty (localPath) && ((System.IO.Directory.Exists (localPath) && System.IO.File.Exists (System.IO.Path.Combine (localPath, "main.mrep"))) || (System.IO.File.Exists (localPath) && System.IO.Path.GetExtension (localPath) == ".mrep")));
			} else {
				Host.Admit (false);
			}
		}
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
		private void InitializeComponent ()
		{
			tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel ();
			pathLabel = new System.Windows.Forms.Label ();
			pathEntry = new System.Windows.Forms.TextBox ();
			browseButton = new System.Windows.Forms.Button ();
			tableLayoutPanel.SuspendLayout ();
			this.SuspendLayout ();
			// tableLayoutPanel1
			tableLayoutPanel.AutoSize = true;
			tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			// Three columns: the label and the button size to their content, and the entry takes
			// all the remaining width.
			tableLayoutPanel.ColumnCount = 3;
			tableLayoutPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			tableLayoutPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100f));
			tableLayoutPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			tableLayoutPanel.Controls.Add (pathLabel, 0, 0);
			tableLayoutPanel.Controls.Add (pathEntry, 1, 0);
			tableLayoutPanel.Controls.Add (browseButton, 2, 0);
			tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			tableLayoutPanel.Location = new System.Drawing.Point (0, 0);
			tableLayoutPanel.Name = "tableLayoutPanel1";
			tableLayoutPanel.RowCount = 1;
			tableLayoutPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 100f));
			tableLayoutPanel.Size = new System.Drawing.Size (550, 29);
			tableLayoutPanel.TabIndex = 0;
			// label1
			pathLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			pathLabel.AutoSize = true;
			pathLabel.Location = new System.Drawing.Point (3, 8);
			pathLabel.Name = "label1";
			pathLabel.Size = new System.Drawing.Size (32, 13);
			pathLabel.TabIndex = 0;
			pathLabel.Text = "Path:";
			pathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// pathEntry
			pathEntry.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			pathEntry.Location = new System.Drawing.Point (41, 4);
			pathEntry.Name = "pathEntry";
			pathEntry.Size = new System.Drawing.Size (425, 20);
			pathEntry.TabIndex = 1;
			pathEntry.TextChanged += new System.EventHandler (this.OnPathChanged);
			// buttonBrowse
			browseButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			browseButton.AutoSize = true;
			browseButton.Location = new System.Drawing.Point (472, 3);
			browseButton.Name = "buttonBrowse";
			browseButton.Size = new System.Drawing.Size (75, 23);
			browseButton.TabIndex = 2;
			browseButton.Text = "Browse...";
			browseButton.UseVisualStyleBackColor = true;
			browseButton.Click += new System.EventHandler (this.OnBrowseClick);
			// LocalRepoConnectionView
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add (tableLayoutPanel);
			// Keeps the control at least 550 pixels wide.
			this.MinimumSize = new System.Drawing.Size (550, 0);
			this.Name = "LocalRepoConnectionView";
			this.Size = new System.Drawing.Size (550, 29);
			tableLayoutPanel.ResumeLayout (false);
			tableLayoutPanel.PerformLayout ();
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
	}
	/// <summary>
	/// Adds no members; its behaviour comes from the generic base provider built on
	/// LocalRepoConnectionView and from the interfaces it declares.
	/// </summary>
	public class LocalRepoConnectionViewProvider: Mono.Addins.Setup.Gui.BaseLocalRepoConnectionViewProvider<LocalRepoConnectionView>, IWinFormsRepoConnectionViewProvider, Mono.Addins.Setup.Gui.IRepoConnectionViewProvider
	{
		public LocalRepoConnectionViewProvider ()
		{
		}
	}
}
