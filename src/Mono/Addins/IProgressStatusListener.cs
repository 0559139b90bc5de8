using System;

namespace Mono.Addins
{
	/// <summary>
	/// Receives the progress, messages and errors of a setup operation, and tells it whether it
	/// has been canceled.
	/// </summary>
	public interface IProgressStatusListener
	{
		void SetDescription (string description);
		
		void SetProgress (double progress);
		
		void ReportInfo (string message);
		
		void ReportWarning (string message);
		
		void ReportError (string message, Exception exception);
		
		bool IsCanceled { get; }
		
		void Cancel ();
		
		/// <summary>
		/// Called when the operation reaches a point where it can no longer be canceled.
		/// </summary>
		void DenyCancel ();
		
		int LogLevel { get; set; }
	}
}
