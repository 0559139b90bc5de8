namespace Mono.Addins.Setup
{
	/// <summary>
	/// A registered repository as the registry's setup file keeps it. Id names its cache folder.
	/// </summary>
	public class RepositoryRecord: AddinRepository
	{
		string name;
		
		public string Id { get; set; }
		
		public bool Enabled { get; set; }
		
		public ConnectionSettings ConnectionSettings { get; set; }
		
		/// <summary>
		/// The name that the repository index gives, else the address.
		/// </summary>
		public string Name {
			get { return name ?? ConnectionSettings.Address; }
			set { name = value; }
		}
		
		public string Title {
			get { return Name; }
		}
	}
}
