/*
 * Loads assemblies into the reflection-only context of whatever AppDomain an instance lives in,
 * and being a MarshalByRefObject lets another domain drive it through a proxy. Paths or a
 * directory seed the context, LoadDependencies walks the reference graph of what is loaded, and
 * ResolveReflectionOnly serves lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Addins.Database;

namespace App.Core
{
  internal partial class AssemblyLoaderProxy : MarshalByRefObject
  {
    /// <summary>
    /// ToArray hands back a separate array from the one ReflectionOnlyGetAssemblies returned.
    /// </summary>
    public Assembly[] GetReflectionOnlyAssemblies() => AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().ToArray();

    public void LoadReflectionOnlyAssemblies(IEnumerable<string> paths)
    {
      foreach (string path in paths)
      {
        // Only a missing file is skipped; any other load failure propagates and ends the loop.
        try
        {
          Assembly.ReflectionOnlyLoadFrom(path);
        }
        catch (FileNotFoundException ex)
        {
        }
      }
    }

    public void LoadDependencies() => AssemblyLoaderProxy.LoadReferencedAssemblies();

    private static void LoadDirectory(DirectoryInfo directory)
    {
      Assembly[] loaded = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies();
      // Skips each DLL whose file name matches, ignoring case, that of an assembly already in the
      // context, then keeps only files Util.IsManagedAssembly accepts.
      foreach (FileInfo file in directory.GetFiles("*.dll").Where(candidate => loaded.FirstOrDefault(assembly => string.Compare(Path.GetFileName(assembly.Location), candidate.Name, StringComparison.OrdinalIgnoreCase) == 0) == null).Where(candidate => Util.IsManagedAssembly(candidate.FullName)))
        Assembly.ReflectionOnlyLoadFrom(file.FullName);
      AssemblyLoaderProxy.TryLibZReflectionOnlyLoad();
    }

    private static void TryLibZReflectionOnlyLoad()
    {
      // SingleOrDefault throws if more than one reference has this name; each missing step below
      // ends the hook quietly.
      AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetReferencedAssemblies().SingleOrDefault(name => name.Name.Equals("LibZ.Bootstrap"));
      if (assemblyName == null)
        return;
      Assembly assembly = Assembly.Load(assemblyName);
      if (assembly == null)
        return;
      Type type = assembly.GetType("LibZ.Bootstrap.LibZResolver");
      if (type == null)
        return;
      MethodInfo method = type.GetMethod("TryReflectionOnlyLoad", BindingFlags.Static | BindingFlags.Public);
      if (method == null)
        return;
      method.Invoke(null, null);
    }

    private static void LoadReferencedAssemblies()
    {
      // Depth-first walk seeded with every reflection-only assembly; keyed by simple name, so each
      // name is loaded once even when references ask for different versions.
      Assembly[] assemblyArray = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies();
      Hashtable hashtable = new Hashtable();
      Stack<AssemblyName> stack = new Stack<AssemblyName>();
      foreach (Assembly assembly in assemblyArray)
        stack.Push(assembly.GetName());
      while (stack.Count > 0)
      {
        AssemblyName assemblyRef = stack.Pop();
        if (!hashtable.ContainsKey(assemblyRef.Name))
        {
          hashtable.Add(assemblyRef.Name, assemblyRef);
          // A reference that cannot be found stays in the hashtable, so it is not retried.
          try
          {
            AssemblyName[] references = Assembly.ReflectionOnlyLoad(assemblyRef.FullName).GetReferencedAssemblies();
            // Pushing in reverse makes references pop in declared order: [A, B, C] is pushed C, B,
            // A and A is visited first.
            for (int i = references.Length - 1; i >= 0; i--)
              stack.Push(references[i]);
          }
          catch (FileNotFoundException ex)
          {
          }
        }
      }
    }

    private static Assembly ResolveReflectionOnly(ResolveEventArgs args, DirectoryInfo directory)
    {
      Assembly assembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(loaded => string.Equals(loaded.FullName, args.Name, StringComparison.OrdinalIgnoreCase));
      if (assembly != null)
        return assembly;
      AssemblyName assemblyName = new AssemblyName(args.Name);
      string path = Path.Combine(directory.FullName, assemblyName.Name + ".dll");
      return !File.Exists(path) ? Assembly.ReflectionOnlyLoad(args.Name) : Assembly.ReflectionOnlyLoadFrom(path);
    }
  }
}
