/*
 * Labels the SQL Server repository type and decides which URLs it handles, for a connection view
 * of type T.
 */
namespace Allabex.RepoConnection {
	public class BaseMsSqlRepoConnectionViewProvider<T>:Mono.Addins.Setup.Gui.BaseRepoConnectionViewProvider<T> where T:class, Mono.Addins.Setup.Gui.IRepoConnectionView, new () {
		public override string RepoType {
			get {
				return Properties.Resources.RepoType_MSSQLRepository;
			}
		}
		
		public override bool IsSupportedUrl(string url) {
			System.Uri validatedUri;
			return System.Uri.TryCreate(url, System.UriKind.Absolute, out validatedUri) && (validatedUri.Scheme == "ks.mssql");
		}
	}
}
