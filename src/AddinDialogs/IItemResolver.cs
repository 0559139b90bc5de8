using System.Collections.Generic;
using bM = App.Data.BindingNode;
using BJ = App.Data.GroupOptions;

namespace AddinDialogs
{
	/// <summary>
	/// Index-based lookups take a start position; Reposition takes a rectangle as origin plus size.
	/// </summary>
	public interface IItemResolver
	{
		IList<bM> Resolve(BJ source);

		int IndexOf2(bM item, int start);

		int Lookup(int index);

		int FindIndex(bM item, int start);

		void Reposition(int x, int y, int width, int height);
	}

}
