/*
 * Client for a remote update service. It wraps one UpdateApiClient, passes its settings through
 * properties, turns each System.Version argument into text for the server call, and maps returned
 * cache entries to update entities through PackageMappings. Whole-file downloads are copied into
 * memory, using a buffer the size of BufferSize, before being stored on the history or package.
 * The UpdateClientBase members are explicit implementations that only forward to the public
 * methods and properties. The api client is created in the constructor and disposed only through
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.IO;
using App.Core;

namespace App.Settings2
{
    internal class UpdateClient : UpdateClientBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Owned by this instance: built in the constructor and disposed when Dispose is called.
        /// </summary>
        private UpdateApiClient apiClient;
        /// <summary>
        /// Set once by Dispose(bool), so a second call does nothing.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with an empty certificate collection, since the property setter is private and
        /// callers add certificates to the collection they get back.
        /// </summary>
        public UpdateClient()
        {
            apiClient = new UpdateApiClient();

            apiClient.ClientCertificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();
        }

        /// <summary>
        /// Chains to the default constructor first, so the api client exists before the address is
        /// stored on it.
        /// </summary>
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
                return apiClient.ServerUrl;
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
                return apiClient.Timeout;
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
                return apiClient.Proxy;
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
                return apiClient.ClientCertificates;
            }
            private set
            {
                apiClient.ClientCertificates = value;
            }
        }

        /// <summary>
        /// Shares the api client's MaxResponseLength and also sizes the read buffer in
        /// DownloadHistory and GetFile; a negative value makes that allocation throw.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return apiClient.MaxResponseLength;
            }
            set
            {
                apiClient.MaxResponseLength = value;
            }
        }

        /// <summary>
        /// Maps to the api client's flag of the same name; nothing else in this class reads it.
        /// </summary>
        public bool Expect100Continue
        {
            get
            {
                return apiClient.Expect100Continue;
            }
            set
            {
                apiClient.Expect100Continue = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Logs in with the user name and password from the connection parameters' builder; a null
        /// argument throws NullReferenceException.
        /// </summary>
        public void ApplyCredentials(ProxyConnectionParams connParams)
        {
            apiClient.Login(connParams.Builder.UserName, connParams.Builder.Password);
        }

        /// <summary>
        /// Only the version comes from the server; the name is a fixed label.
        /// </summary>
        public AppVersionEntry GetServiceInfo()
        {
            AppVersionEntry info = new AppVersionEntry();

            info.Name = "UpdateService";
            info.Version = apiClient.GetServiceVersion();

            return (info);
        }

        public string[] ListVersionNames(string appName)
        {
            return apiClient.GetVersionNames(appName).ToArray();
        }

        /// <summary>
        /// Finds the history file among the version's files, downloads it without unzipping and
        /// returns it with its bytes. Returns null if the version has no history file.
        /// </summary>
        public UpdateHistory DownloadHistory(string appName, System.Version version)
        {
            List<string> fileNames;
            List<string> matches;
            UpdateHistory history;
            string historyName = UpdateConstants.HistoryFileName;

            fileNames = apiClient.GetFileNames(appName, version.ToString());

            // Only base names are compared, case-insensitively: if the constant were history.xml,
            // a server file named HISTORY.txt would also match.
            matches = fileNames.Where(name => Path.GetFileNameWithoutExtension(name).Equals(Path.GetFileNameWithoutExtension(historyName), StringComparison.InvariantCultureIgnoreCase)).ToList();

            if (matches.Count == 0)
            {
                return (null);
            }

            // With several matches the first wins, and the server's spelling is kept for the path
            // and the download request.
            historyName = matches[0];

            history = new UpdateHistory();

            history.SetPath(historyName);

            using (Stream source = apiClient.DownloadFile(appName, version.ToString(), historyName, false))
            using (MemoryStream content = new MemoryStream())
            {
                byte[] buffer = new byte[BufferSize];
                int read;

                // Copies until Read returns zero. The using blocks dispose the stream and memory
                // buffer even if a read throws.
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    content.Write(buffer, 0, read);
                }

                history.SetContentBytes(content.ToArray());
            }

            return (history);
        }

        public UpdateEntity[] ListFiles(string appName, System.Version version)
        {
            return ListFiles(appName, version, true);
        }

        /// <summary>
        /// Each entry returned by the server is mapped to an entity; a null version throws
        /// NullReferenceException at version.ToString().
        /// </summary>
        public UpdateEntity[] ListFiles(string appName, System.Version version, bool calcChecksum)
        {
            IEnumerable<CacheEntry> entries;
            UpdateEntity[] files;

            entries = apiClient.GetFiles(appName, version.ToString(), calcChecksum);
            files = entries.Select(entry => ToEntity(entry)).ToArray();

            return (files);
        }

        public void BeginDownload(string appName, System.Version version)
        {
            apiClient.UpdateBegin(appName, version.ToString());
        }

        public void EndDownload(string appName, System.Version version)
        {
            apiClient.UpdateEnd(appName, version.ToString());
        }

        /// <summary>
        /// Looks up the file's info with a checksum first and returns null without downloading when
        /// the server has none. Otherwise it downloads the whole file into memory.
        /// </summary>
        public UpdatePackage GetFile(string appName, System.Version version, string fileName, bool unzip)
        {
            CacheEntry info;
            UpdatePackage file;

            info = apiClient.GetFileInfo(
                    appName, version.ToString(), fileName, true
                   );

            if (info == null)
            {
                return (null);
            }

            file = new UpdatePackage();

            // Records the unzip argument as the package's zipped flag; the same value asks the
            // server to unzip the download.
            file.SetIsZipped(unzip);
            file.SetEntity(PackageMappings.ToUpdateEntity(info));

            using (Stream source = apiClient.DownloadFile(appName, version.ToString(), fileName, unzip))
            using (MemoryStream content = new MemoryStream())
            {
                byte[] buffer = new byte[BufferSize];
                int read;

                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    content.Write(buffer, 0, read);
                }

                file.SetData(content.ToArray());
            }

            return (file);
        }

        /// <summary>
        /// A null info from the server maps to a null entity.
        /// </summary>
        public UpdateEntity GetFileInfo(string appName, System.Version version, string fileName, bool calcChecksum)
        {
            CacheEntry info = apiClient.GetFileInfo(appName, version.ToString(), fileName, calcChecksum);

            return PackageMappings.ToUpdateEntity(info);
        }

        /// <summary>
        /// Unlike GetFile, there is no info lookup or buffering; the caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        public Stream OpenFileStream(string appName, System.Version version, string fileName, bool unzip = false)
        {
            return apiClient.DownloadFile(appName, version.ToString(), fileName, unzip);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is checked outside and again inside the lock, so concurrent calls dispose the
        /// api client once. From the finalizer (disposing false) the api client is left alone,
        /// because it may already be finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            lock (this)
            {
                if (disposed)
                    return;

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

        /// <summary>
        /// Static wrapper used by the Select in ListFiles.
        /// </summary>
        private static UpdateEntity ToEntity(CacheEntry entry)
        {
            return PackageMappings.ToUpdateEntity(entry);
        }
        #endregion

        #region UpdateClientBase
        /// <summary>
        /// These explicit members are reachable only through an UpdateClientBase reference, and
        /// each forwards to the matching public member.
        /// </summary>
        string[] UpdateClientBase.Applications(string appName)
        {
            return ListVersionNames(appName);
        }

        UpdateHistory UpdateClientBase.Application(string appName, System.Version version)
        {
            return DownloadHistory(appName, version);
        }

        UpdateEntity[] UpdateClientBase.Files(string appName, System.Version version)
        {
            return ListFiles(appName, version);
        }

        UpdateEntity[] UpdateClientBase.Files(string appName, System.Version version, bool cleanStage)
        {
            // The third argument is passed on as the checksum flag of ListFiles.
            return ListFiles(appName, version, cleanStage);
        }

        void UpdateClientBase.BeginDownload(string appName, System.Version version)
        {
            BeginDownload(appName, version);
        }

        void UpdateClientBase.EndDownload(string appName, System.Version version)
        {
            EndDownload(appName, version);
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
            Expect100Continue = value;
        }

        /// <summary>
        /// Returns the live collection, so certificates added to it are used by the api client.
        /// </summary>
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
