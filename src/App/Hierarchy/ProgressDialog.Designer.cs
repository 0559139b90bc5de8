using Mono.Addins.Gui.WinForms;
using System.Drawing;
using System.Windows.Forms;

namespace App.Hierarchy
{
	internal partial class ProgressDialog
	{
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			this.tableLayoutPanel = new TableLayoutPanel ();
			this.descriptionLabel = new Label ();
			this.progressBar = new ProgressBar ();
			this.detailsPanel = new ExpandCollapsePanel ();
			this.logTextBox = new TextBox ();
			this.separatorLabel = new Label ();
			this.buttonPanel = new FlowLayoutPanel ();
			this.cancelButton = new Button ();
			this.tableLayoutPanel.SuspendLayout ();
			this.detailsPanel.SuspendLayout ();
			this.buttonPanel.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AutoSize = true;
			this.tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel.ColumnCount = 1;
			this.tableLayoutPanel.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add (this.descriptionLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add (this.progressBar, 0, 1);
			this.tableLayoutPanel.Dock = DockStyle.Top;
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.Padding = new Padding (8);
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add (new RowStyle (SizeType.AutoSize));
			this.tableLayoutPanel.RowStyles.Add (new RowStyle (SizeType.AutoSize));
			this.tableLayoutPanel.SizeChanged += new System.EventHandler (this.OnLayoutChanged);
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Dock = DockStyle.Fill;
			this.descriptionLabel.MinimumSize = new Size (0, 32);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.UseMnemonic = false;
			// 
			// progressBar
			// 
			this.progressBar.Dock = DockStyle.Fill;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size (400, 20);
			// 
			// detailsPanel
			// 
			this.detailsPanel.Controls.Add (this.logTextBox);
			this.detailsPanel.Dock = DockStyle.Top;
			this.detailsPanel.ExpandedHeight = 160;
			this.detailsPanel.Name = "detailsPanel";
			this.detailsPanel.Padding = new Padding (8, 0, 8, 8);
			// 
			// logTextBox
			// 
			this.logTextBox.Dock = DockStyle.Fill;
			this.logTextBox.Multiline = true;
			this.logTextBox.Name = "logTextBox";
			this.logTextBox.ReadOnly = true;
			this.logTextBox.ScrollBars = ScrollBars.Vertical;
			// 
			// separatorLabel
			// 
			this.separatorLabel.BorderStyle = BorderStyle.Fixed3D;
			this.separatorLabel.Dock = DockStyle.Top;
			this.separatorLabel.Name = "separatorLabel";
			this.separatorLabel.Size = new Size (450, 2);
			// 
			// buttonPanel
			// 
			this.buttonPanel.AutoSize = true;
			this.buttonPanel.Controls.Add (this.cancelButton);
			this.buttonPanel.Dock = DockStyle.Top;
			this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			this.buttonPanel.Name = "buttonPanel";
			// 
			// cancelButton
			// 
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size (75, 23);
			this.cancelButton.Click += new System.EventHandler (this.OnCancelClicked);
			// 
			// ProgressDialog: docked controls added later are placed higher.
			// 
			this.ClientSize = new Size (450, 120);
			this.Controls.Add (this.buttonPanel);
			this.Controls.Add (this.separatorLabel);
			this.Controls.Add (this.detailsPanel);
			this.Controls.Add (this.tableLayoutPanel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.tableLayoutPanel.ResumeLayout (false);
			this.tableLayoutPanel.PerformLayout ();
			this.detailsPanel.ResumeLayout (false);
			this.buttonPanel.ResumeLayout (false);
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
	}
}
