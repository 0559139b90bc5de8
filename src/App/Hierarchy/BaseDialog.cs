using System.Drawing;
using System.Windows.Forms;

namespace App.Hierarchy
{
	/// <summary>
	/// Base of the add-in manager's dialogs: a fixed dialog frame, in the taskbar only when it has
	/// no owner.
	/// </summary>
	internal class BaseDialog : Form
	{
		public BaseDialog ()
		{
			Font = SystemFonts.MessageBoxFont;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
