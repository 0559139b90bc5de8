/*
 * Carries whether a panel has just been expanded or collapsed.
 */
using System;

namespace Mono.Addins.Gui.WinForms
{
	public class ExpandCollapseEventArgs : EventArgs
	{
		public ExpandCollapseEventArgs (bool isExpanded)
		{
			IsExpanded = isExpanded;
		}
		
		public bool IsExpanded { get; private set; }
	}
}
