using System.Drawing;
using System.Windows.Forms;
using Mono.Addins.Setup.Properties;

namespace App.Core
{
	internal partial class SettingsForm
	{
		private void InitializeComponent()
		{
			this.propertyGrid = new PropertyGrid();
			this.okButton = new Button();
			this.applyButton = new Button();
			this.cancelButton = new Button();
			FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
			buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Dock = DockStyle.Fill;
			this.propertyGrid.Name = "propertyGrid";
			// 
			// buttonPanel
			// 
			buttonPanel.AutoSize = true;
			buttonPanel.Controls.Add(this.cancelButton);
			buttonPanel.Controls.Add(this.applyButton);
			buttonPanel.Controls.Add(this.okButton);
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			// 
			// okButton
			// 
			this.okButton.Name = "okButton";
			this.okButton.Text = GuiResources.OK;
			this.okButton.Click += new System.EventHandler(this.OnOkClick);
			// 
			// applyButton
			// 
			this.applyButton.Name = "applyButton";
			this.applyButton.Text = "Apply";
			this.applyButton.Click += new System.EventHandler(this.OnApplyClick);
			// 
			// cancelButton
			// 
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = GuiResources.Cancel;
			this.cancelButton.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// SettingsForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(480, 520);
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(buttonPanel);
			this.Name = "SettingsForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.OnFormLoad);
			buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
