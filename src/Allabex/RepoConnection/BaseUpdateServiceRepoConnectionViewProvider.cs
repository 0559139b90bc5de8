/*
 * Labels the update-service repository type and accepts URLs whose scheme is ks.http or ks.https,
 * for a connection view of type T.
 */
namespace Allabex.RepoConnection {
	public class BaseUpdateServiceRepoConnectionViewProvider<T>:Mono.Addins.Setup.Gui.BaseRepoConnectionViewProvider<T> where T:class, Mono.Addins.Setup.Gui.IRepoConnectionView, new () {
		public override string RepoType {
			get {
				return Properties.Resources.RepoType_UpdateServiceRepository;
			}
		}
		
		public override bool IsSupportedUrl(string url) {
			System.Uri validatedUri;
			// Both schemes put ks. in front of the standard http and https names, and a relative
			// or malformed URL fails TryCreate and yields false.
			return System.Uri.TryCreate(url, System.UriKind.Absolute, out validatedUri) && ((validatedUri.Scheme == string.Format("ks.{0}", System.Uri.UriSchemeHttp)) || (validatedUri.Scheme == string.Format("ks.{0}", System.Uri.UriSchemeHttps)));
		}
	}
}
