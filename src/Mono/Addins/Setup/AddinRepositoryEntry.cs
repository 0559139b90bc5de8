using System;
using System.IO;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// An add-in offered by a repository.
	/// </summary>
	public interface AddinRepositoryEntry
	{
		AddinHeader Addin { get; }
		
		/// <summary>
		/// Starts downloading a file stored in the repository beside the add-in's package.
		/// </summary>
		IAsyncResult BeginDownloadFile (string file, AsyncCallback callback, object state);
		
		Stream EndDownloadFile (IAsyncResult result);
	}
}
