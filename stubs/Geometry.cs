// Stand-in for the geometry types of the HTML renderer the program embedded (not served by any
// registry): points, sizes and rectangles that hold and return their values.
using System;

namespace App.Settings2
{
	/// <summary>A point.</summary>
	internal struct Dimensions
	{
		double x, y;

		public static readonly Dimensions Empty = new Dimensions ();

		/// <summary>No point.</summary>
		public static readonly Dimensions GY = new Dimensions (-1, -1);

		public Dimensions (double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public double GetX () { return x; }
		public double GetY () { return y; }
		public double a () { return x; }
		public double B () { return y; }
	}

	/// <summary>A size; a() is the width and B() the height, a (double) sets the height.</summary>
	internal struct AvailableSpace
	{
		double width, height;

		public AvailableSpace (double width, double height)
		{
			this.width = width;
			this.height = height;
		}

		public double GetWidth () { return width; }
		public double GetHeight () { return height; }
		public double a () { return width; }
		public double B () { return height; }
		public void a (double value) { height = value; }
	}

	/// <summary>A rectangle.</summary>
	internal struct BoundsRect : IEquatable<BoundsRect>
	{
		double x, y, width, height;

		public static readonly BoundsRect Empty = new BoundsRect ();

		public BoundsRect (double x, double y, double width, double height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public double GetX () { return x; }
		public double GetY () { return y; }
		public double GetWidth () { return width; }
		public double GetHeight () { return height; }
		public void SetX (double value) { x = value; }
		public void SetY (double value) { y = value; }
		public void SetHeight (double value) { height = value; }

		public void Offset (Dimensions offset)
		{
			x += offset.GetX ();
			y += offset.GetY ();
		}

		public bool Contains (Dimensions point)
		{
			return point.GetX () >= x && point.GetX () < x + width && point.GetY () >= y && point.GetY () < y + height;
		}

		public bool Equals (BoundsRect other) { return x == other.x && y == other.y && width == other.width && height == other.height; }
		public override bool Equals (object obj) { return obj is BoundsRect && Equals ((BoundsRect) obj); }
		public override int GetHashCode () { return (x + y * 7 + width * 13 + height * 17).GetHashCode (); }
		public static bool operator == (BoundsRect a, BoundsRect b) { return a.Equals (b); }
		public static bool operator != (BoundsRect a, BoundsRect b) { return !a.Equals (b); }
	}
}
