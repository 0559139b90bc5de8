using System;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// An operation of the setup layer could not be done; the message says why.
	/// </summary>
	public class InstallException: Exception
	{
		public InstallException (string message): base (message)
		{
		}
		
		public InstallException (string message, Exception inner): base (message, inner)
		{
		}
	}
}
