using System;
using System.IO;

namespace App.Core
{
  internal partial class AssemblyLoaderProxy
  {
    /// <summary>
    /// Loads every managed assembly of the directory for inspection in this domain; references
    /// are looked up in the same directory first.
    /// </summary>
    public void LoadFromDirectory(string path)
    {
      DirectoryInfo directory = new DirectoryInfo(path);
      AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, args) => ResolveReflectionOnly(args, directory);
      LoadDirectory(directory);
    }
  }
}
