using System;
using System.Threading;

namespace Mono.Addins.Setup.Downloader
{
	/// <summary>
	/// A download started by BaseDownloader.BeginDownloadFile. FilePath is the downloaded file,
	/// or Exception tells why there is none.
	/// </summary>
	public class FileAsyncResult: IAsyncResult
	{
		readonly ManualResetEvent done = new ManualResetEvent (false);
		
		public IProgressMonitor Monitor { get; set; }
		
		public string Address { get; set; }
		
		public object AsyncState { get; set; }
		
		public AsyncCallback Callback { get; set; }
		
		public string FilePath { get; set; }
		
		public Exception Exception { get; set; }
		
		public bool CompletedSynchronously { get; set; }
		
		public bool IsCompleted { get; private set; }
		
		public WaitHandle AsyncWaitHandle {
			get { return done; }
		}
		
		/// <summary>
		/// Marks the download as finished and calls the callback.
		/// </summary>
		public void SetDone ()
		{
			IsCompleted = true;
			done.Set ();
			if (Callback != null)
				Callback (this);
		}
	}
}
