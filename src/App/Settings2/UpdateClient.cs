using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.IO;
using App.Core;

namespace App.Settings2
{
    /// <summary>
    /// Thin facade over UpdateApiClient: settings pass straight through, and package lists and
    /// downloads are converted into the application's own objects.
    /// </summary>
    internal class UpdateClient : UpdateClientBase, IDisposable
    {
        #region Fields
        private UpdateApiClient apiClient;
        private bool disposed = false;
        #endregion

        #region Constructors
        public UpdateClient()
        {
            apiClient = new UpdateApiClient();

            // Starts with an empty collection so the ClientCertificates getter never returns null
            // and callers can add certificates directly.
            apiClient.ClientCertificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();
        }

        public UpdateClient(string remoteAddress) : this()
        {
            apiClient.ServerUrl = remoteAddress;
        }
        #endregion

        #region Properties
        public string ServerUrl
        {
            get
            {
                string d = apiClient.ServerUrl;
                return (d);
            }
            set
            {
                apiClient.ServerUrl = value;
            }
        }

        public int Timeout
        {
            get
            {
                int d = apiClient.Timeout;
                return (d);
            }
            set
            {
                apiClient.Timeout = value;
            }
        }

        public IWebProxy Proxy
        {
            get
            {
                IWebProxy d = apiClient.Proxy;
                return (d);
            }
            set
            {
                apiClient.Proxy = value;
            }
        }

        public System.Security.Cryptography.X509Certificates.X509CertificateCollection ClientCertificates
        {
            get
            {
                System.Security.Cryptography.X509Certificates.X509CertificateCollection d = apiClient.ClientCertificates;
                return (d);
            }
            private set
            {
                apiClient.ClientCertificates = value;
            }
        }

        /// <summary>
        /// Reads and writes the api client's MaxResponseLength; the same value sizes the copy
        /// buffer in the download methods, so zero or a negative value breaks those reads.
        /// </summary>
        public int BufferSize
        {
            get
            {
                int d = apiClient.MaxResponseLength;
                return (d);
            }
            set
            {
                apiClient.MaxResponseLength = value;
            }
        }

        /// <summary>
        /// Maps to the api client's PreAuthenticate flag; nothing else in this class reads it.
        /// </summary>
        public bool UseCache
        {
            get
            {
                bool d = apiClient.PreAuthenticate;
                return (d);
            }
            set
            {
                apiClient.PreAuthenticate = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only the builder's user name and password are passed on; a null argument or builder
        /// throws before login.
        /// </summary>
        public void ApplyCredentials(ProxyConnectionParams d)
        {
            apiClient.Login(d.Builder.UserName, d.Builder.Password);
        }

        public AppVersionEntry CreateUpdateService()
        {
            AppVersionEntry e = new AppVersionEntry();

            e.Name = "UpdateService";
            e.Version = apiClient.GetServiceVersion();

            return (e);
        }

        public string[] ListPackageNames(string d)
        {
            string[] e = apiClient.GetVersionNames(d).ToArray();
            return (e);
        }

        /// <summary>
        /// Returns null when the server lists no file whose base name matches the history file
        /// name, ignoring extension and case; if several match, the first in server order is taken.
        /// </summary>
        public UpdateHistory DownloadPackage(string packageRole, System.Version packageSystemVersion)
        {
            List<string> v;
            List<string> w;
            UpdateHistory x;
            string ak = UpdateConstants.HistoryFileName;

            v = apiClient.GetFileNames(packageRole, packageSystemVersion.ToString());

            w = v.Where(c => Path.GetFileNameWithoutExtension(c).Equals(Path.GetFileNameWithoutExtension(ak), StringComparison.InvariantCultureIgnoreCase)).ToList();

            if (w.Count == 0)
            {
                return (null);
            }

            // Uses the server's own spelling and extension for both the stored path and the
            // download request.
            ak = w[0];

            x = new UpdateHistory();

            x.SetPath(ak);

            // Downloaded without decompression, so the stored bytes are the file exactly as the
            // server holds it.
            using (Stream k = apiClient.DownloadFile(packageRole, packageSystemVersion.ToString(), ak, false))
            using (MemoryStream l = new MemoryStream())
            {
                byte[] buffer = new byte[BufferSize];
                int read;

                // Copies until Read returns zero, so the whole stream is buffered in memory; large
                // files cost their full size in RAM.
                while ((read = k.Read(buffer, 0, buffer.Length)) > 0)
                {
                    l.Write(buffer, 0, read);
                }

                x.SetContentBytes(l.ToArray());
            }

            return (x);
        }

        /// <summary>
        /// Passes true as the third flag to the api client's GetFiles.
        /// </summary>
        public UpdateEntity[] ListPackages(string packageRole, System.Version packageSystemVersion)
        {
            UpdateEntity[] e = ListPackages(packageRole, packageSystemVersion, true);
            return (e);
        }

        public UpdateEntity[] ListPackages(string d, System.Version e, bool f)
        {
            IEnumerable<CacheEntry> g;
            UpdateEntity[] h;

            g = apiClient.GetFiles(d, e.ToString(), f);
            h = g.Select(i => ToEntity(i)).ToArray();

            return (h);
        }

        public void DeleteCachedPackage(string d, System.Version e)
        {
            apiClient.UpdateBegin(d, e.ToString());
        }

        public void InvalidateCache(string d, System.Version e)
        {
            apiClient.UpdateEnd(d, e.ToString());
        }

        public UpdatePackage GetFile(string packageRole, System.Version packageSystemVersion, string packageContemName, bool packageContemUncompress)
        {
            CacheEntry y;
            UpdatePackage z;

            // Info is always fetched with true here, whatever the caller's flag; a missing file
            // yields null before any download starts.
            y = apiClient.GetFileInfo(
                    packageRole, packageSystemVersion.ToString(), packageContemName, true
                   );

            if (y == null)
            {
                return (null);
            }

            z = new UpdatePackage();

            // The uncompress flag is recorded on the package so readers know whether the data was
            // unpacked.
            z.SetIsZipped(packageContemUncompress);
            z.SetEntity(PackageMappings.ToPackageInfo(y));

            using (Stream ag = apiClient.DownloadFile(packageRole, packageSystemVersion.ToString(), packageContemName, packageContemUncompress))
            using (MemoryStream k = new MemoryStream())
            {
                byte[] buffer = new byte[BufferSize];
                int read;

                while ((read = ag.Read(buffer, 0, buffer.Length)) > 0)
                {
                    k.Write(buffer, 0, read);
                }

                z.SetData(k.ToArray());
            }

            return (z);
        }

        public UpdateEntity GetPackageInfo(string packageRole, System.Version packageSystemVersion, string packageContemName, bool packageContemUncompress)
        {
            CacheEntry d = apiClient.GetFileInfo(packageRole, packageSystemVersion.ToString(), packageContemName, packageContemUncompress);

            UpdateEntity e = PackageMappings.ToPackageInfo(d);

            return (e);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream OpenPackageStream(string packageRole, System.Version packageSystemVersion, string packageContemName, bool packageContemUncompress = false)
        {
            System.IO.Stream d = apiClient.DownloadFile(packageRole, packageSystemVersion.ToString(), packageContemName, packageContemUncompress);
            return (d);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The second check inside the lock stops two threads from disposing the api client twice.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            lock (this)
            {
                if (disposed)
                    return;

                // From the finalizer only the flag is set; the api client is managed and may
                // already be finalized.
                if (disposing)
                {
                    apiClient.Dispose();
                }

                disposed = true;
            }
        }

        ~UpdateClient()
        {
            Dispose(false);
        }

        private static UpdateEntity ToEntity(CacheEntry d)
        {
            UpdateEntity e = PackageMappings.ToPackageInfo(d);
            return (e);
        }
        #endregion

        #region UpdateClientBase
        string[] UpdateClientBase.Applications(string appName)
        {
            return ListPackageNames(appName);
        }

        UpdateHistory UpdateClientBase.Application(string appName, System.Version version)
        {
            return DownloadPackage(appName, version);
        }

        UpdateEntity[] UpdateClientBase.Files(string appName, System.Version version)
        {
            return ListPackages(appName, version);
        }

        UpdateEntity[] UpdateClientBase.Files(string appName, System.Version version, bool cleanStage)
        {
            return ListPackages(appName, version, cleanStage);
        }

        void UpdateClientBase.BeginDownload(string appName, System.Version version)
        {
            DeleteCachedPackage(appName, version);
        }

        void UpdateClientBase.EndDownload(string appName, System.Version version)
        {
            InvalidateCache(appName, version);
        }

        /// <summary>
        /// The JSON service needs a login; logging in also checks the connection.
        /// </summary>
        void UpdateClientBase.PingService(ProxyConnectionParams connParams)
        {
            ApplyCredentials(connParams);
        }

        string UpdateClientBase.EndpointUrl()
        {
            return ServerUrl;
        }

        void UpdateClientBase.EndpointUrl(string url)
        {
            ServerUrl = url;
        }

        void UpdateClientBase.DefaultBufferSize(int size)
        {
            BufferSize = size;
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        void UpdateClientBase.Timeout(int timeout)
        {
            Timeout = timeout;
        }

        void UpdateClientBase.Expect100Continue(bool value)
        {
            UseCache = value;
        }

        X509CertificateCollection UpdateClientBase.ClientCertificates()
        {
            return ClientCertificates;
        }

        void UpdateClientBase.HttpWebProxy(IWebProxy proxy)
        {
            Proxy = proxy;
        }
        #endregion
    }
}
