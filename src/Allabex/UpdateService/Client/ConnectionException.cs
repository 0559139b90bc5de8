/*
 * Exception for update service connection failures. UpdateServiceDownloader catches it to return a
 * null service.
 */
using System;

namespace Allabex.UpdateService.Client
{
	public class ConnectionException : Exception
	{
		public ConnectionException()
		{
		}

		public ConnectionException(string message)
			: base(message)
		{
		}

		public ConnectionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
