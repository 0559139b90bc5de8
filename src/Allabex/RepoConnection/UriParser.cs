namespace Allabex.RepoConnection {
	
	using System.Linq;
	
	public static class UriParser {
		
		public static System.Collections.Generic.Dictionary<string, string> GetQueryParameters(System.Uri uri) {
			// Each parameter is split at its first '=' before it is unescaped, so an encoded '&' or
			// '=' stays inside its value.
			var query = uri.GetComponents(System.UriComponents.Query, System.UriFormat.UriEscaped);
			if (!(string.IsNullOrEmpty(query))) {
				var parameters = query.Split('&');
				// A parameter without '=' has an empty value, and a repeated name keeps its last
				// value.
				var paramsDictionary = from p in parameters
					let a = p.Split(new[] { '=' }, 2)
					select new {
						ParName = System.Uri.UnescapeDataString(a[0]),
						ParVal = a.Length > 1 ? System.Uri.UnescapeDataString(a[1]) : string.Empty
					};
				
				return System.Linq.Enumerable.ToDictionary(paramsDictionary.GroupBy(v => v.ParName), g => g.Key, g => g.Last().ParVal);
			}
			
			return new System.Collections.Generic.Dictionary<string, string>();
		}
	}
}
