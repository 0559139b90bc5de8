using System;
using System.Threading;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Cancel state of a progress listener, with reporting that can be suspended: while it is
	/// suspended, IsCanceled waits until it is resumed, so the operation pauses.
	/// </summary>
	public class ProgressStatusListenerHelper: IDisposable
	{
		readonly ManualResetEvent resumed = new ManualResetEvent (true);
		bool canceled;
		bool cancelDenied;
		
		public void Suspend ()
		{
			resumed.Reset ();
		}
		
		public void Resume ()
		{
			resumed.Set ();
		}
		
		public bool IsCanceled {
			get {
				resumed.WaitOne ();
				return canceled && !cancelDenied;
			}
		}
		
		public void Cancel ()
		{
			canceled = true;
		}
		
		/// <summary>
		/// From here on the operation can no longer be canceled.
		/// </summary>
		public void DenyCancel ()
		{
			cancelDenied = true;
		}
		
		public void Dispose ()
		{
			resumed.Close ();
		}
	}
}
