/*
 * Lays out and paints a block-level box. Arrange places the box under its previous sibling, or at
 * the top of its parent's client area, and fits its width into the containing block's inner width.
 * It gives the box a height of at least 2, then records an actual bottom. The next sibling's
 * Arrange reads that value, so siblings must be arranged in order. Paint draws the background and
 * borders, shifted by the container's scroll offset.
 */
using App.Core;
using App.Hierarchy;
using App.Settings2;
namespace Grouping {
    internal sealed class BlockBox : ElementBox {
        /// <summary>
        /// Every new box is display block; Arrange skips the box only when display has become none.
        /// </summary>
        public BlockBox(ElementBox parent, ElementContext context) : base(parent, context) {
            SetDisplay("block");
        }
        protected override void Arrange(IPaintContext g) {
            // A hidden box keeps its old rectangles, location, size and actual bottom, because the
            // reset below is never reached.
            if (GetDisplay() == "none") {
                return;
            }

            ResetRectangles();

            ElementBox previous = BoxUtil.GetPreviousSibling(this);
            double left, top, minWidth, width, height;

            Dimensions location = GetContainingBlock().GetLocation();
            // Worked example: a container at x 10 with padding-left 5 and a 1-wide left border,
            // plus this box's margin-left 8, gives left 24.
            left = location.GetX() + GetContainingBlock().GetPaddingLeft() + GetMarginLeft() + GetContainingBlock().GetBorderLeftWidth();
            // A first child starts at the parent's client top, and a box with no parent keeps its
            // own Y. Otherwise the box starts below the previous sibling's actual bottom and
            // bottom border. The collapsed top margin is added in every case, so a previous bottom
            // of 100, a border of 1 and a margin of 10 give 111.
            top = (previous == null && GetParent() != null ? GetParent().GetClientTop() : GetParent() == null ? GetLocation().GetY() : 0) + CollapseMarginTop((IBoxSizing)previous) + (previous != null ? previous.GetActualBottom() + previous.GetBorderBottomWidth() : 0);
            ((IBoxSizing)this).SetLocation(new Dimensions(left, top));

            // Provisional value only; it is replaced at the end once the height is known.
            SetActualBottom(top);

            minWidth = GetMinimumWidth();
            AvailableSpace space = GetContainingBlock().GetSize();
            // For example, a container 500 wide with padding 10+10 and borders 1+1, and a box with
            // margins 5+5 and borders 2+2, gives 464.
            width = space.GetWidth() - GetContainingBlock().GetPaddingLeft() - GetContainingBlock().GetPaddingRight() - GetContainingBlock().GetBorderLeftWidth() - GetContainingBlock().GetBorderRightWidth() - GetMarginLeft() - GetMarginRight() - GetBorderLeftWidth() - GetBorderRightWidth();
            // An explicit width is resolved against the computed available width, for example for
            // percentages.
            if (GetWidth() != "auto" && !string.IsNullOrEmpty(GetWidth()))
                width = WidthResolver.ParseLength(GetWidth(), width, this, false);

            // Widths under the minimum, and widths of 9999 or more, fall back to the minimum
            // width.
            if (width < minWidth || width >= 9999)
                width = minWidth;

            height = GetActualHeight();
            if (height < 1)
                height = GetSize().GetHeight() + GetBorderTopWidth() + GetBorderBottomWidth();

            if (height < 1)
                height = 2d;

            // A box at most 2 tall with no top or bottom border gets 1px solid top and bottom
            // borders, so it still paints as a line.
            if (height <= 2d && GetBorderTopWidth() < 1d && GetBorderBottomWidth() < 1d) {
                SetBorderTopStyle("solid");
                SetBorderBottomStyle("solid");

                SetBorderTopWidth("1px");
                ((IBoxSizing)this).SetBorderBottomWidth("1px");
            }

            ((IBoxSizing)this).SetSize(new AvailableSpace(width, height));

            // For example, Y 111 with padding 4+4 and height 20 gives an actual bottom of 139.
            SetActualBottom(GetLocation().GetY() + GetPaddingTop() + GetPaddingBottom() + height);
        }

        protected override void Paint(IPaintContext g) {
            Dimensions offset = GetContainer() != null ? GetContainer().GetScrollOffset() : Dimensions.Empty;
            BoundsRect bounds = GetBounds();
            BoundsRect rect = new BoundsRect(bounds.GetX() + offset.GetX(), GetBounds().GetY() + offset.GetY(), GetBounds().GetWidth(), GetBounds().GetHeight());

            // The background is skipped for boxes 2 or less tall.
            if (rect.GetHeight() > 2d && PaintHelper.IsColorVisible(GetBackgroundColor()))
                g.FillRectangle(g.GetSolidBrush(GetBackgroundColor()), rect.GetX(), rect.GetY(), rect.GetWidth(), rect.GetHeight());

            BorderEdges topBrush = g.GetSolidBrush(GetBorderTopColor());
            BorderPainter.DrawBorder(BorderSide.Top, g, this, topBrush, rect);

            // The top border is always drawn; the other three only when the box is taller than 1.
            if (rect.GetHeight() > 1d) {
                BorderEdges leftBrush = g.GetSolidBrush(GetBorderLeftColor());
                BorderPainter.DrawBorder(BorderSide.Left, g, this, leftBrush, rect);

                BorderEdges rightBrush = g.GetSolidBrush(GetBorderRightColor());
                BorderPainter.DrawBorder(BorderSide.Right, g, this, rightBrush, rect);

                BorderEdges bottomBrush = g.GetSolidBrush(GetBorderBottomColor());
                BorderPainter.DrawBorder(BorderSide.Bottom, g, this, bottomBrush, rect);
            }
        }
    }
}
