// Stand-in for the image loading of the HTML renderer the program embedded (not served by any
// registry): images are read from files, at once; other sources give no image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace App.Settings2
{
	internal class ImageSource
	{
		public ImageSource (Image image)
		{
			Image = image;
		}

		public Image Image { get; private set; }
	}

	internal class ImageRenderer : IDisposable
	{
		readonly Action<ImageSource, BoundsRect, bool> loaded;
		Image image;

		public ImageRenderer (HtmlContainer container, Action<ImageSource, BoundsRect, bool> loaded)
		{
			this.loaded = loaded;
		}

		public void LoadImage (string source, IDictionary<string, string> attributes)
		{
			if (!string.IsNullOrEmpty (source) && File.Exists (source))
				image = Image.FromFile (source);
			loaded (image != null ? new ImageSource (image) : null, BoundsRect.Empty, false);
		}

		public void Dispose ()
		{
			if (image != null)
				image.Dispose ();
		}
	}

	internal static class ResourceTracker
	{
		/// <summary>Gives the image's segment the size of the image.</summary>
		public static void MeasureImageSize (ImageState state)
		{
			BoundsRect rect = state.GetRectangle ();
			Image image = state.GetImage () != null ? state.GetImage ().Image : null;
			state.SetRectangle (new BoundsRect (rect.GetX (), rect.GetY (), image != null ? image.Width : 20, image != null ? image.Height : 20));
		}
	}
}
