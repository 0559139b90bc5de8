/*
 * Holds a named list of file descriptors and is marked serializable.
 */
namespace App.Settings2 {
	[System.SerializableAttribute()]
	internal class PackageList {
		public string Name { get; set; }
		
		public System.Collections.Generic.List<FileDescriptor> Entries { get; set; }
	}
}
