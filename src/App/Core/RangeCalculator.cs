/*
 * Computes a width and height from lower and upper size limits, using the sizes read back from the
 * BoundsTracker through bounds.g(). Each method sets a space on the tracker with bounds.A, calls
 * bounds.A with the context, and then reads bounds.g() again. ComputeRangeWithFlags chooses its
 * first space from the two auto-size flags and may call itself once more.
 */
using System;
using App.Settings2;

namespace App.Core
{
	
	internal static class RangeCalculator
	{
		public static AvailableSpace ComputeRange(IPaintContext context, BoundsTracker bounds, AvailableSpace minSize, AvailableSpace maxSize)
		{
			bounds.A (context);
			// A maxSize width or height of zero or less means that dimension has no upper limit.
			if (maxSize.a() > 0) {
				if (maxSize.a() < bounds.g().a()) {
					bounds.A (new AvailableSpace (maxSize.a(), 0));
					bounds.A (context);
				}
			}
			double width, height, limitedWidth;
			if (maxSize.a() > 0) {
				// The tracked width is cut to a whole number before the limit is applied. For
				// example, maxSize width 300, tracked width 412.7 and minSize width 350 give
				// Min(300, 412) = 300, then Max(300, 350) = 350.
				limitedWidth = Math.Min (maxSize.a(), (int)bounds.g().a());
			} else {
				AvailableSpace current = bounds.g();
				limitedWidth = (int)current.a();
			}
			width = Math.Max (limitedWidth, minSize.a());
			// When the minimum width is above the tracked width, the wider space is set and the
			// tracker is called again; the height below is read after that.
			if (width > bounds.g().a()) {
				bounds.A (new AvailableSpace (width, 0));
				bounds.A (context);
			}
			double limitedHeight;
			if (maxSize.B() > 0) {
				limitedHeight = Math.Min (maxSize.B(), (int)bounds.g().B());
			} else {
				AvailableSpace current = bounds.g();
				limitedHeight = (int)current.B();
			}
			height = Math.Max (limitedHeight, minSize.B());
			return new AvailableSpace (width, height);
		}
		
		public static AvailableSpace ComputeRangeWithFlags(IPaintContext context, BoundsTracker bounds, AvailableSpace size, AvailableSpace maxSize, AvailableSpace preferredSize, bool autoSize, bool autoSizeHeightOnly)
		{
			// autoSize starts from a zero space, autoSizeHeightOnly keeps only the given width,
			// and otherwise the full size is set.
			if (autoSize) {
				bounds.A (new AvailableSpace (0, 0));
			} else if (autoSizeHeightOnly) {
				bounds.A (new AvailableSpace (size.a(), 0));
			} else {
				bounds.A (size);
			}
			bounds.A (context);
			AvailableSpace result = size;
			if (autoSize || autoSizeHeightOnly) {
				if (autoSize) {
					// A positive preferred width below the tracked width takes priority over
					// widening to maxSize.
					if (preferredSize.a() > 0 && preferredSize.a() < bounds.g().a()) {
						bounds.A (preferredSize);
						bounds.A (context);
					} else if (maxSize.a() > 0 && maxSize.a() > bounds.g().a()) {
						bounds.A (new AvailableSpace (maxSize.a(), 0));
						bounds.A (context);
					}
					result = bounds.g();
				} else if (Math.Abs (size.B() - bounds.g().B()) > 0.01) {
					double previousWidth = size.a();
					// Uses the maxSize height when it is positive and above the tracked height;
					// otherwise it uses the tracked height.
					double height = maxSize.B() > 0 && maxSize.B() > bounds.g().B() ? maxSize.B() : bounds.g().B();
					result.a(height);
					if (Math.Abs (previousWidth - size.a()) > 0.01) {
						return ComputeRangeWithFlags (context, bounds, size, maxSize, preferredSize, false, true);
					}
				}
			}
			return result;
		}
	}
}
