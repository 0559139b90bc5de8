// Stand-in for the box model of the HTML renderer the program embedded (not served by any
// registry): a box holds its style values (CSS text, lengths in px), its place, size, words and
// children, and returns them. It has no layout engine: Arrange and Paint are left to subclasses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace App.Settings2
{
	/// <summary>What a box is made from: its tag's attributes and the container it shows in.</summary>
	internal class ElementContext
	{
		readonly Dictionary<string, string> attributes = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);

		public ElementContext (HtmlContainer container)
		{
			Container = container;
		}

		public HtmlContainer Container { get; private set; }

		public IDictionary<string, string> GetAttributes () { return attributes; }
	}

	/// <summary>The sizing a box offers to the layout.</summary>
	internal interface IBoxSizing
	{
		void SetLocation (Dimensions location);
		void SetSize (AvailableSpace size);
		void SetBorderBottomWidth (string width);
		void MeasureWordSpacing (IPaintContext g);
	}

	internal abstract class ElementBox : IBoxSizing, IDisposable
	{
		readonly Dictionary<string, string> style = new Dictionary<string, string> ();
		readonly List<ElementBox> children = new List<ElementBox> ();
		readonly List<Segment> words = new List<Segment> ();
		readonly Dictionary<object, BoundsRect> rectangles = new Dictionary<object, BoundsRect> ();
		readonly ElementBox parent;
		readonly ElementContext context;
		Dimensions location;
		AvailableSpace size;
		double actualBottom, actualHeight, wordSpacing;
		protected bool WordsMeasured;

		protected ElementBox (ElementBox parent, ElementContext context)
		{
			this.parent = parent;
			this.context = context;
			if (parent != null)
				parent.children.Add (this);
		}

		public ElementBox GetParent () { return parent; }
		public ElementContext GetTag () { return context; }
		public HtmlContainer GetContainer () { return context != null ? context.Container : parent != null ? parent.GetContainer () : null; }
		public HtmlContainer c () { return GetContainer (); }
		public IList<ElementBox> d () { return children; }
		public IList<Segment> j () { return words; }
		public IList<Segment> GetWords () { return words; }
		public IDictionary<object, BoundsRect> GetRectangles () { return rectangles; }
		public void ResetRectangles () { rectangles.Clear (); }

		/// <summary>The box its width is taken from: the parent, or the box itself at the root.</summary>
		public ElementBox GetContainingBlock () { return parent ?? this; }

		public string GetAttribute (string name)
		{
			string value;
			return context != null && context.GetAttributes ().TryGetValue (name, out value) ? value : null;
		}

		string Style (string name, string fallback)
		{
			string value;
			return style.TryGetValue (name, out value) ? value : fallback;
		}

		/// <summary>A length in px; other text counts as 0.</summary>
		double Length (string name)
		{
			double value;
			string text = Style (name, "0").Trim ().ToLowerInvariant ().Replace ("px", string.Empty);
			return double.TryParse (text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		public string GetDisplay () { return Style ("display", "inline"); }
		public void SetDisplay (string value) { style ["display"] = value; }
		public string GetWidth () { return Style ("width", "auto"); }
		public string GetHeight () { return Style ("height", "auto"); }
		public double GetMarginLeft () { return Length ("margin-left"); }
		public double GetMarginRight () { return Length ("margin-right"); }
		public double GetMarginTop () { return Length ("margin-top"); }
		public double GetPaddingLeft () { return Length ("padding-left"); }
		public double GetPaddingRight () { return Length ("padding-right"); }
		public double GetPaddingTop () { return Length ("padding-top"); }
		public double GetPaddingBottom () { return Length ("padding-bottom"); }
		public double GetBorderLeftWidth () { return Length ("border-left-width"); }
		public double GetBorderRightWidth () { return Length ("border-right-width"); }
		public double GetBorderTopWidth () { return Length ("border-top-width"); }
		public double GetBorderBottomWidth () { return Length ("border-bottom-width"); }
		public void SetBorderTopWidth (string value) { style ["border-top-width"] = value; }
		void IBoxSizing.SetBorderBottomWidth (string value) { style ["border-bottom-width"] = value; }
		public void SetBorderTopStyle (string value) { style ["border-top-style"] = value; }
		public void SetBorderBottomStyle (string value) { style ["border-bottom-style"] = value; }
		public string GetBackgroundColor () { return Style ("background-color", "transparent"); }
		public string GetBorderTopColor () { return Style ("border-top-color", "black"); }
		public string GetBorderLeftColor () { return Style ("border-left-color", "black"); }
		public string GetBorderRightColor () { return Style ("border-right-color", "black"); }
		public string GetBorderBottomColor () { return Style ("border-bottom-color", "black"); }
		public void SetBorderRightColor (string value) { style ["border-right-color"] = value; }
		public void SetBorderBottomColor (string value) { style ["border-bottom-color"] = value; }

		public void SetAllBorders (string borderStyle, string width, string color)
		{
			foreach (string side in new [] { "top", "left", "right", "bottom" }) {
				style ["border-" + side + "-style"] = borderStyle;
				style ["border-" + side + "-width"] = width;
				style ["border-" + side + "-color"] = color;
			}
		}

		public Dimensions GetLocation () { return location; }
		void IBoxSizing.SetLocation (Dimensions value) { location = value; }
		public AvailableSpace GetSize () { return size; }
		void IBoxSizing.SetSize (AvailableSpace value) { size = value; }
		public BoundsRect GetBounds () { return new BoundsRect (location.GetX (), location.GetY (), size.GetWidth (), size.GetHeight ()); }
		public double GetClientTop () { return location.GetY () + GetBorderTopWidth () + GetPaddingTop (); }
		public double GetActualBottom () { return actualBottom; }
		public void SetActualBottom (double value) { actualBottom = value; }
		public double GetActualHeight () { return actualHeight; }
		public double GetMinimumWidth () { return GetBorderLeftWidth () + GetPaddingLeft () + GetPaddingRight () + GetBorderRightWidth (); }

		/// <summary>The top margin, less what collapses into the previous box's bottom margin.</summary>
		public double CollapseMarginTop (IBoxSizing previous)
		{
			return previous == null ? GetMarginTop () : Math.Max (0, GetMarginTop () - ((ElementBox) previous).Length ("margin-bottom"));
		}

		/// <summary>The width of a space between words.</summary>
		public double az () { return wordSpacing; }

		/// <summary>The font of the box's words.</summary>
		public Font Bc () { return SystemFonts.DefaultFont; }

		void IBoxSizing.MeasureWordSpacing (IPaintContext g)
		{
			wordSpacing = g.MeasureString (" ", Bc ()).GetWidth ();
		}

		public BorderEdges GetSelectionBrush (IPaintContext g, bool forImage)
		{
			return g.GetSolidBrush (forImage ? "#A0316AC5" : "#316AC5");
		}

		public void PaintBackground (IPaintContext g, BoundsRect rect, bool isFirst, bool isLast)
		{
			if (PaintHelper.IsColorVisible (GetBackgroundColor ()))
				g.FillRectangle (g.GetSolidBrush (GetBackgroundColor ()), rect.GetX (), rect.GetY (), rect.GetWidth (), rect.GetHeight ());
		}

		protected virtual void Arrange (IPaintContext g) { }
		protected virtual void Paint (IPaintContext g) { }
		internal virtual void Load (IPaintContext g) { }

		public virtual void Dispose ()
		{
			foreach (ElementBox child in children)
				child.Dispose ();
		}
	}
}
