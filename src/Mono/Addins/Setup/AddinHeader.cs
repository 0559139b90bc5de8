using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mono.Addins.Description;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// What a repository index and a package tell about an add-in. Id is the full id with the
	/// version, as Addin.Id; Dependencies holds the full ids of the add-ins it needs; Image is the
	/// add-in's "Image" property, a file of the package, which in an index is its path beside the
	/// package.
	/// </summary>
	public class AddinHeader
	{
		List<string> dependencies = new List<string> ();
		
		public string Id { get; set; }
		
		public string Namespace { get; set; }
		
		public string Name { get; set; }
		
		public string Version { get; set; }
		
		public string Description { get; set; }
		
		public string Category { get; set; }
		
		public string Image { get; set; }
		
		[XmlArrayItem ("Addin")]
		public List<string> Dependencies {
			get { return dependencies; }
		}
		
		internal static AddinHeader FromDescription (AddinDescription description)
		{
			var header = new AddinHeader {
				Id = description.AddinId,
				Namespace = description.Namespace,
				Name = description.Name,
				Version = description.Version,
				Description = description.Description,
				Category = description.Category,
				Image = description.Properties.GetPropertyValue ("Image")
			};
			header.Dependencies.AddRange (description.MainModule.Dependencies.OfType<AddinDependency> ().Select (d => d.FullAddinId));
			return header;
		}
	}
}
