/*
 * Builds a tree over a TreeCollection from two key values read from each item. The value at the
 * ParentKeyName path identifies an item, and the value at the ChildKeyName path links it to
 * another item. Root items are those whose ChildKeyName value equals FilterValue. The source asks
 * back through two callbacks for each item's related items. Changing either key name or the filter
 * value rebuilds the roots and refreshes the source.
 */
using System;
using System.Collections;
using System.ComponentModel;
using AddinDialogs;
using Grouping;
using Views;

namespace App.Hierarchy
{
	// Conditional list filter
	internal class HierarchicalView: FilteredListView
	{
		private string parentKeyName;
		private string childKeyName;
		private object filterValue;
		readonly TreeCollection source;
		PropertyPath parentKeyPath;
		PropertyPath childKeyPath;
		bool showHierarchy = true;
		
		public HierarchicalView (TreeCollection source): base (source)
		{
			this.source = source;
			// Both callbacks scan all of BaseSource.List on each call. They match every item's
			// ChildKeyName value against this item's ParentKeyName value.
			this.source.HasRelatedItems = item => MatchSourceValue (item);
			this.source.GetRelatedItems = item => GetParents (item);
		}
		
		public virtual string ParentKeyName {
			get { return parentKeyName; }
			set {
				if (parentKeyName == value)
					return;
				parentKeyName = value;
				parentKeyPath = new PropertyPath (ParentKeyName);
				Reapply ();
			}
		}
		
		public virtual string ChildKeyName {
			get { return childKeyName; }
			set {
				if (childKeyName == value)
					return;
				childKeyName = value;
				childKeyPath = new PropertyPath (ChildKeyName);
				Reapply ();
			}
		}
		
		public virtual object FilterValue {
			get { return filterValue; }
			set {
				// The static object.Equals makes null-to-null a no-op and compares boxed values by
				// value.
				if (object.Equals (filterValue, value))
					return;
				filterValue = value;
				Reapply ();
			}
		}
		
		
		public virtual bool ShowHierarchy {
			get { return showHierarchy; }
			// Only IsPropertyIncluded reads this.
			set { showHierarchy = value; }
		}
		
		protected TreeCollection GetSource {
			get { return source; }
		}
		
		protected override void Reapply ()
		{
			base.Reapply ();
			GetSource.Refresh (true);
		}
	
		/// <summary>
		/// CalculateItems is a lazy iterator, so the roots are computed whenever RootItems is
		/// enumerated, not here.
		/// </summary>
		protected override void ApplyFilter ()
		{
			((GroupedCollection) GetSource).RootItems = CalculateItems ();
		}
		
		protected override bool IsPropertyIncluded (PropertyDescriptor property)
		{
			if (!ShowHierarchy) {
				if (property.Name == ParentKeyName || property.Name == ChildKeyName)
					return false;
			}
			return base.IsPropertyIncluded (property);
		}
		
		protected override void OnListChanged (ListChangedEventArgs e)
		{
			if (e.PropertyDescriptor != null) {
				// An edit to either key can move an item to another place in the tree, so the
				// whole view is rebuilt.
				if (e.PropertyDescriptor.Name == ParentKeyName || e.PropertyDescriptor.Name == ChildKeyName) {
					Reapply ();
					return;
				}
			}
			base.OnListChanged (e);
		}

		protected override void RemoveAt (int index)
		{
			object ob = BaseSource.List [index];

			// Walks upward from the removed item and removes each ancestor that the grouped
			// collection does not contain. It stops at the first contained ancestor or when no
			// parent matches.
			for (object parent = GetParent (ob); parent != null && !((GroupedCollection) GetSource).ContainsValue (parent); parent = GetParent (parent)) {
				GetSource.Remove (parent);
			}
			base.RemoveAt (index);
		}
		
		IEnumerable CalculateItems ()
		{
			foreach (object c in BaseSource.List) {
				object cv = GetParentValue (c);
				// If FilterValue is null, items with a null ChildKeyName value become roots.
				if (Object.Equals (FilterValue, cv))
					yield return c;
			}
		}
		
		bool MatchSourceValue (object item)
		{
			object cv = GetValue (item);
			// A null key matches nothing, so items whose ChildKeyName value is also null never
			// count as related.
			if (cv == null)
				return false;
			
			foreach (object c in BaseSource.List) {
				object fv = GetParentValue (c);
				if (Object.Equals (cv, fv))
					return true;
			}
			return false;
		}
		
		IEnumerable GetParents (object item)
		{
			object value = GetValue (item);
			if (value == null)
				yield break;
			foreach (object c in BaseSource.List) {
				object fv = GetParentValue (c);
				if (Object.Equals (value, fv))
					yield return c;
			}
		}
		
		/// <summary>
		/// Returns the first item whose ParentKeyName value equals this item's ChildKeyName value,
		/// so the earliest duplicate in the list wins.
		/// </summary>
		object GetParent (object item)
		{
			object value = GetParentValue (item);
			if (value == null)
				return null;
			
			foreach (object c in BaseSource.List) {
				object fv = GetValue (c);
				if (Object.Equals (value, fv))
					return c;
			}
			return null;
		}
		
		object GetValue (object item)
		{
			// Returns null until ParentKeyName is set.
			if (parentKeyPath != null)
				return parentKeyPath.GetValue (item);
			else
				return null;
		}

		object GetParentValue (object item)
		{
			if (childKeyPath != null)
				return childKeyPath.GetValue (item);
			else
				return null;
		}
	}
}
