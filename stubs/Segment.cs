// Stand-in for the words of the HTML renderer the program embedded (not served by any registry):
// a segment is a word of a box with its text and bounds, and knows the selection controller that
// marks it; an ImageState is the segment of an image. They hold and return their values.
using App.Core;
using System.Collections.Generic;

namespace App.Settings2
{
	internal class Segment
	{
		readonly ElementBox owner;
		string text;
		BoundsRect bounds;
		SelectionHandler controller;

		public Segment (ElementBox owner, string text)
		{
			this.owner = owner;
			this.text = text;
		}

		/// <summary>The box of the word.</summary>
		public ElementBox d () { return owner; }

		/// <summary>The text; null for an image.</summary>
		public string D () { return text; }

		public BoundsRect GetRectangle () { return bounds; }
		public void SetRectangle (BoundsRect value) { bounds = value; }

		/// <summary>Left, right, top and bottom.</summary>
		public double e () { return bounds.GetX (); }
		public double h () { return bounds.GetX () + bounds.GetWidth (); }
		public double F () { return bounds.GetY (); }
		public double I () { return bounds.GetY () + bounds.GetHeight (); }

		/// <summary>The width, and the width of one character.</summary>
		public double f () { return bounds.GetWidth (); }
		public double l () { return string.IsNullOrEmpty (text) ? 0 : bounds.GetWidth () / text.Length; }

		/// <summary>Only white space.</summary>
		public bool b () { return text != null && text.Trim ().Length == 0; }

		/// <summary>Marked by a selection controller (null unmarks it).</summary>
		public void A (SelectionHandler value) { controller = value; }
		public bool J () { return controller != null; }

		/// <summary>Where the selection starts and ends in the word: index and offset, or -1.</summary>
		public int j () { return controller != null ? controller.GetSelectionStartIndex (this) : -1; }
		public double k () { return controller != null ? controller.GetSelectionStartOffset (this) : -1; }
		public double L () { return controller != null ? controller.GetSelectionEndOffset (this) : -1; }
	}

	/// <summary>The words of one line.</summary>
	internal class SegmentList
	{
		readonly List<Segment> segments = new List<Segment> ();

		public IList<Segment> a () { return segments; }

		/// <summary>The bottom of the line.</summary>
		public double c () { double bottom = 0; foreach (Segment s in segments) bottom = System.Math.Max (bottom, s.I ()); return bottom; }

		public double GetLineHeight () { double top = double.MaxValue; foreach (Segment s in segments) top = System.Math.Min (top, s.F ()); return segments.Count == 0 ? 0 : c () - top; }
	}

	internal class ImageState : Segment
	{
		ImageSource image;
		BoundsRect imageRectangle;

		public ImageState (ElementBox owner) : base (owner, null)
		{
		}

		public ImageSource GetImage () { return image; }
		public void SetImage (ImageSource value) { image = value; }

		/// <summary>The part of the image to draw; Empty for all of it.</summary>
		public BoundsRect GetImageRectangle () { return imageRectangle; }
		public void SetImageRectangle (BoundsRect value) { imageRectangle = value; }

		public bool IsSelected () { return J (); }
		public double GetLeft () { return e (); }
		public double GetTop () { return F (); }
		public double GetWidth () { return f (); }
	}
}
