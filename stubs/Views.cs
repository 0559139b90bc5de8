// Stand-in for the filtered list views of the list-view library the program embedded (not served
// by any registry): a tree collection over a list, and a view that filters it. Small working
// replacements, with the members the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace Views
{
	/// <summary>Items of a list shown as a tree: HasRelatedItems and GetRelatedItems give the children.</summary>
	internal class TreeCollection
	{
		public TreeCollection (IList list) { List = list; }

		public IList List { get; private set; }
		public Func<object, bool> HasRelatedItems { get; set; }
		public Func<object, IEnumerable> GetRelatedItems { get; set; }

		public event EventHandler Refreshed;

		public void Remove (object item) { List.Remove (item); }

		public void Refresh (bool reset)
		{
			if (Refreshed != null)
				Refreshed (this, EventArgs.Empty);
		}
	}

	/// <summary>A tree whose top level is RootItems.</summary>
	internal class GroupedCollection : TreeCollection
	{
		public GroupedCollection (IList list) : base (list) { }

		public IEnumerable RootItems { get; set; }

		public bool ContainsValue (object item)
		{
			if (RootItems != null)
				foreach (object root in RootItems)
					if (Equals (root, item))
						return true;
			return false;
		}
	}

	internal abstract class FilteredListView
	{
		protected FilteredListView (TreeCollection source) { BaseSource = source; }

		protected TreeCollection BaseSource { get; private set; }

		public event ListChangedEventHandler ListChanged;

		/// <summary>Applies the filter again.</summary>
		protected virtual void Reapply () { ApplyFilter (); }

		protected abstract void ApplyFilter ();

		protected virtual bool IsPropertyIncluded (PropertyDescriptor property) { return true; }

		protected virtual void OnListChanged (ListChangedEventArgs e)
		{
			if (ListChanged != null)
				ListChanged (this, e);
		}

		protected virtual void RemoveAt (int index)
		{
			BaseSource.List.RemoveAt (index);
			OnListChanged (new ListChangedEventArgs (ListChangedType.ItemDeleted, index));
		}
	}

	/// <summary>A member path such as "Parent.Name", read by reflection; null where a step is null.</summary>
	internal class PropertyPath
	{
		readonly string[] parts;

		public PropertyPath (string path) { parts = (path ?? string.Empty).Split (new [] { '.' }, StringSplitOptions.RemoveEmptyEntries); }

		public object GetValue (object item)
		{
			foreach (string part in parts) {
				if (item == null)
					return null;
				const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
				PropertyInfo property = item.GetType ().GetProperty (part, flags);
				item = property != null ? property.GetValue (item, null) : item.GetType ().GetField (part, flags)?.GetValue (item);
			}
			return item;
		}
	}
}
