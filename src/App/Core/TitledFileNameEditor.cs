/*
 * File-name editor for property grids that gives its open dialog a fixed title and doesn't call
 * the base setup.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace App.Core
{
	internal class TitledFileNameEditor : FileNameEditor
	{
		protected override void InitializeDialog(OpenFileDialog openFileDialog)
		{
			openFileDialog.Title = "Выберите файл";
		}
	}
}
