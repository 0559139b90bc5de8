/*
 * Hands each assembly and its types to a callback, memoizing each Assembly's type array in a
 * static dictionary until ClearAllTypesCache empties it. The path overload builds a separate
 * AppDomain, creates an AssemblyLoaderProxy inside it to load the directory, scans the assemblies
 * it returns, and unloads the domain in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using App.Core;

namespace Mono.Addins.Setup.Reflection
{
	public static class AssemblyScanner
	{
		static readonly Dictionary<Assembly, Type[]> cache = new Dictionary<Assembly, Type[]>();

    public static void ClearAllTypesCache() => cache.Clear();

    public static void ScanAllTypes(Assembly[] assemblies, Action<Assembly, Type[]> typeAnalyzer) => 
      AssemblyScanner.ScanAllTypes(assemblies, AssemblyScanOptions.None, typeAnalyzer);

    public static void ScanAllTypes(Assembly[] assemblies, AssemblyScanOptions scanOptions, Action<Assembly, Type[]> typeAnalyzer)
    {
      // Null or empty input means every assembly of the current domain; assemblies from the global
      // assembly cache are skipped.
      if (assemblies == null || assemblies.Length == 0)
        assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (Assembly assembly in assemblies)
      {
        if (assembly.GlobalAssemblyCache)
          continue;
        Type[] types;
        if (!cache.TryGetValue(assembly, out types))
          cache.Add(assembly, types = assembly.GetLoadableTypes().ToArray());
        typeAnalyzer(assembly, types);
      }
    }

    public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// Types that failed to load appear as nulls in e.Types, so only the loaded ones
				// are kept.
				return e.Types.Where(type => type != null);
			}
		}
    public static void ScanAllTypes(string path, AssemblyScanOptions scanOptions, Action<Assembly, Type[]> typeAnalyzer)
    {
      AppDomain domain = CreateDomain(AppDomain.CurrentDomain);
      try
      {
        Type type = typeof (AssemblyLoaderProxy);
        if (string.IsNullOrEmpty(type.FullName))
          return;
        // The proxy's assembly is loaded from its file into the new domain and Unwrap returns a
        // proxy, so its calls run there.
        AssemblyLoaderProxy proxy = (AssemblyLoaderProxy) domain.CreateInstanceFrom(type.Assembly.Location, type.FullName).Unwrap();
        proxy.LoadFromDirectory(path);
        Assembly[] assemblyArray = proxy.GetReflectionOnlyAssemblies();
        if (assemblyArray == null)
          return;
        AssemblyScanner.ScanAllTypes(assemblyArray, scanOptions, typeAnalyzer);
      }
      finally
      {
        AppDomain.Unload(domain);
      }
    }

		static AppDomain CreateDomain(AppDomain hostDomain)
		{
			// The new domain copies the host's evidence and setup information.
			Evidence baseEvidence = new Evidence(hostDomain.Evidence);
			AppDomainSetup setup = hostDomain.SetupInformation;
			return AppDomain.CreateDomain (
				"DiscoveryRegion", baseEvidence, setup
			);
		}
	}
}
