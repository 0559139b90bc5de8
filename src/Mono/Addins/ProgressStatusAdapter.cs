/*
 * Passes each progress call to the listener it wraps. SetMessage becomes SetDescription, and Log
 * becomes ReportInfo. The other members keep their names.
 */
using System;

namespace Mono.Addins
{
	/// <summary>
	/// Hands an IProgressStatusListener to the methods that take the package's IProgressStatus,
	/// and to the downloaders.
	/// </summary>
	public class ProgressStatusAdapter: IProgressMonitor
	{
		readonly IProgressStatusListener listener;
		
		public ProgressStatusAdapter (IProgressStatusListener listener)
		{
			this.listener = listener;
		}
		
		public void SetMessage (string msg)
		{
			listener.SetDescription (msg);
		}
		
		public void SetProgress (double progress)
		{
			listener.SetProgress (progress);
		}
		
		public void Log (string msg)
		{
			listener.ReportInfo (msg);
		}
		
		public void ReportWarning (string message)
		{
			listener.ReportWarning (message);
		}
		
		public void ReportError (string message, Exception exception)
		{
			listener.ReportError (message, exception);
		}
		
		public bool IsCanceled {
			get { return listener.IsCanceled; }
		}
		
		/// <summary>
		/// Only the getter is exposed here, although the listener's LogLevel can also be set.
		/// </summary>
		public int LogLevel {
			get { return listener.LogLevel; }
		}
		
		public void Cancel ()
		{
			listener.Cancel ();
		}
	}
}
