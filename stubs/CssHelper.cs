// Stand-in for the style sheet parser of the HTML renderer the program embedded (not served by any
// registry): style sheets are kept as text, and HtmlTextPainter reads "white-space: pre-line" only.
namespace App.Settings2
{
	public static class CssHelper
	{
		/// <summary>
		/// The style sheet; the flag (combine with the default sheet) changes nothing, as the
		/// stand-in has no default sheet.
		/// </summary>
		public static string A (string css, bool combineWithDefaults)
		{
			return css;
		}
	}
}
