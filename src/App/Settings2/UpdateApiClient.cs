/*
 * Calls an HTTP update service whose methods are addressed as path segments after an .ashx
 * handler. Arguments are sent as URL query strings or posted form fields, and JSON replies are
 * read through JsonHelper. CreateRequest is the one place that builds the method URL and a
 * configured ConfigurableWebClient from this instance's settings. Each public method gets a new
 * web client from it, makes one request, and disposes the client. All those clients share one
 * CookieContainer, so cookies from Login, for example, go out with every later request from the
 * same instance, and Dispose drops that container.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Web;

namespace App.Settings2
{
    /// <summary>
    /// The dispose pattern here only releases the reference to the cookie container; each method
    /// disposes the web clients it creates.
    /// </summary>
    internal class UpdateApiClient: IDisposable
    {
        #region Private data

        /// <summary>
        /// Shared by every client that CreateRequest creates, so cookies from any reply reach the
        /// following requests; Dispose sets it to null.
        /// </summary>
        private CookieContainer _cookieContainer;
        private string _url;
        private int _timeout;
        private IWebProxy _proxy;
        private X509CertificateCollection _clientCertificates;
        private int _maxResponseLength;
        /// <summary>
        /// Makes Dispose run its body once; later calls return at once.
        /// </summary>
        private bool _disposed = false;
        private bool _expect100Continue;

        #endregion

        #region Constructors
        public UpdateApiClient()
        {
            _cookieContainer = new CookieContainer();
            // Stored here, but CreateRequest never passes it to the web client.
            MaxResponseLength = App.Core.UpdateConstants.DefaultBufferSize;
            // A temporary ConfigurableWebClient is created and disposed only to copy its default
            // Timeout and Expect100Continue, so requests start with the settings a bare client
            // would have.
            using (ConfigurableWebClient client = new ConfigurableWebClient())
            {
                Timeout = client.Timeout;
                // Login sets it to false after a 417 response.
                Expect100Continue = client.Expect100Continue;
            }
        }
        public UpdateApiClient(string url): this()
        {
            // The base URL that CreateRequest extends with the handler path and the method name.
            ServerUrl = url;
        }
        #endregion
        #region Public properties
        public string ServerUrl
        {
            get { return _url; }
            set { _url = value; }
        }
        /// <summary>
        /// Copied to each web client unchanged; its unit is whatever ConfigurableWebClient.Timeout
        /// uses.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        public IWebProxy Proxy
        {
            get
            {
                return _proxy;
            }
            set
            {
                _proxy = value;
            }
        }
        public X509CertificateCollection ClientCertificates
        {
            get
            {
                return _clientCertificates;
            }
            set
            {
                _clientCertificates = value;
            }
        }
        public int MaxResponseLength
        {
            get { return _maxResponseLength; }
            set { _maxResponseLength = value; }
        }
        public bool Expect100Continue
        {
            get { return _expect100Continue; }
            set { _expect100Continue = value; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Posts the credentials as form fields, so they travel in the request body, not in the
        /// URL. On a 417 Expectation Failed reply the handshake flag is turned off and the same
        /// post is sent once with a new web client; the flag stays off for later requests from this
        /// instance. Any other WebException, or a failure of the retry, propagates.
        /// </summary>
        public void Login(string userName, string password)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("userName", userName);
            parameters.Add("password", password);
            Uri serviceUrl;
            try
            {
                // This overload passes no parameters, so the URL gets no query string.
                using (var client = CreateRequest("Login", out serviceUrl))
                {
                    client.UploadValues(serviceUrl, parameters);
                }
            }
            catch (WebException exc)
            {
                if (exc.Response != null)
                {
                    HttpWebResponse response = exc.Response as HttpWebResponse;
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.ExpectationFailed)
                        {
                            Expect100Continue = false;
                            // The retry needs a new client because CreateRequest copies
                            // Expect100Continue only when it builds one.
                            using (var client = CreateRequest("Login", out serviceUrl))
                            {
                                client.UploadValues(serviceUrl, parameters);
                                
                                return;
                            }
                        }
                    }
                }
                throw;
            }
        }

        public void Logout()
        {
            NameValueCollection parameters = new NameValueCollection();
            Uri serviceUrl;
            // The empty collection has Count 0, so CreateRequest adds no query string and an empty
            // form is posted.
            using(var client = CreateRequest("Logout", parameters, out serviceUrl))
            {
                client.UploadValues(serviceUrl, parameters);
            }
        }

        public DateTime GetServerDateTime()
        {
            Uri serviceUrl;
            using (var client = CreateRequest("GetServerDateTime", out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                // The reply body is JSON, decoded by the shared serializer in JsonHelper.
                return JsonHelper.Deserialize<DateTime>(data);
            }
        }

        public string GetServiceVersion()
        {
            Uri serviceUrl;
            using (var client = CreateRequest("GetServiceVersion", out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<string>(data);
            }
        }

        /// <summary>
        /// UpdateBegin and UpdateEnd post appName and version as form fields with no query string,
        /// unlike the getters, which put their arguments in the URL.
        /// </summary>
        public void UpdateBegin(string appName, string version)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            using (var client = CreateRequest("UpdateBegin", out serviceUrl))
            {
                client.UploadValues(serviceUrl, parameters);
            }
        }
        public void UpdateEnd(string appName, string version)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            using (var client = CreateRequest("UpdateEnd", out serviceUrl))
            {
                client.UploadValues(serviceUrl, parameters);
            }
        }

        public List<string> GetAppNames()
        {
            Uri serviceUrl;
            using (WebClient client = CreateRequest("GetAppNames", out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<string>>(data);
            }
        }
        public List<PackageList> GetApplications()
        {
            Uri serviceUrl;
            using(var client = CreateRequest("GetApplications", out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<PackageList>>(data);
            }
        }
        public PackageList GetAppInfo(string appName)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            Uri serviceUrl;
            // Arguments go in the query string that CreateRequest builds and URL-encodes, so an
            // appName of My App is sent as appName=My+App.
            using (var client = CreateRequest("GetAppInfo", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<PackageList>(data);
            }
        }
        public List<string> GetVersionNames(string appName)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            Uri serviceUrl;
            using (var client = CreateRequest("GetVersionNames", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<string>>(data);
            }
        }

        public List<FileDescriptor> GetVersions(string appName)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            Uri serviceUrl;
            using (var client = CreateRequest("GetVersions", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<FileDescriptor>>(data);
            }
        }
        public FileDescriptor GetVersionInfo(string appName, string version)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            using (var client = CreateRequest("GetVersionInfo", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<FileDescriptor>(data);
            }
        }

        /// <summary>
        /// Returns the open response stream; the caller owns it and must read and dispose it.
        /// </summary>
        public Stream DownloadVersion(string appName, string version)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            using (WebClient client = CreateRequest("DownloadVersion", parameters, out serviceUrl))
            {
                return client.OpenRead(serviceUrl);
            }
        }

        public List<string> GetFileNames(string appName, string version)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            using (WebClient client = CreateRequest("GetFileNames", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<string>>(data);
            }
        }

        public List<CacheEntry> GetFiles(string appName, string version, bool calcChecksum)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            Uri serviceUrl;
            // bool.ToString gives True or False with a capital letter, and that is the text sent
            // in the query.
            parameters.Add("calcChecksum", calcChecksum.ToString());
            using (WebClient client = CreateRequest("GetFiles", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<List<CacheEntry>>(data);
            }
        }

        public CacheEntry GetFileInfo(string appName, string version, string fileName, bool calcChecksum)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            parameters.Add("fileName", fileName);
            parameters.Add("calcChecksum", calcChecksum.ToString());
            Uri serviceUrl;
            using (var client = CreateRequest("GetFileInfo", parameters, out serviceUrl))
            {
                string data = client.DownloadString(serviceUrl);
                return JsonHelper.Deserialize<CacheEntry>(data);
            }
        }
        /// <summary>
        /// With zip set, the zip=true parameter is added, and the client sends a gzip
        /// Accept-Encoding header with gzip set as its AutomaticDecompression. Without zip, neither
        /// is requested.
        /// </summary>
        public Stream DownloadFile(string appName, string version, string fileName, bool zip = false)
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("appName", appName);
            parameters.Add("version", version);
            parameters.Add("fileName", fileName);

            Uri serviceUrl;
            if (zip)
                parameters.Add("zip", "true");

            using (ConfigurableWebClient client = CreateRequest("DownloadFile", parameters, out serviceUrl))
            {
                if (zip)
                {
                    client.AutomaticDecompression = DecompressionMethods.GZip;
                    client.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
                }
                return client.OpenRead(serviceUrl);
            }
        }

        /// <summary>
        /// Shorthand for a request with no query parameters.
        /// </summary>
        public virtual ConfigurableWebClient CreateRequest(string methodName, out Uri serviceUrl)
        {
            return CreateRequest(methodName, null, out serviceUrl);
        }
        /// <summary>
        /// Builds the method URL from ServerUrl: trailing slashes are trimmed, and unless the path
        /// already ends in .ashx or contains /service.ashx/sid, /updateservice.ashx is appended
        /// before the method name. A base path /app/ with GetAppNames gives
        /// /app/updateservice.ashx/GetAppNames, while /x/service.ashx gives
        /// /x/service.ashx/GetAppNames.
        /// </summary>
        public virtual ConfigurableWebClient CreateRequest(string methodName, NameValueCollection parameters, out Uri serviceUrl)
        {
            UriBuilder uriBuilder = new UriBuilder(ServerUrl);
            string path = uriBuilder.Path;
            string fullPath = path.TrimEnd('/');

            // Both checks ignore case, so a path ending in Service.ASHX also counts as a handler
            // path.
            bool isDotAshx = fullPath.EndsWith(".ashx", StringComparison.InvariantCultureIgnoreCase) ||
                             fullPath.ToLower().Contains("/service.ashx/sid");
            if (!isDotAshx)
                fullPath = string.Format("{0}/updateservice.ashx", fullPath);
            uriBuilder.Path = string.Format("{0}/{1}", fullPath, methodName);
            // Values are URL-encoded but keys are not, and each pair ends with an ampersand that
            // is trimmed from the last one, so appName=a and version=1.0 give
            // appName=a&version=1.0. A null or empty collection leaves any query already in
            // ServerUrl unchanged.
            if (parameters != null && parameters.Count > 0)
            {
                var query = "";
                // Keys enumerates each key once; a key added twice is sent once, with its values
                // joined by commas as the NameValueCollection indexer returns them.
                foreach (string key in parameters.Keys)
                    query += string.Format("{0}={1}&", key, HttpUtility.UrlEncode(parameters[key]));
                uriBuilder.Query = query.TrimEnd('&');
            }
            serviceUrl = uriBuilder.Uri;

            // create and set up web client
            ConfigurableWebClient client = new ConfigurableWebClient();
            
            // Settings are copied from this instance each time a client is built, so changes to
            // Timeout, Proxy or Expect100Continue apply to the next request, not to clients
            // already created.
            client.ClientCertificates = ClientCertificates;
            client.Timeout = Timeout;
            // UTF-8 decides how DownloadString decodes the JSON replies.
            client.Encoding = Encoding.UTF8;
            // Giving every client the same container is what keeps session cookies across calls.
            client.CookieContainer = _cookieContainer;
            client.AllowAutoRedirect = true;
            client.Expect100Continue = Expect100Continue;
            client.Proxy = Proxy;
            return client;
        }
        #endregion

        #region Overrided members
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running once Dispose has run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // The container reference is dropped only on an explicit Dispose; from the finalizer
            // the object is just marked disposed.
            if (disposing)
            {
                _cookieContainer = null;
            }
            _disposed = true;
        }
        ~UpdateApiClient()
        {
            // Runs only if Dispose was never called, and passes false so no managed references are
            // touched.
            Dispose(false);
        }
        #endregion

    }
}
