/*
 * Renders an image element as a box whose single image entry sits in its word list, so line layout
 * measures and places it like a word. Loading starts in Load when the container avoids async or
 * late loading; otherwise it starts on the first Paint. The renderer is created at most once.
 * OnImageLoaded stores the result, marks loading complete and clears WordsMeasured so that the
 * next Load measures again. It then asks the container to refresh. Paint draws the image, an error
 * icon or a loading icon, depending on that state.
 */
using System;
using App.Core;
using App.Hierarchy;
using App.Settings2;
namespace Grouping {
    internal sealed class ImageBox : ElementBox {
        private readonly ImageState imageState;
        private ImageRenderer imageRenderer;
        private bool loadingComplete;

        public ImageBox(ElementBox parent, ElementContext context) : base(parent, context) {
            imageState = new ImageState(this);

            // Adding the state to the words is what makes the image take part in line measurement
            // and placement.
            this.GetWords().Add(imageState);
        }

        public ImageSource GetSource() {
            return imageState.GetImage();
        }

        protected override void Paint(IPaintContext g) {
            // Lazy path: this runs only if Load did not already create the renderer.
            if (imageRenderer == null) {
                imageRenderer = new ImageRenderer(GetContainer(), OnImageLoaded);
                imageRenderer.LoadImage(GetAttribute("src"), GetTag() != null ? GetTag().GetAttributes() : null);
            }

            BoundsRect rect = RectCache.GetFirstValueOrDefault(GetRectangles(), default(BoundsRect));
            Dimensions offset = GetContainer().GetScrollOffset();
            rect.Offset(offset);

            // When clipping is pushed here, it is popped at the end of Paint.
            bool clipped = PaintHelper.ClipByOverflow(g, this);
            PaintBackground(g, rect, true, true);
            BorderPainter.DrawBoxBorders(g, this, rect, true, true);
            BoundsRect imageRect = imageState.GetRectangle();
            imageRect.Offset(offset);
            // The image area loses the vertical borders and padding and moves down by the top
            // ones. For example, Y 50 and height 100 with borders 2+2 and padding 3+3 become Y 55
            // and height 90.
            imageRect.SetHeight(imageRect.GetHeight() - (GetBorderTopWidth() + GetBorderBottomWidth() + GetPaddingTop() + GetPaddingBottom()));
            imageRect.SetY(imageRect.GetY() + (GetBorderTopWidth() + GetPaddingTop()));
            imageRect.SetX(System.Math.Floor(imageRect.GetX()));
            imageRect.SetY(System.Math.Floor(imageRect.GetY()));

            if (imageState.GetImage() != null) {
                if (imageRect.GetWidth() > 0d && imageRect.GetHeight() > 0d) {
                    // An empty source rectangle means the whole image is drawn; otherwise only
                    // that part of the source is drawn.
                    if (imageState.GetImageRectangle() == BoundsRect.Empty) {
                        g.DrawImage(imageState.GetImage(), imageRect);
                    } else {
                        g.DrawImage(imageState.GetImage(), imageRect, imageState.GetImageRectangle());
                    }

                    if (imageState.IsSelected()) {
                        // The highlight is 2 wider than the image and as tall as its line.
                        g.FillRectangle(GetSelectionBrush(g, true), imageState.GetLeft() + offset.GetX(), imageState.GetTop() + offset.GetY(), imageState.GetWidth() + 2d, BoxUtil.GetLineBox(imageState).GetLineHeight());
                    }
                }
            } else if (loadingComplete) {
                // The error icon is drawn only when both sides exceed 19.
                if (loadingComplete && imageRect.GetWidth() > 19 && imageRect.GetHeight() > 19) {
                    PaintHelper.DrawErrorIcon(g, GetContainer(), imageRect);
                }
            } else {
                // While loading, an icon is drawn, plus a light gray outline when both sides
                // exceed 19.
                PaintHelper.DrawLoadingIcon(g, GetContainer(), imageRect);

                if (imageRect.GetWidth() > 19 && imageRect.GetHeight() > 19) {
                    g.DrawRectangle(g.GetPen(BackgroundColor.GetLightGray()), imageRect.GetX(), imageRect.GetY(), imageRect.GetWidth(), imageRect.GetHeight());
                }
            }

            if (clipped) {
                g.PopClip();
            }
        }

        internal override void Load(IPaintContext g) {
            if (!WordsMeasured) {
                if (imageRenderer == null) {
                    // Eager load for containers that avoid async or late loading.
                    if (GetContainer().AvoidsAsyncLoading() || GetContainer().AvoidsLateLoading()) {
                        imageRenderer = new ImageRenderer(GetContainer(), OnImageLoaded);
                        imageRenderer.LoadImage(GetAttribute("src"), GetTag() != null ? GetTag().GetAttributes() : null);
                    }
                }
                
                ((IBoxSizing)this).MeasureWordSpacing(g);

                // This flag keeps measurement to once per load result; OnImageLoaded resets it.
                WordsMeasured = true;
            }

            // The image size is measured on every Load call, not just the first.
            ResourceTracker.MeasureImageSize(imageState);
        }

        public override void Dispose() {
            if (imageRenderer != null) {
                imageRenderer.Dispose();
            }

            base.Dispose();
        }

        private void SetErrorBorder() {
            // The error border is 2px gray, with lighter right and bottom edges.
            SetAllBorders("solid", "2px", "#A0A0A0");
            SetBorderRightColor("#E3E3E3");
            SetBorderBottomColor("#E3E3E3");
        }

        private void OnImageLoaded(ImageSource image, BoundsRect sourceRect, bool isAsync) {
            imageState.SetImage(image);
            imageState.SetImageRectangle(sourceRect);
            loadingComplete = true;
            WordsMeasured = false;

            if (loadingComplete && image == null) {
                SetErrorBorder();
            }

            // Refresh happens unless the container avoids late loading and the callback came
            // synchronously.
            if (!GetContainer().AvoidsLateLoading() || isAsync) {
                CssLength width = new CssLength(GetWidth());
                CssLength height = new CssLength(GetHeight());
                // Layout is requested unless both width and height are positive pixel lengths. For
                // example, width 100px with height 50% requests layout.
                bool layout = width.GetNumber() <= 0d || width.GetUnit() != CssUnit.Pixels || (height.GetNumber() <= 0d || !(height.GetUnit() == CssUnit.Pixels));
                GetContainer().RequestRefresh(layout);
            }
        }
    }
}
