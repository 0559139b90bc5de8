using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// An extensible application, described by a pkg-config file (.pc) that names its add-in
	/// folders in the variables MonoAddinsRegistry (required), MonoAddinsRoot (startup folder),
	/// MonoAddinsInstallPath and MonoAddinsCachePath. Name is the file's name.
	/// </summary>
	public class Application
	{
		public string Name { get; private set; }
		
		public string Description { get; private set; }
		
		public string RegistryPath { get; private set; }
		
		public string StartupPath { get; private set; }
		
		public string AddinsPath { get; private set; }
		
		public string AddinCachePath { get; private set; }
		
		/// <summary>
		/// Null when the file has no MonoAddinsRegistry variable.
		/// </summary>
		internal static Application FromPcFile (string file)
		{
			var values = new Dictionary<string, string> ();
			foreach (string line in File.ReadAllLines (file)) {
				Match m = Regex.Match (line, @"^\s*([\w.]+)\s*([=:])\s*(.*?)\s*$");
				if (!m.Success)
					continue;
				// Variables are "name=value" and fields "Name: value"; both may use ${variable}.
				string value = Regex.Replace (m.Groups [3].Value, @"\$\{(\w+)\}", v => {
					string variable;
					return values.TryGetValue (v.Groups [1].Value + "=", out variable) ? variable : string.Empty;
				});
				values [m.Groups [1].Value + m.Groups [2].Value] = value;
			}
			string registry;
			if (!values.TryGetValue ("MonoAddinsRegistry=", out registry))
				return null;
			string description, root, addins, cache;
			values.TryGetValue ("Description:", out description);
			values.TryGetValue ("MonoAddinsRoot=", out root);
			values.TryGetValue ("MonoAddinsInstallPath=", out addins);
			values.TryGetValue ("MonoAddinsCachePath=", out cache);
			return new Application {
				Name = Path.GetFileNameWithoutExtension (file),
				Description = description,
				RegistryPath = registry,
				StartupPath = root,
				AddinsPath = addins,
				AddinCachePath = cache
			};
		}
	}
}
