/*
 * Tracks a text selection over a tree of ElementBox nodes, each of which holds Segment objects.
 * Mouse down, move and up calls update the start and end segments, the character indexes and
 * offsets, and the backward flag. To show the current range, the handler passes itself to each
 * selected segment. To clear it, the handler passes null to every segment in the tree. The index
 * and offset getters swap start and end when backward is set, so callers read the range in
 * left-to-right order.
 */
using System;
using App.Settings2;
using App.Hierarchy;

namespace App.Core
{
	
	internal sealed class SelectionHandler: IDisposable
	{
		readonly ElementBox root;
		readonly aom handler;
		Dimensions startPoint;
		Segment startSegment;
		Segment endSegment;
		/// <summary>
		/// The value -1 marks an index or offset that has no value yet; ClearSelection puts these
		/// fields back to -1.
		/// </summary>
		int startIndex = -1;
		int endIndex = -1;
		double startOffset = -1;
		double endOffset = -1;
		bool backward;
		bool selecting;
		bool doubleClick;
		bool mouseDown;
		bool downOnSelection;
		bool cursorChanged;
		DateTime lastMouseDown;
		object dragData;
		
		public SelectionHandler(ElementBox root)
		{
			Guard.A (root, "root");
			this.root = root;
			handler = new aom (this, root.c());
		}
		
		public void SelectAll(ISelectionHost sink)
		{
			if (root.c().E()) {
				ClearSelection();
				AttachRecursive(root);
				sink.D();
			}
		}

		public void SelectWord(ISelectionHost sink, Dimensions location)
		{
			if (root.c().E()) {
				Segment segment = BoxUtil.b (root, location);
				if (segment != null) {
					segment.A (this);
					startPoint = location;
					startSegment = endSegment = segment;
					sink.D();
				}
			}
		}
		
		public void HandleMouseDown(ISelectionHost sink, Dimensions location, bool isDown)
		{
			bool clear = !isDown;
			if (isDown) {
				mouseDown = true;
				// Two presses less than 400 ms apart count as a double click, and the move that
				// follows then extends without character indexes.
				doubleClick = (DateTime.Now - lastMouseDown).TotalMilliseconds < 400;
				lastMouseDown = DateTime.Now;
				downOnSelection = false;
				
				if (root.c().E () && sink.A()) {
					Segment segment = BoxUtil.b (root, location);
					// A press on a segment that already holds the selection is noted so that a
					// later move can start a drag instead of a new selection.
					if (segment != null && segment.J()) {
						downOnSelection = true;
					} else {
						clear = true;
					}
				}
				else if (sink.a()) {
					Segment segment = BoxUtil.b (root, location);
					ElementBox box = BoxUtil.a (root, location);
					if(root.c().e()) {
						handler.A (sink, segment, box);
					}
					clear = segment == null || !segment.J();
				}
			}
			if (clear) {
				ClearSelection();
				sink.D();
			}
		}
		
		public bool HandleMouseUp(ISelectionHost sink, bool isUp)
		{
			bool result = false;
			mouseDown = false;
			if (root.c().E()) {
				result = selecting;
				if (!selecting && isUp)
				{
					if (downOnSelection)
					{
						ClearSelection();
						sink.D();
					}
				}
				downOnSelection = false;
				selecting = false;
			}
			// Returns true if a selection drag took place, or if the button was held for more than
			// one second.
			result = result || DateTime.Now - lastMouseDown > TimeSpan.FromSeconds(1);
			return result;
		}

		public void HandleMouseMove(ISelectionHost sink, Dimensions location)
		{
			if (root.c().E () && mouseDown && sink.A()) {
				if (downOnSelection) {
					// Dragging the selection begins only after the button has been held for more
					// than 200 ms.
					if ((DateTime.Now - lastMouseDown).TotalMilliseconds > 200) {
						StartDrag (sink);
					}
				} else {
					ExtendTo (sink, location, !doubleClick);
					// A selection exists only when its ends differ in segment or in character
					// index, so a plain click does not count.
					selecting = startSegment != null && endSegment != null && (startSegment != endSegment || startIndex != endIndex);
				}
			}
			else {
				ElementBox box = BoxUtil.a (root, location);
				if (box != null) {
					cursorChanged = true;
					sink.C();
				}
				else if (root.c().E ()) {
					Segment segment = BoxUtil.b (root, location);
					// The cursor changes over an unselected segment, or over the part of a
					// selected segment that lies outside its j()/k() and L() bounds.
					cursorChanged = segment != null && !segment.b() && (!segment.J() || (segment.j() >= 0 && segment.e() + segment.k() > location.a()) || (segment.L() >= 0 && segment.e() + segment.L() < location.a()));
					if (cursorChanged) {
						sink.c();
					} else {
						sink.b();
					}
				}
				else if (cursorChanged) {
					sink.b();
				}
			}
		}
		
		public void HandleMouseLeave(ISelectionHost sink)
		{
			if (cursorChanged) {
				cursorChanged = false;
				sink.b();
			}
		}
		
		public void CopySelection()
		{
			if (root.c().E ()) {
				String path = BoxUtil.A (root, aoc.dD, true);
				String key = BoxUtil.c (root);
				if (!String.IsNullOrEmpty(key)) {
					root.c().A().C (path, key);
				}
			}
		}
		
		public String GetSelectedText()
		{
			if (!root.c().E ()) {
				return null;
			}
			return BoxUtil.c (root);
		}
		
		public String GetSelectedContent()
		{
			if (!root.c().E ()) {
				return null;
			}
			return BoxUtil.A (root, aoc.dD, true);
		}

		public int GetSelectionStartIndex(Segment segment)
		{
			// Returns -1 for any segment that is not the left end of the range; the other three
			// getters follow the same rule.
			if (segment != (backward ? endSegment : startSegment)) {
				return -1;
			}
			return backward ? endIndex : startIndex;
		}

		public int GetSelectionEndIndex(Segment segment)
		{
			if (segment != (backward ? startSegment : endSegment)) {
				return -1;
			}
			return backward ? startIndex : endIndex;
		}

		public double GetSelectionStartOffset(Segment segment)
		{
			if (segment != (backward ? endSegment : startSegment)) {
				return -1;
			}
			return backward ? endOffset : startOffset;
		}

		public double GetSelectionEndOffset(Segment segment)
		{
			if (segment != (backward ? startSegment : endSegment)) {
				return -1;
			}
			return backward ? startOffset : endOffset;
		}

		public void ClearSelection()
		{
			dragData = null;
			DetachRecursive (root);
			startOffset = -1;
			startIndex = -1;
			endOffset = -1;
			endIndex = -1;
			startPoint = Dimensions.GY;
			startSegment = endSegment = null;
		}
		
		public void Dispose()
		{
			handler.Dispose ();
		}
		
		void ExtendTo(ISelectionHost sink, Dimensions location, bool fullWord)
		{
			SegmentList list = BoxUtil.B (root, location);
			if (list != null) {
				Segment segment = BoxUtil.A (list, location);
				// When no segment is under the pointer, it uses the last segment if the pointer is
				// below the list. It uses the first segment if the pointer is left of the first,
				// and the last if right of the last one's h().
				if (segment == null && list.a().Count > 0) {
					if (location.B() > list.c()) {
						segment = list.a()[list.a().Count - 1];
					} else if (location.a() < list.a()[0].e()) {
						segment = list.a()[0];
					} else if (location.a() > list.a()[list.a().Count - 1].h()) {
						segment = list.a()[list.a().Count - 1];
					}
				}
				if (segment != null) {
					if (startSegment == null) {
						startPoint = location;
						startSegment = segment;
						if (fullWord) {
							UpdateIndex (sink, segment, location, true);
						}
					}
					endSegment = segment;
					if (fullWord) {
						UpdateIndex (sink, segment, location, false);
					}
					
					// Detaches every segment before marking again, so segments that left the range
					// after a move lose the handler.
					DetachRecursive (root);
					if (IsMeaningfulChange (location, fullWord)) {
						UpdateDirection();
						MarkRange (root, backward ? endSegment : startSegment, backward ? startSegment : endSegment);
					} else {
						// Clearing endSegment keeps a small jitter from marking a one-point
						// selection while startSegment stays set.
						endSegment = null;
					}
					cursorChanged = true;
					sink.c();
					sink.D();
				}
			}
		}
		
		static void DetachRecursive(ElementBox box)
		{
			foreach (Segment segment in box.j()) {
				segment.A ((SelectionHandler)null);
			}
			foreach (ElementBox child in box.d()) {
				DetachRecursive (child);
			}
		}
		
		void StartDrag(ISelectionHost sink)
		{
			if (dragData == null) {
				String path = BoxUtil.A (root, aoc.dD, true);
				String key = BoxUtil.c (root);
				dragData = sink.d().b (path, key);
			}
			sink.A (dragData);
		}

		public void AttachRecursive(ElementBox box)
		{
			foreach (Segment segment in box.j()) {
				segment.A(this);
			}
			foreach (ElementBox child in box.d()) {
				AttachRecursive(child);
			}
		}

		bool IsMeaningfulChange(Dimensions location, bool fullWord)
		{
			if (!fullWord) {
				return true;
			}
			// A move within 1 px horizontally and under 5 px vertically of the start point is not
			// counted as a change.
			if (Math.Abs (startPoint.a() - location.a()) <= 1 && Math.Abs (startPoint.B() - location.B()) < 5) {
				return false;
			}
			return startSegment != endSegment || startIndex != endIndex;
		}

		void MarkRange(ElementBox box, Segment first, Segment last)
		{
			bool inRange = false;
			MarkRangeRecursive (box, first, last, ref inRange);
		}

		/// <summary>
		/// Goes depth-first, a box's own segments before its children. inRange is shared by ref, so
		/// the range can cross boxes. It returns true at last, or right after first when first
		/// equals last, which ends the walk; if first is never found, nothing is marked.
		/// </summary>
		bool MarkRangeRecursive(ElementBox box, Segment first, Segment last, ref bool inRange)
		{
			foreach (Segment segment in box.j()) {
				if (!inRange && segment == first) {
					inRange = true;
				}
				if (inRange) {
					segment.A (this);
					if (first == last || segment == last) {
						return true;
					}
				}
			}
			foreach (ElementBox child in box.d()) {
				if (MarkRangeRecursive (child, first, last, ref inRange)) {
					return true;
				}
			}
			return false;
		}
		
		void UpdateIndex(ISelectionHost sink, Segment segment, Dimensions location, bool isStart)
		{
			int index;
			double offset;
			ComputeCharIndex (sink, segment, location, isStart, out index, out offset);
			if (isStart) {
				startIndex = index;
				startOffset = offset;
			} else {
				endIndex = index;
				endOffset = offset;
			}
		}

		static void ComputeCharIndex(ISelectionHost sink, Segment segment, Dimensions location, bool isStart, out int index, out double offset)
		{
			index = 0;
			offset = 0;
			double position = location.a() - segment.e();
			// A segment with no text gets -1 for both values.
			if (segment.D() == null) {
				index = -1;
				offset = -1;
			} else if (position > segment.f() - segment.d().az() || location.B() > BoxUtil.A(segment).c()) {
				index = segment.D().Length;
				offset = segment.f();
			} else if (position > 0) {
				int charIndex;
				double charOffset;
				// The end point is allowed 1.5 times segment.l() of extra width, which lets the
				// end point catch a character that the pointer only partly covers. A point at or
				// left of the segment start keeps index 0 and offset 0.
				double maxWidth = position + (isStart ? 0 : 1.5 * segment.l());
				sink.A(segment.D(), segment.d().Bc(), maxWidth, out charIndex, out charOffset);
				index = charIndex;
				offset = charOffset;
			}
		}

		void UpdateDirection()
		{
			// In one segment the character indexes decide the direction; in the same list the x
			// positions decide; otherwise F() of the start segment is compared with I() of the end
			// segment.
			if (startSegment == endSegment) {
				backward = startIndex > endIndex;
			} else if (BoxUtil.A(startSegment) == BoxUtil.A(endSegment)) {
				backward = startSegment.e() > endSegment.e();
			} else {
				backward = startSegment.F() >= endSegment.I();
			}
		}
	}
}
