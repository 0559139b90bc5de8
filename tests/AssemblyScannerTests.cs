/*
 * Scans a temporary folder holding a copy of the xunit assembly and a text file named native.dll.
 * ScanAllTypes must call back only for the managed assembly and pass all of its types. The folder
 * is deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Addins.Setup.Reflection;
using Xunit;

namespace Program.Tests
{
	public class AssemblyScannerTests
	{
		[Fact]
		public void ReportsTheTypesOfTheManagedAssembliesOfAFolder ()
		{
			string dir = Path.Combine (Path.GetTempPath (), "scan-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			try {
				File.Copy (typeof (FactAttribute).Assembly.Location, Path.Combine (dir, "Sample.dll"));
				// This file has a .dll name but is not an assembly, so the scanner must skip it
				// rather than fail.
				File.WriteAllText (Path.Combine (dir, "native.dll"), "not an assembly");
				var found = new Dictionary<string, int> ();
				AssemblyScanner.ScanAllTypes (dir, AssemblyScanOptions.None, (assembly, types) => found.Add (assembly.GetName ().Name, types.Length));
				Assert.Equal (new [] { typeof (FactAttribute).Assembly.GetName ().Name }, found.Keys);
				Assert.Equal (typeof (FactAttribute).Assembly.GetTypes ().Length, found [typeof (FactAttribute).Assembly.GetName ().Name]);
			} finally {
				Directory.Delete (dir, true);
			}
		}
	}
}
