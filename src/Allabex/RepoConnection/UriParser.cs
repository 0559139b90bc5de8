namespace Allabex.RepoConnection {
	
	using System.Linq;
	
	public static class UriParser {
		
		public static System.Collections.Generic.Dictionary<string, string> GetQueryParameters(System.Uri uri) {
			// Values are unescaped before splitting, so an encoded '&' or '=' inside a value
			// changes how it splits.
			var query = uri.GetComponents(System.UriComponents.Query, System.UriFormat.Unescaped);
			if (!(string.IsNullOrEmpty(query))) {
				var parameters = query.Split('&');
				// A parameter without '=' throws IndexOutOfRangeException, and a repeated name
				// makes ToDictionary throw ArgumentException; text after a second '=' is dropped.
				var paramsDictionary = from p in parameters
					let a = p.Split('=')
					select new {
						ParName = a[0],
						ParVal = a[1]
					};
				
				return System.Linq.Enumerable.ToDictionary(paramsDictionary, v => v.ParName, v => v.ParVal);
			}
			
			return new System.Collections.Generic.Dictionary<string, string>();
		}
	}
}
