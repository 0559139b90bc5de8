using System;
using System.Windows.Forms;

namespace Mono.Addins.Gui.WinForms
{
	/// <summary>
	/// A table of labelled fields: the layout of the repository connection views.
	/// </summary>
	internal class FieldTable : TableLayoutPanel
	{
		readonly EventHandler changed;
		
		/// <summary>
		/// changed is called whenever a field changes.
		/// </summary>
		public FieldTable (EventHandler changed)
		{
			this.changed = changed;
			ColumnCount = 2;
			ColumnStyles.Add (new ColumnStyle (SizeType.AutoSize));
			ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 100));
			Dock = DockStyle.Top;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
		}
		
		/// <summary>
		/// A row with the label and the control, or the control alone across the table.
		/// </summary>
		public T Add<T> (string label, T control) where T : Control
		{
			int row = RowCount++;
			RowStyles.Add (new RowStyle (SizeType.AutoSize));
			control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			if (label != null)
				Controls.Add (new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			Controls.Add (control, label != null ? 1 : 0, row);
			if (label == null)
				SetColumnSpan (control, 2);
			control.TextChanged += changed;
			CheckBox check = control as CheckBox;
			if (check != null)
				check.CheckedChanged += changed;
			return control;
		}
		
		public TextBox AddText (string label, bool password = false)
		{
			return Add (label, new TextBox { UseSystemPasswordChar = password });
		}
		
		public CheckBox AddCheck (string text)
		{
			return Add (null, new CheckBox { Text = text, AutoSize = true });
		}
		
		/// <summary>
		/// An editable list whose items are filled when it gets the focus.
		/// </summary>
		public ComboBox AddCombo (string label, Func<string[]> items)
		{
			var combo = Add (label, new ComboBox { DropDownStyle = ComboBoxStyle.DropDown });
			combo.Enter += (s, e) => {
				string text = combo.Text;
				combo.Items.Clear ();
				combo.Items.AddRange (items ());
				combo.Text = text;
			};
			return combo;
		}
	}
}
