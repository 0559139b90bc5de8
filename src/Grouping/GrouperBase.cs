/*
 * Groups a flat item source into labelled group nodes and maps between flat item indices and group
 * rows. GrouperBase resolves to nothing and answers -1. ItemGrouper.Resolve builds the groups and
 * an entry-to-row cache, which GetAbsoluteIndex, Lookup and FindIndex then read, so Resolve must
 * run first. ResultSetAdapter answers IComNotifier calls by forwarding them to the view's Grouper.
 * ValueProvider returns column values through a selector that can be replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AddinDialogs;
using App.Data;
using App.Hierarchy;

namespace Grouping
{
	class GrouperBase : IItemResolver
	{
		public virtual IList<BindingNode> Resolve (GroupOptions initOptions)
		{
			return new List<BindingNode> ();
		}

		public virtual int GetAbsoluteIndex (BindingNode parentNode, int childIndex)
		{
			return -1;
		}

		public virtual int Lookup (int absoluteIndex)
		{
			return -1;
		}

		public virtual int FindIndex (BindingNode node, int absoluteParentIndex)
		{
			return -1;
		}
		
		public virtual void Reposition (int oldParentRow, int oldChildRow, int newParentRow, int newChildRow)
		{
		}
	}

	class ItemGrouper: GrouperBase
	{
		/// <summary>
		/// Indexed by an item's position in the source, holding the row of its group in the sorted
		/// group list.
		/// </summary>
		List<int> entryToRow;

		public override IList<BindingNode> Resolve (GroupOptions option)
		{
			ItemSource type = (ItemSource) option.GetSource ();

			// Group the items
			int entryCount = 0;
			// Items whose group values are equal under ContainsKey share one list. entryCount
			// counts every item.
			OrderedMap<object,List<object>> groups = new OrderedMap<object,List<object>> ();
			foreach (object ob in type.Items)
			{
				object gv = option.GetGrouping ().GetGroupValue (ob);
				if (! groups.ContainsKey (gv))
					groups.Add (gv, new List<object> ());
				groups.Get (gv).Add (ob);
				entryCount ++;
			}
			
			// If grouping by the display text is requested, it is necessary
			// to create the overall group structure first.
			ColumnBinding groupView;
			if (option.GetGroupByDisplayText ())
				groupView = option.GetSource ().GetColumn (0);
			else
				groupView = option.GetColumn ();

			// The comparer sorts by the grouped column, or by column 0 when grouping by display
			// text.
			ItemComparer comp = new ItemComparer (groupView, option.GetSortField (), option.GetSortOrder (), option.GetCompareOptions ());
			
			// Sort the items inside each group, to allow faster group sorting,
			// specially when sorting by display text.
			foreach (object gr in groups.GetKeys ())
				groups.Get (gr).Sort (comp);

			// Now create the list of BindingNodes for each group.
			List<BindingNode> list = new List<BindingNode> ();
			foreach (object gr in groups.GetKeys ())
			{
				string gs = option.GetGrouping ().GetGroupLabel (gr);
				
				// The format receives the label as {0} and the count as {1}. "{0} ({1})" for label
				// "A" with 3 items gives "A (3)", and the single-item format is used when the
				// count is 1. A bad format shows an error label instead of throwing.
				if (!string.IsNullOrEmpty (option.GetGroupFormat ())) {
					int gn = groups.Get (gr).Count;
					string f = gn == 1 ? option.GetSingleGroupFormat () : option.GetGroupFormat ();
					try {
						gs = string.Format (f, gs, gn);
					} catch (FormatException) {
						gs = "Invalid group format: " + f;
					}
				}
				
				BindingNode gnode = new BindingNode (gs);
				gnode.SetNodeKind (type.NodeKind);
				gnode.SetTag (gr);
				gnode.SetSortKey (gr as IComparable);
				// Children hold source indices in the sorted order of the items, not the items
				// themselves.
				gnode.SetChildren (groups.Get (gr).ConvertAll (new Converter<object,int> (delegate (object ob) {
					return type.IndexOf (ob);
				})));
				gnode.SetChildCount (groups.Get (gr).Count);

				// The hook sees each group node before the groups are sorted.
				if (option.GetGrouping ().NodeCreated != null)
					option.GetGrouping ().NodeCreated (gnode, option);

				list.Add (gnode);
			}
			
			// Sort the groups
			if (option.GetGroupSortOrder () != GroupSortOrder.None) {
				// Sorting happens before the row cache is filled, so cached rows follow the final
				// order.
				list.Sort (option.GetGroupComparer () ?? new GroupNodeComparer (option.GetGroupSortOrder ()));
			}
			
			// Initialize the node row cache
			entryToRow = new List<int> (entryCount);
			entryToRow.AddRange (new int [entryCount]);

			for (int nr=0; nr < list.Count; nr++)
			{
				BindingNode gn = list [nr];
				// The cast expects the List<int> that was passed to SetChildren above.
				List<int> entryRows = (List<int>) gn.GetChildren ();
				foreach (int entry in entryRows)
					entryToRow [entry] = nr;
			}
			
			return list;
		}
		
		public override int GetAbsoluteIndex (BindingNode parentNode, int childIndex)
		{
			// Maps a position inside a group to a source index. For children [4, 1, 7], childIndex
			// 2 gives 7.
			return (int) parentNode.GetChildren () [childIndex];
		}

		public override int Lookup (int absoluteIndex)
		{
			// Maps a source index to its group row, using the cache filled by Resolve.
			return entryToRow [absoluteIndex];
		}

		public override int FindIndex (BindingNode node, int absoluteChildIndex)
		{
			// Returns the position of a source index within the group's children, or -1 if it is
			// absent.
			return node.GetChildren ().IndexOf (absoluteChildIndex);
		}
	}

	[Guid ("6FC61F50-80E8-49b4-B200-3F38D3865ABD")]
	class ResultSetAdapter : IComNotifier
	{
		HierarchyView view;
		
		public ResultSetAdapter (HierarchyView view)
		{
			this.view = view;
		}

		public void GetBinding (int nodeRow, out RowTypes.Binding binding)
		{
			throw new NotSupportedException ();
		}

		public void SetBinding (int nodeRow, RowTypes.Binding binding)
		{
			throw new NotSupportedException ();
		}

		public void QueryRange (int parentNodeRow, int childRow, out int classRow)
		{
			// parentNodeRow picks the group node from the view, and childRow is the position
			// inside that group.
			classRow = view.Grouper.GetAbsoluteIndex (view.Nodes [parentNodeRow], childRow);
		}

		public void FindRange (int classRow, int parentNodeRow, out int childNodeRow)
		{
			// parentNodeRow is not used; the group row comes only from the item's source index.
			childNodeRow = view.Grouper.Lookup (classRow);
		}

		public void GetCount (int row, out int count)
		{
			// Every row reports a count of one.
			count = 1;
		}
		
		/// <summary>
		/// With an ItemGrouper this call does nothing, since ItemGrouper inherits the empty
		/// Reposition.
		/// </summary>
		public void CopyBinding (RowTypes.Position oldParent, RowTypes.Position newParent)
		{
			// The interface passes the source position first and the target second.
			view.Grouper.Reposition (oldParent.ParentRow, oldParent.ChildRow, newParent.ParentRow, newParent.ChildRow);
		}
	}
	
	class ValueProvider : ColumnValueSource
	{
		/// <summary>
		/// Maps a row to its value. While it is null, GetValue returns null for every row.
		/// </summary>
		RowValueGetter selector;
		
		public ValueProvider (HierarchyView view) : base (view)
		{
		}
		
		public RowValueGetter GetSelector ()
		{
			return selector;
		}
		
		public void SetSelector (RowValueGetter value)
		{
			selector = value;
		}
		
		public override object GetValue (int row)
		{
			if (GetSelector () == null)
				return null;
			else
				return GetSelector () (row);
		}
		
		public override int ParseValue (string aggregate, int level, int childIndex, ColumnBinding initOptions)
		{
			// Passes itself to the static ColumnValueSource.ParseValue.
			return ColumnValueSource.ParseValue (aggregate, level, childIndex, initOptions, this);
		}
	}
}
