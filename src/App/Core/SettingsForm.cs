/*
 * Dialog that shows a settings section in a PropertyGrid and reports the user's choice through
 * three handler lists, accepted, applied and cancelled, each managed by add and remove methods.
 * The edited object must be set before the form loads, since loading binds it to the grid, which
 * edits that object in place. OK and Cancel raise their event and then close with the matching
 * DialogResult, while Apply only raises its event and leaves the form open.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Settings2;

namespace App.Core
{
	internal partial class SettingsForm : Form
	{
		private PropertyGrid propertyGrid;
		private Button okButton;
		private Button applyButton;
		private Button cancelButton;
		private EventHandler accepted;
		private EventHandler applied;
		private EventHandler cancelled;
		private SettingsSectionBase editedObject;
		private IContainer components = null;

		public SettingsForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Synchronized locks on this instance, so concurrent add and remove calls can't lose a
		/// handler while the delegate is being rebuilt.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddAccepted(EventHandler value)
		{
			this.accepted = (EventHandler)Delegate.Combine(this.accepted, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveAccepted(EventHandler value)
		{
			this.accepted = (EventHandler)Delegate.Remove(this.accepted, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddApplied(EventHandler value)
		{
			this.applied = (EventHandler)Delegate.Combine(this.applied, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveApplied(EventHandler value)
		{
			this.applied = (EventHandler)Delegate.Remove(this.applied, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddCancelled(EventHandler value)
		{
			this.cancelled = (EventHandler)Delegate.Combine(this.cancelled, value);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveCancelled(EventHandler value)
		{
			this.cancelled = (EventHandler)Delegate.Remove(this.cancelled, value);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// Clearing the handler lists on dispose drops the form's references to its
				// subscribers.
				this.accepted = null;
				this.applied = null;
				this.cancelled = null;
			}
			base.Dispose(disposing);
		}

		public SettingsSectionBase GetEditedObject()
		{
			return this.editedObject;
		}

		public void SetEditedObject(SettingsSectionBase value)
		{
			this.editedObject = value;
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
			base.DialogResult = DialogResult.None;
			this.propertyGrid.SelectedObject = this.GetEditedObject();
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			if (this.accepted != null)
			{
				// Handlers run before DialogResult is set, so a handler that throws leaves the
				// form open.
				this.accepted(this, EventArgs.Empty);
			}
			base.DialogResult = DialogResult.OK;
			base.Close();
		}

		private void OnApplyClick(object sender, EventArgs e)
		{
			if (this.applied != null)
			{
				this.applied(this, EventArgs.Empty);
			}
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			if (this.cancelled != null)
			{
				this.cancelled(this, EventArgs.Empty);
			}
			base.DialogResult = DialogResult.Cancel;
			base.Close();
		}
	}
}
