using System.Collections.Generic;
using App.Data;

namespace AddinDialogs
{
	/// <summary>
	/// Index-based lookups take a start position; Reposition takes the old and the new parent and
	/// child rows of a row.
	/// </summary>
	public interface IItemResolver
	{
		IList<BindingNode> Resolve(GroupOptions source);

		int GetAbsoluteIndex(BindingNode item, int start);

		int Lookup(int index);

		int FindIndex(BindingNode item, int start);

		void Reposition(int oldParentRow, int oldChildRow, int newParentRow, int newChildRow);
	}

}
