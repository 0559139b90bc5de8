// Stand-in for the data-binding part of the list-view library the program embedded (not served by
// any registry): columns bound to members of the items, grouping options, group nodes and the
// comparers that sort them. Small working replacements, with the members the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AddinDialogs;

namespace App.Data
{
	public delegate object KeyGetterCallback (object item);
	public delegate void ValueSetterCallback (object item, object value);
	public delegate object NameGetterCallback (object item);
	public delegate object ValueGetterCallback (object item);
	public delegate object RowValueGetter (int row);

	/// <summary>A column bound to a member path of the items.</summary>
	public class ColumnBinding
	{
		public string MemberPath { get; set; }
		public KeyGetterCallback KeyGetter { get; set; }
		public ValueSetterCallback ValueSetter { get; set; }
		public NameGetterCallback NameGetter { get; set; }
		public ValueGetterCallback ValueGetter { get; set; }

		/// <summary>The column's value of an item.</summary>
		public object GetKey (object item)
		{
			return KeyGetter != null ? KeyGetter (item) : item;
		}
	}

	public static class BindingErrors
	{
		/// <summary>An unknown member gives null instead of a message.</summary>
		public static bool Suppressed { get; set; }

		public static bool AreSuppressed () { return Suppressed; }
	}

	public enum GroupSortOrder
	{
		None, Ascending, Descending
	}

	/// <summary>A row that groups others: a label and the indexes of its items.</summary>
	public class BindingNode
	{
		IList children = new List<int> ();

		public BindingNode (string label) { Label = label; }

		public string Label { get; private set; }
		public int NodeKind { get; private set; }
		public object Tag { get; private set; }
		public IComparable SortKey { get; private set; }
		public int ChildCount { get; private set; }

		public void SetNodeKind (int value) { NodeKind = value; }
		public void SetTag (object value) { Tag = value; }
		public void SetSortKey (IComparable value) { SortKey = value; }
		public IList GetChildren () { return children; }
		public void SetChildren (IList value) { children = value; }
		public void SetChildCount (int value) { ChildCount = value; }
	}

	/// <summary>The items of a list and its columns.</summary>
	public class ItemSource
	{
		readonly List<ColumnBinding> columns = new List<ColumnBinding> ();

		public ItemSource (IList items) { Items = items; }

		public IList Items { get; private set; }
		public int NodeKind { get; set; }
		public IList<ColumnBinding> Columns { get { return columns; } }

		public int IndexOf (object item) { return Items.IndexOf (item); }
		public ColumnBinding GetColumn (int index) { return columns [index]; }
	}

	/// <summary>How the items are put into groups: the group of an item and its label.</summary>
	public class GroupDefinition
	{
		public Func<object, object> GroupValue { get; set; }
		public Action<BindingNode, GroupOptions> NodeCreated { get; set; }

		public object GetGroupValue (object item) { return GroupValue != null ? GroupValue (item) : null; }
		public string GetGroupLabel (object group) { return group == null ? string.Empty : group.ToString (); }
	}

	public class GroupOptions
	{
		public ItemSource Source { get; set; }
		public GroupDefinition Grouping { get; set; }
		public bool GroupByDisplayText { get; set; }
		public ColumnBinding Column { get; set; }
		public string SortField { get; set; }
		public SortOrder SortOrder { get; set; }
		public CompareOptions CompareOptions { get; set; }
		public string GroupFormat { get; set; }
		public string SingleGroupFormat { get; set; }
		public GroupSortOrder GroupSortOrder { get; set; }
		public IComparer<BindingNode> GroupComparer { get; set; }

		public ItemSource GetSource () { return Source; }
		public GroupDefinition GetGrouping () { return Grouping; }
		public bool GetGroupByDisplayText () { return GroupByDisplayText; }
		public ColumnBinding GetColumn () { return Column; }
		public string GetSortField () { return SortField; }
		public SortOrder GetSortOrder () { return SortOrder; }
		public CompareOptions GetCompareOptions () { return CompareOptions; }
		public string GetGroupFormat () { return GroupFormat; }
		public string GetSingleGroupFormat () { return SingleGroupFormat; }
		public GroupSortOrder GetGroupSortOrder () { return GroupSortOrder; }
		public IComparer<BindingNode> GetGroupComparer () { return GroupComparer; }
	}

	/// <summary>A dictionary that keeps its keys in the order they were added; null is a key too.</summary>
	public class OrderedMap<K, V>
	{
		readonly List<K> keys = new List<K> ();
		readonly List<V> values = new List<V> ();

		public bool ContainsKey (K key) { return keys.Contains (key); }
		public void Add (K key, V value) { keys.Add (key); values.Add (value); }
		public V Get (K key) { return values [keys.IndexOf (key)]; }
		public IEnumerable<K> GetKeys () { return keys; }
	}

	/// <summary>Sorts items by a column's values, as text with the compare options.</summary>
	public class ItemComparer : IComparer<object>
	{
		readonly ColumnBinding column;
		readonly SortOrder order;
		readonly CompareOptions options;

		public ItemComparer (ColumnBinding column, string sortField, SortOrder order, CompareOptions options)
		{
			this.column = column;
			this.order = order;
			this.options = options;
		}

		public int Compare (object x, object y)
		{
			int result = string.Compare (Convert.ToString (column.GetKey (x)), Convert.ToString (column.GetKey (y)), CultureInfo.CurrentCulture, options);
			return order == SortOrder.Descending ? -result : result;
		}
	}

	public class GroupNodeComparer : IComparer<BindingNode>
	{
		readonly GroupSortOrder order;

		public GroupNodeComparer (GroupSortOrder order) { this.order = order; }

		public int Compare (BindingNode x, BindingNode y)
		{
			int result = x.SortKey != null && y.SortKey != null ? x.SortKey.CompareTo (y.SortKey) : string.Compare (x.Label, y.Label, StringComparison.CurrentCulture);
			return order == GroupSortOrder.Descending ? -result : result;
		}
	}

	/// <summary>A list shown as groups of rows.</summary>
	public class HierarchyView
	{
		public IItemResolver Grouper { get; set; }
		public IList<BindingNode> Nodes { get; set; }
	}

	public static class RowTypes
	{
		public struct Binding
		{
			public int Row;
		}

		public struct Position
		{
			public int ParentRow;
			public int ChildRow;
		}
	}

	/// <summary>The values of a column by row.</summary>
	public abstract class ColumnValueSource
	{
		protected ColumnValueSource (HierarchyView view) { View = view; }

		public HierarchyView View { get; private set; }

		public abstract object GetValue (int row);

		public abstract int ParseValue (string aggregate, int level, int childIndex, ColumnBinding options);

		/// <summary>A number given as text, else the row's value when it is a number, else 0.</summary>
		public static int ParseValue (string aggregate, int level, int childIndex, ColumnBinding options, ColumnValueSource source)
		{
			int value;
			if (int.TryParse (aggregate, out value))
				return value;
			object rowValue = source.GetValue (childIndex);
			return rowValue is int ? (int) rowValue : 0;
		}
	}
}

namespace B
{
	/// <summary>An object kept by an IObjectRegistry.</summary>
	internal class aqo
	{
	}

	/// <summary>An entry an IObjectRegistry lists.</summary>
	internal class BN
	{
	}
}
