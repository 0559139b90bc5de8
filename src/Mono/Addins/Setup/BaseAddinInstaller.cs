using System;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Base class for addin installers.
	/// </summary>
	/// <remarks>
	/// This class can be used as a base for installer classes that install
	/// addins.
	/// </remarks>
	public abstract class BaseAddinInstaller: IAddinInstaller
	{
		/// <summary>
		/// Null means add-in ids are used exactly as given.
		/// </summary>
		string appNamespace;
		
		/// <summary>
		/// Installs a set of add-ins
		/// </summary>
		/// <param name="reg">
		/// Add-in registry.
		/// </param>
		/// <param name="message">
		/// Default installation message
		/// </param>
		/// <param name="addins">
		/// Set of addins to install
		/// </param>
		public abstract void InstallAddins (AddinRegistry reg, string message, string[] addins);

		/// <summary>
		/// Gets or sets the application namespace
		/// </summary>
		/// <value>
		/// Application namespace to use in order to resolve add-in ids.
		/// </value>
		public string ApplicationNamespace {
			get { return appNamespace; }
			set { appNamespace = value; }
		}
		
		/// <summary>
		/// Resolves an add-in identifier using the application namespace
		/// </summary>
		/// <param name="addin">
		/// Add-in to resolve.
		/// </param>
		/// <returns>
		/// The resolved add-in id, or null if it is not a valid id
		/// </returns>
		public string ResolveFullId (string addin)
		{
			// An existing file path is checked before id resolution. The package's own id is
			// returned without the namespace prefix or the validity check.
			if (System.IO.File.Exists (addin)) {
				// Add-in from package file
				Package p = Package.FromFile (addin);
				return p.Id;
			}
			else {
				// With namespace "App", "Foo" becomes "App.Foo". "::Foo" is kept as is, and so is
				// every id when no namespace is set.
				string id = (addin.StartsWith ("::") || ApplicationNamespace == null) ? addin : ApplicationNamespace + "." + addin;
				if (!AddinExtensions.IsValidId (id))
					return null;
				return id;
			}
		}
	}
}
