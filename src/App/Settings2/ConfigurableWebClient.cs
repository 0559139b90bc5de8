/*
 * Subclasses WebClient so that each request it creates carries settings held on the client. The
 * constructor copies defaults from a probe request, and callers then change the properties or pick
 * a range with one of the Set*Range methods. GetWebRequest copies all of this onto every new
 * HttpWebRequest, including the ones WebClient makes for its own calls.
 */
namespace App.Settings2 {
	internal class ConfigurableWebClient:System.Net.WebClient {
		private RangeSpec range;
		
		public ConfigurableWebClient() {
			System.Net.HttpWebRequest defaults;
			// The probe request is created but never sent, and it only supplies the framework
			// defaults for the fields below.
			defaults = ((System.Net.HttpWebRequest)(base.GetWebRequest(new System.Uri("http://localhost"))));
			AllowAutoRedirect = defaults.AllowAutoRedirect;
			AutomaticDecompression = defaults.AutomaticDecompression;
			ClientCertificates = defaults.ClientCertificates;
			CookieContainer = new System.Net.CookieContainer();
			// Timeout is kept in seconds and multiplied back in GetWebRequest, so a default of
			// 100000 ms is stored as 100.
			Timeout = defaults.Timeout / 1000;
			Accept = defaults.Accept;
			Connection = defaults.Connection;
			// An unset length reads as -1, which GetWebRequest treats as leave unchanged.
			ContentLength = (int)defaults.ContentLength;
			ContentType = defaults.ContentType;
			Expect = defaults.Expect;
			Referer = defaults.Referer;
			UserAgent = defaults.UserAgent;
			Expect100Continue = System.Net.ServicePointManager.Expect100Continue;
		}
		
		public bool AllowAutoRedirect { get; set; }
		
		public System.Net.DecompressionMethods AutomaticDecompression { get; set; }
		
		public System.Security.Cryptography.X509Certificates.X509CertificateCollection ClientCertificates { get; set; }
		
		public System.Net.CookieContainer CookieContainer { get; set; }
		
		public int Timeout { get; set; }
		
		public bool Expect100Continue { get; set; }
		
		public string Accept { get; set; }
		
		public string Connection { get; set; }
		
		public string ContentType { get; set; }
		
		public int ContentLength { get; set; }
		
		public string Expect { get; set; }
		
		public System.Nullable<System.DateTime> IfModifiedSince { get; set; }
		
		public string Referer { get; set; }
		
		public string UserAgent { get; set; }
		
		public System.Net.HttpWebRequest CreateRequest(System.Uri address) {
			System.Net.HttpWebRequest request;
			request = ((System.Net.HttpWebRequest)(GetWebRequest(address)));
			return request;
		}
		
		/// <summary>
		/// Each Set*Range call replaces any earlier range, and that range then goes on every later
		/// request from this client.
		/// </summary>
		public void SetOpenEndRange(int from) {
			this.range = new RangeSpec();
			this.range.Start = from;
		}
		
		public void SetRange(int from, int to) {
			this.range = new RangeSpec();
			this.range.RangeFrom = from;
			this.range.RangeTo = to;
		}
		
		public void SetUnitRange(string unit, int from) {
			this.range = new RangeSpec();
			this.range.Unit = unit;
			this.range.Start = from;
		}
		
		public void SetUnitRangeBounded(string unit, int from, int to) {
			this.range = new RangeSpec();
			this.range.Unit = unit;
			this.range.RangeFrom = from;
			this.range.RangeTo = to;
		}
		
		protected override System.Net.WebRequest GetWebRequest(System.Uri address) {
			System.Net.WebRequest request;
			System.Net.HttpWebRequest httpRequest;
			request = base.GetWebRequest(address);
			httpRequest = request as System.Net.HttpWebRequest;
			if (httpRequest != null) {
				httpRequest.AllowAutoRedirect = AllowAutoRedirect;
				httpRequest.AutomaticDecompression = AutomaticDecompression;
				httpRequest.ClientCertificates = ClientCertificates;
				httpRequest.CookieContainer = CookieContainer;
				httpRequest.Timeout = Timeout * 1000;
				// This can only switch the expectation off, and because requests to the same host
				// share the ServicePoint, the change lasts beyond this request.
				if (httpRequest.ServicePoint.Expect100Continue && !Expect100Continue) {
					httpRequest.ServicePoint.Expect100Continue = false;
				}
				if (!string.IsNullOrEmpty(Accept)) {
					httpRequest.Accept = Accept;
				}
				if (!string.IsNullOrEmpty(Connection)) {
					httpRequest.Connection = Connection;
				}
				// Zero and above are applied, while the default -1 leaves the request's own value.
				if (ContentLength > -1) {
					httpRequest.ContentLength = (long)ContentLength;
				}
				if (!string.IsNullOrEmpty(ContentType)) {
					httpRequest.ContentType = ContentType;
				}
				if (!string.IsNullOrEmpty(Expect)) {
					httpRequest.Expect = Expect;
				}
				if (IfModifiedSince.HasValue) {
					httpRequest.IfModifiedSince = IfModifiedSince.Value;
				}
				if (!string.IsNullOrEmpty(Referer)) {
					httpRequest.Referer = Referer;
				}
				if (!string.IsNullOrEmpty(UserAgent)) {
					httpRequest.UserAgent = UserAgent;
				}
				// With no unit the range is in bytes. A set Start gives an open-ended range, so
				// SetOpenEndRange(500) asks for byte 500 to the end; otherwise RangeFrom and
				// RangeTo give a closed range.
				if (this.range != null) {
					if (string.IsNullOrEmpty(this.range.Unit)) {
						if (this.range.Start.HasValue) {
							httpRequest.AddRange(this.range.Start.Value);
						}
						else {
							httpRequest.AddRange(this.range.RangeFrom, this.range.RangeTo);
						}
					}
					else if (this.range.Start.HasValue) {
						httpRequest.AddRange(this.range.Unit, this.range.Start.Value);
					}
					else {
						httpRequest.AddRange(this.range.Unit, this.range.RangeFrom, this.range.RangeTo);
					}
				}
			}
			return request;
		}
		
		protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request) {
			System.Net.WebResponse response;
			// A response that is not an HttpWebResponse fails this cast and throws
			// InvalidCastException.
			response = ((System.Net.HttpWebResponse)(base.GetWebResponse(request)));
			return response;
		}
		
		/// <summary>
		/// A set Start marks an open-ended range, and when Start is null RangeFrom and RangeTo are
		/// used.
		/// </summary>
		private class RangeSpec {
			public string Unit { get; set; }
			
			public System.Nullable<int> Start { get; set; }
			
			public int RangeFrom { get; set; }
			
			public int RangeTo { get; set; }
		}
	}
}
