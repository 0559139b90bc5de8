/*
 * Adapts an UpdateEntity to IUpdateItemInfo. Every property reads from or writes to the wrapped
 * entity on each access, with nothing cached here. DownloadFile matches items by RelativeName,
 * which maps to the entity's display name.
 */
using System;
using System.IO;
using App.Core;

namespace Allabex.UpdateService.Client
{
	public class UpdateDataInfo : IUpdateItemInfo
	{
		internal UpdateEntity updateItem;

		public UpdateDataInfo(UpdateEntity updateItemInfo)
		{
			updateItem = updateItemInfo;
		}

		public FileAttributes Attributes
		{
			get { return updateItem.GetAttributes(); }
		}

		public string BaseDir
		{
			get { return updateItem.BaseDir; }
			set { updateItem.BaseDir = value; }
		}

		public string Checksum
		{
			get { return updateItem.GetChecksum(); }
			set { updateItem.SetChecksum(value); }
		}

		public bool Exists
		{
			get { return updateItem.GetIsLoaded(); }
		}

		public bool IsDirectory
		{
			get { return updateItem.GetIsDirectory(); }
		}

		public bool IsExternal
		{
			get { return updateItem.GetIsExternal(); }
			set { updateItem.SetIsExternal(value); }
		}

		public bool IsFile
		{
			get { return updateItem.GetIsFile(); }
		}

		public DateTime LastWriteTime
		{
			get { return updateItem.GetLastModified(); }
		}

		public string Path
		{
			get { return updateItem.FullPath; }
		}

		public string RelativeName
		{
			get { return updateItem.GetDisplayName(); }
			set { updateItem.SetDisplayName(value); }
		}

		public long Size
		{
			get { return updateItem.GetSize(); }
		}

		public Version Version
		{
			get { return updateItem.GetVersion(); }
		}

		public void CalcFileChecksum()
		{
			updateItem.ComputeChecksum();
		}

		/// <summary>
		/// Returns the wrapped entity itself, the same object that the internal updateItem field
		/// holds.
		/// </summary>
		public object InnerObject
		{
			get { return updateItem; }
		}
	}
}
