using System;
using System.Collections.Generic;

namespace Allabex.UpdateService.Client
{
	/// <summary>
	/// A source of application versions and their files: the update web service (UpdateService)
	/// or an MS SQL database (UpdateDbService).
	/// </summary>
	public interface IUpdateDataService
	{
		List<string> GetAvailableUpdateApplications();

		List<string> GetAvailableUpdateVersions(string appName);

		List<IUpdateItemInfo> GetUpdateItems(string appName, Version version, bool calcFileChecksum);

		/// <summary>
		/// Marks the version as being downloaded until UpdateDownloadingEnd.
		/// </summary>
		void UpdateDownloadingBegin(string appName, Version version);

		void UpdateDownloadingEnd(string appName, Version version);

		/// <summary>
		/// Downloads the item into downloadDir under its relative name.
		/// </summary>
		void GetUpdateItem(string appName, Version version, IUpdateItemInfo updateItem, string downloadDir);
	}
}
