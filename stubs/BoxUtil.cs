// Stand-in for the box helpers of the HTML renderer the program embedded (not served by any
// registry): finding boxes, words and lines by position in a tree of boxes, and the selected text.
using System.Collections.Generic;
using System.Linq;

namespace App.Settings2
{
	/// <summary>The text formats of a selection.</summary>
	internal enum aoc
	{
		dD
	}

	internal static class BoxUtil
	{
		static IEnumerable<ElementBox> All (ElementBox root)
		{
			yield return root;
			foreach (ElementBox child in root.d ())
				foreach (ElementBox box in All (child))
					yield return box;
		}

		static IEnumerable<Segment> Words (ElementBox root)
		{
			return All (root).SelectMany (b => b.j ());
		}

		public static ElementBox GetPreviousSibling (ElementBox box)
		{
			if (box.GetParent () == null)
				return null;
			IList<ElementBox> siblings = box.GetParent ().d ();
			int index = siblings.IndexOf (box);
			return index > 0 ? siblings [index - 1] : null;
		}

		/// <summary>The word at the point.</summary>
		public static Segment b (ElementBox root, Dimensions point)
		{
			return Words (root).FirstOrDefault (s => s.GetRectangle ().Contains (point));
		}

		/// <summary>The innermost link (a box with an href) at the point.</summary>
		public static ElementBox a (ElementBox root, Dimensions point)
		{
			return All (root).LastOrDefault (b => b.GetAttribute ("href") != null && b.GetBounds ().Contains (point));
		}

		/// <summary>The line at the height of the point.</summary>
		public static SegmentList B (ElementBox root, Dimensions point)
		{
			var line = new SegmentList ();
			foreach (Segment s in Words (root).Where (s => s.F () <= point.GetY () && point.GetY () < s.I ()))
				line.a ().Add (s);
			return line.a ().Count == 0 ? null : line;
		}

		/// <summary>The word of the line under the point.</summary>
		public static Segment A (SegmentList line, Dimensions point)
		{
			return line.a ().FirstOrDefault (s => s.e () <= point.GetX () && point.GetX () < s.h ());
		}

		/// <summary>The line of the word.</summary>
		public static SegmentList A (Segment segment)
		{
			var line = new SegmentList ();
			foreach (Segment s in segment.d ().j ().Where (s => s.F () == segment.F ()))
				line.a ().Add (s);
			return line;
		}

		public static SegmentList GetLineBox (Segment segment)
		{
			return A (segment);
		}

		/// <summary>The text of the marked words, or of all with selectedOnly false.</summary>
		public static string A (ElementBox root, aoc format, bool selectedOnly)
		{
			return string.Join (" ", Words (root).Where (s => s.D () != null && (s.J () || !selectedOnly)).Select (s => s.D ().Trim ()));
		}

		/// <summary>The plain text of the selection, the key it is kept under.</summary>
		public static string c (ElementBox root)
		{
			return A (root, aoc.dD, true);
		}
	}

	internal static class RectCache
	{
		public static V GetFirstValueOrDefault<K, V> (IDictionary<K, V> values, V fallback)
		{
			return values.Count == 0 ? fallback : values.Values.First ();
		}
	}

	/// <summary>The size laid out within a maximum size.</summary>
	internal class BoundsTracker
	{
		AvailableSpace max, actual;

		/// <summary>The maximum size; a zero part does not limit.</summary>
		public void A (AvailableSpace value)
		{
			max = value;
		}

		/// <summary>Lays out: the stand-in takes the maximum size.</summary>
		public void A (IPaintContext g)
		{
			actual = max;
		}

		public AvailableSpace g ()
		{
			return actual;
		}
	}
}
