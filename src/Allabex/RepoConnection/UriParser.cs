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
				var pairs = from parameter in parameters
					let parts = parameter.Split(new[] { '=' }, 2)
					select new {
						Name = System.Uri.UnescapeDataString(parts[0]),
						Value = parts.Length > 1 ? System.Uri.UnescapeDataString(parts[1]) : string.Empty
					};
				
				return pairs.GroupBy(pair => pair.Name).ToDictionary(group => group.Key, group => group.Last().Value);
			}
			
			return new System.Collections.Generic.Dictionary<string, string>();
		}
	}
}
