using System;
using System.IO;

namespace Allabex.UpdateService.Client
{
	/// <summary>
	/// A file or folder of an application version offered by an update source.
	/// </summary>
	public interface IUpdateItemInfo
	{
		FileAttributes Attributes { get; }

		string BaseDir { get; set; }

		string Checksum { get; set; }

		bool Exists { get; }

		bool IsDirectory { get; }

		bool IsExternal { get; set; }

		bool IsFile { get; }

		DateTime LastWriteTime { get; }

		string Path { get; }

		/// <summary>
		/// The path of the item inside the version.
		/// </summary>
		string RelativeName { get; set; }

		long Size { get; }

		Version Version { get; }

		void CalcFileChecksum();

		object InnerObject { get; }
	}
}
