/*
 * Loads images embedded as manifest resources, falling back to the executing assembly's resources
 * when the given assembly has no match. By default the decoded image is redrawn into a plain
 * bitmap.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Linq;

namespace Mono.Addins.Setup.Gui
{
	public static class ImageServices
	{
		public static Assembly ResolveStockIconsAssembly ()
		{
			return Assembly.GetExecutingAssembly();
		}
		
		/// <summary>
		/// A new Bitmap defaults to 32bpp ARGB, so a palette-indexed source comes back as a
		/// directly drawable copy.
		/// </summary>
		public static Image CreateNonIndexedImage (Image source)
		{ 
			var bitmap = new Bitmap(source.Width, source.Height);
			using (var g = Graphics.FromImage(bitmap)) 
			{
				g.DrawImage(source, 
				            new Rectangle(0, 0, source.Width, source.Height), 
				            0, 0, source.Width, source.Height, GraphicsUnit.Pixel);
			}
			
			return bitmap; 
		}

		public static Image GetImage (string name, Assembly assembly, string prefix = null, bool notIndexed = true)
		{
			// For example, prefix "icons" and name "a.png" give "icons.a.png".
			var fullName = string.IsNullOrEmpty (prefix) ? name : prefix + "." + name;

			var names = assembly.GetManifestResourceNames ();
			
			// Matches are tried in order: the exact prefixed name, the exact bare name, then any
			// name ending in name.
			var resourceName = names.FirstOrDefault (n => n.Equals(fullName)) ??
							   names.FirstOrDefault (n => n.Equals(name)) ??
			                   names.FirstOrDefault (n => n.EndsWith(name));

			if (resourceName == null) {
				var stockAssembly = ResolveStockIconsAssembly();
				// This stops the recursion once the stock assembly itself has no match.
				if (assembly == stockAssembly)
					return null;
				return GetImage (name, stockAssembly, prefix);
			}
			
			var stream = assembly.GetManifestResourceStream (resourceName);
			var image = Image.FromStream (stream);
			// The stream stays open here because an image from Image.FromStream needs its stream
			// while it is in use.
			if (!notIndexed)
				return image;
			// The copy does not need the decoded image or its stream.
			using (stream)
			using (image)
				return CreateNonIndexedImage (image);
		}
	}
}
