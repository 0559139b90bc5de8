/*
 * Writes add-in progress messages to the console, filtered by a log level set through the
 * constructor or LogLevel. Progress values are ignored, and Cancel only sets the flag that
 * IsCanceled returns.
 */
using System;

namespace Mono.Addins
{
	/// <summary>
	/// Writes progress to the console. Level 0 shows errors only, level 1 adds information and
	/// warnings, and level 2 adds step descriptions and exception details.
	/// </summary>
	public class ConsoleProgressStatusListener: IProgressStatusListener
	{
		int logLevel;
		bool canceled;
		
		/// <summary>
		/// verbose maps to level 2 and otherwise to 1, so this overload never gives the errors-only
		/// level 0.
		/// </summary>
		public ConsoleProgressStatusListener (bool verbose): this (verbose ? 2 : 1)
		{
		}
		
		public ConsoleProgressStatusListener (int logLevel)
		{
			this.logLevel = logLevel;
		}
		
		public void SetDescription (string description)
		{
			if (logLevel > 1)
				Console.WriteLine (description);
		}
		
		public void SetProgress (double progress)
		{
		}
		
		public void ReportInfo (string message)
		{
			if (logLevel > 0)
				Console.WriteLine (message);
		}
		
		public void ReportWarning (string message)
		{
			if (logLevel > 0)
				Console.WriteLine (message);
		}
		
		public void ReportError (string message, Exception exception)
		{
			// Errors print at every level; when there is no message, the exception's message is
			// used instead.
			Console.WriteLine (message ?? exception.Message);
			if (exception != null && logLevel > 1)
				Console.WriteLine (exception);
		}
		
		public bool IsCanceled {
			get { return canceled; }
		}
		
		public void Cancel ()
		{
			canceled = true;
		}
		
		public void DenyCancel ()
		{
		}
		
		public int LogLevel {
			get { return logLevel; }
			set { logLevel = value; }
		}
	}
}
