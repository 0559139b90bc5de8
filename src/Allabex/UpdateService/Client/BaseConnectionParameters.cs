/*
 * Holds the address and the client certificates shared by the connection and proxy settings. The
 * certificate collection starts empty, so callers can add to it directly.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Allabex.UpdateService.Client
{
	public class BaseConnectionParameters
	{
		public UriBuilder Address { get; set; }

		public X509CertificateCollection ClientCertificates { get; set; }

		public BaseConnectionParameters()
		{
			ClientCertificates = new X509CertificateCollection();
		}
	}
}
