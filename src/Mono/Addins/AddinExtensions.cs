using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Addins.Description;

namespace Mono.Addins
{
	/// <summary>
	/// Members of the package's registry, engine and add-in classes that the setup layer uses and
	/// the package does not have.
	/// </summary>
	public static class AddinExtensions
	{
		const BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		
		/// <summary>
		/// The package keeps one domain for each registry, so the domain is not used.
		/// </summary>
		public static void Update (this AddinRegistry registry, IProgressStatusListener listener, string domain)
		{
			registry.Update (new ProgressStatusAdapter (listener));
		}
		
		public static void Rebuild (this AddinRegistry registry, IProgressStatusListener listener, string domain)
		{
			registry.Rebuild (new ProgressStatusAdapter (listener));
		}
		
		public static AddinDescription GetAddinDescription (this AddinRegistry registry, IProgressStatusListener listener, string file)
		{
			return registry.GetAddinDescription (new ProgressStatusAdapter (listener), file);
		}
		
		/// <summary>
		/// Like GetAddin (id, exactVersionMatch), but also finds an add-in registered for
		/// uninstall when includePendingUninstall is true.
		/// </summary>
		public static Addin GetAddin (this AddinRegistry registry, string id, bool exactVersionMatch, bool includePendingUninstall)
		{
			Addin addin = registry.GetAddin (id, exactVersionMatch);
			if (addin == null && includePendingUninstall)
				addin = GetInstalledAddins (registry).FirstOrDefault (a => a.Id == id);
			return addin;
		}
		
		/// <summary>
		/// Ids of the add-ins registered for uninstall, which the next update removes.
		/// </summary>
		public static string[] GetPendingUninstalls (this AddinRegistry registry)
		{
			return GetInstalledAddins (registry).Where (a => registry.IsRegisteredForUninstall (a.Id)).Select (a => a.Id).ToArray ();
		}
		
		/// <summary>
		/// The given add-ins and the disabled add-ins they need, which enabling them enables too.
		/// </summary>
		public static IEnumerable<Addin> ResolveEnabledDependencies (this AddinRegistry registry, string[] ids)
		{
			var result = new List<Addin> ();
			foreach (string id in ids)
				AddDependencies (registry, registry.GetAddin (id), result);
			return result;
		}
		
		static void AddDependencies (AddinRegistry registry, Addin addin, List<Addin> result)
		{
			if (addin == null || result.Contains (addin))
				return;
			result.Add (addin);
			foreach (AddinDependency dep in addin.Description.MainModule.Dependencies.OfType<AddinDependency> ()) {
				Addin da = registry.GetAddin (dep.FullAddinId);
				if (da != null && !da.Enabled)
					AddDependencies (registry, da, result);
			}
		}
		
		/// <summary>
		/// The given add-ins and the enabled add-ins that depend on them, which disabling them
		/// disables too.
		/// </summary>
		public static IEnumerable<Addin> ResolveDisabledDependencies (this AddinRegistry registry, string[] ids)
		{
			var result = new List<Addin> ();
			foreach (string id in ids)
				AddDependents (registry, registry.GetAddin (id), result);
			return result;
		}
		
		static void AddDependents (AddinRegistry registry, Addin addin, List<Addin> result)
		{
			if (addin == null || result.Contains (addin))
				return;
			result.Add (addin);
			foreach (Addin a in registry.GetAddins ()) {
				if (a.Enabled && DependsOn (a, addin.Id))
					AddDependents (registry, a, result);
			}
		}
		
		/// <summary>
		/// True when the add-in needs the add-in with the given id, whatever its version.
		/// </summary>
		internal static bool DependsOn (Addin addin, string id)
		{
			string name = Addin.GetIdName (id);
			return addin.Description.MainModule.Dependencies.OfType<AddinDependency> ().Any (d => Addin.GetIdName (d.FullAddinId) == name);
		}
		
		/// <summary>
		/// Initializes the engine on the folders of an existing registry.
		/// </summary>
		public static void Initialize (this AddinEngine engine, AddinRegistry registry)
		{
			engine.Initialize (registry.RegistryPath, (string) GetField (registry, "addinsDir"), (string) GetField (registry, "databaseDir"), (string) GetField (registry, "startupDirectory"));
		}
		
		/// <summary>
		/// The name and version shown for an add-in, for example "Base tools 1.0".
		/// </summary>
		public static string GetFullName (this Addin addin)
		{
			return addin.Name + " " + addin.Version;
		}
		
		/// <summary>
		/// An id is a name of letters, digits, '.', '_' and '-', optionally starting with "::" and
		/// followed by ",version".
		/// </summary>
		public static bool IsValidId (string id)
		{
			if (string.IsNullOrEmpty (id))
				return false;
			string name = Addin.GetIdName (id);
			if (name.StartsWith ("::"))
				name = name.Substring (2);
			return name.Length > 0 && name.All (c => char.IsLetterOrDigit (c) || "._-".IndexOf (c) >= 0) &&
				Addin.GetIdVersion (id).All (c => char.IsLetterOrDigit (c) || c == '.');
		}
		
		/// <summary>
		/// Add-ins and roots of the registry, including those registered for uninstall, which the
		/// package's public methods leave out.
		/// </summary>
		static IEnumerable<Addin> GetInstalledAddins (AddinRegistry registry)
		{
			object database = GetField (registry, "database");
			MethodInfo method = database.GetType ().GetMethod ("GetInstalledAddins", InstanceFlags);
			object flags = Enum.ToObject (method.GetParameters () [1].ParameterType, 3);
			return (IEnumerable<Addin>) method.Invoke (database, new [] { GetField (registry, "currentDomain"), flags });
		}
		
		static object GetField (AddinRegistry registry, string name)
		{
			return typeof (AddinRegistry).GetField (name, InstanceFlags).GetValue (registry);
		}
	}
}
