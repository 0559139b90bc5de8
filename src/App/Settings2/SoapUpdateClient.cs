/*
 * Wraps a SOAP client for an update service and exposes it through the IServiceEndpoint and
 * UpdateClientBase interfaces. Each interface member forwards to a public method. That method
 * converts System.Version arguments to SerializedVersion through PackageMappings, calls the
 * matching SOAP operation with Invoke, and maps the returned wire type back to an application
 * type, passing null through when the service sends nothing. URL, proxy, timeout, cookies and
 * certificates live on the base protocol object and are shared by every call. The
 * Expect100Continue flag is read by GetWebRequest on each request, and Connect can turn it off
 * after an HTTP 417 reply so later calls keep that choice.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System;
using System.ComponentModel;
using System.Web.Services.Description;
using System.Xml.Serialization;
using System.Linq;
using App.Core;

namespace App.Settings2 {
    /// <summary>
    /// Ties the class to a SOAP binding name and XML namespace; every operation below repeats that
    /// same namespace for its request and response elements.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateService", Namespace="http://allabex.ru")]
    internal class SoapUpdateClient : System.Web.Services.Protocols.SoapHttpClientProtocol, IServiceEndpoint, UpdateClientBase, IDisposable {

        /// <summary>
        /// Backs MaxResponseLength; it is set from UpdateConstants.DefaultBufferSize in the
        /// constructor and later through UpdateClientBase.DefaultBufferSize.
        /// </summary>
        private int _maxResponseLength;

        /// <summary>
        /// Per-client choice about the Expect: 100-continue handshake; GetWebRequest only ever uses
        /// it to switch the handshake off on the service point, never on.
        /// </summary>
        private bool _expect100Continue;

        public SoapUpdateClient() {
            // A cookie container makes cookies set by one response, such as the Connect reply, go
            // out with later calls made by this same instance.
            this.CookieContainer = new System.Net.CookieContainer();
            this.MaxResponseLength = UpdateConstants.DefaultBufferSize;
            // Starts from the process-wide ServicePointManager default, so the handshake is only
            // suppressed if that default is already off, if a caller turns it off, or if Connect
            // later sees a 417.
            Expect100Continue = ServicePointManager.Expect100Continue;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so cookies, buffer size and the handshake
        /// flag are in place before the URL is set.
        /// </summary>
        public SoapUpdateClient(string url) : this() {
            this.Url = url;
        }

        /// <summary>
        /// Converts between whole seconds and the base Timeout in milliseconds. Integer division
        /// drops the remainder, so a 2500 ms timeout reads back as 2, while 30 seconds is stored as
        /// 30000 ms; values above about 2147483 seconds overflow the int multiplication.
        /// </summary>
        public int TimeoutSeconds
        {
            get
            {
                return this.Timeout / 1000;
            }
            set
            {
                this.Timeout = value * 1000;
            }
        }

        public int MaxResponseLength
        {
            get
            {
                return _maxResponseLength;
            }
            set
            {
                _maxResponseLength = value;
            }
        }

        public bool Expect100Continue
        {
            get
            {
                return _expect100Continue;
            }
            set
            {
                _expect100Continue = value;
            }
        }

        /// <summary>
        /// Adjusts every request the base protocol creates. The ServicePoint is shared by requests
        /// to the same host, so switching it off here also affects other requests to that host, and
        /// this code never switches it back on.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            System.Net.WebRequest res = base.GetWebRequest(uri);
            HttpWebRequest httpRequest = res as HttpWebRequest;
            if (httpRequest != null)
            {
                // Writes only when the service point still expects the handshake and this client
                // has opted out; a true flag leaves the service point unchanged.
                if (httpRequest.ServicePoint.Expect100Continue && !Expect100Continue)
                {
                    httpRequest.ServicePoint.Expect100Continue = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the SystemInfo from a new ClientInfo through PackageMappings and sends it with
        /// Connect, which handles the 417 retry.
        /// </summary>
        public void ConnectDefault(ProxyConnectionParams connectionParams) {
            ClientInfo client = new ClientInfo();
            Connect(PackageMappings.ToSystemInfo(client));
        }

        /// <summary>
        /// A 417 Expectation Failed reply means the server refused the Expect: 100-continue
        /// handshake. The flag is turned off and the call is sent once more, and GetWebRequest then
        /// also disables the handshake on the service point. Any other WebException, or a failure
        /// of the retry, reaches the caller.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IServiceConnection/Connect", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Connect(SystemInfo Client) {
            try
            {
                this.Invoke("Connect", new object[] {
                        Client});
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
                            this.Invoke("Connect", new object[] {
                        Client});
                            return;
                        }
                    }
                }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        public AppVersionEntry GetServiceInfoData()
        {
            // Maps the raw reply to an AppVersionEntry; a missing result gives null rather than a
            // mapping call on null.
            ServiceInfo info = ServiceInfo();
            return (info != null ? PackageMappings.ToAppVersionEntry(info) : null);
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/ServiceInfo", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServiceInfo ServiceInfo() {
            // Invoke returns one slot per return value; a null or empty array yields null instead
            // of an index error.
            object[] results = this.Invoke("ServiceInfo", new object[0]);
            return (results != null && results.Length != 0 ? (ServiceInfo)(results[0]) : null);
        }
        
        /// <summary>
        /// The XmlArrayItem attribute makes the serializer read each string element in the
        /// serialization arrays namespace rather than the service namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/GetAvailableUpdateVersions", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] GetAvailableUpdateVersions(string AppName) {
            object[] results = this.Invoke("GetAvailableUpdateVersions", new object[] {
                        AppName});
            return (results != null && results.Length != 0 ? (string[])(results[0]) : null);
        }
        /// <summary>
        /// Always asks for the full history by passing false for NextVersionsOnly, and returns null
        /// if the service sent nothing.
        /// </summary>
        public UpdateHistory GetVersionHistoryDto(string AppName, System.Version Version) {
            FileDataPayload dto = GetVersionHistory(AppName, PackageMappings.ToSerializedVersion(Version), false);
            return (dto != null ? PackageMappings.ToUpdateHistory(dto) : null);
        }
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/GetVersionHistory", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public FileDataPayload GetVersionHistory(string AppName, SerializedVersion Version, bool NextVersionsOnly) {
            object[] results = this.Invoke("GetVersionHistory", new object[] {
                        AppName,
                        Version,
                        NextVersionsOnly});
            return (results != null && results.Length != 0 ? (FileDataPayload)(results[0]) : null);
        }

        /// <summary>
        /// Keeps checksums by passing true for includeDetails.
        /// </summary>
        public UpdateEntity[] GetUpdateVersions(string AppName, System.Version Version)
        {
            return GetUpdateVersionsDetailed(AppName, Version, true);
        }
        public UpdateEntity[] GetUpdateVersionsDetailed(string AppName, System.Version Version, bool includeDetails)
        {
            App.Core.FileDescriptor[] items = GetUpdateItems(AppName, PackageMappings.ToSerializedVersion(Version));
            // When includeDetails is false, each mapped entity has its checksum cleared after
            // mapping. A null item array stays null, and an empty one gives an empty array.
            UpdateEntity[] result = (items != null ? items.Select(s =>
                {
                    UpdateEntity obj = PackageMappings.ToUpdateEntity(s);
                    if (!includeDetails)
                        obj.SetChecksum(null);
                    return obj;
                }).ToArray() : null);
            return result;
        }
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/GetUpdateItems", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common")]
        public App.Core.FileDescriptor[] GetUpdateItems(string AppName, SerializedVersion Version) {
            object[] results = this.Invoke("GetUpdateItems", new object[] {
                        AppName,
                        Version});
            // Unlike the other operations, an empty result array becomes an empty FileDescriptor
            // array, while a null result still yields null, which GetUpdateVersionsDetailed passes
            // on as null.
            if (results == null)
                return null;
            return (results.Length == 0 ? new App.Core.FileDescriptor[0] : (App.Core.FileDescriptor[])(results[0]));
        }

        /// <summary>
        /// Announces the start of a download with an empty file list; the matching end notice is
        /// sent by EndDownloadingUpdate.
        /// </summary>
        public void BeginDownloadingUpdate(string AppName, System.Version Version)
        {
            UpdateDownloadingBegin(AppName, PackageMappings.ToSerializedVersion(Version), new System.String[0]);
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/UpdateDownloadingBegin", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateDownloadingBegin(string AppName, SerializedVersion Version, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] files) {
            this.Invoke("UpdateDownloadingBegin", new object[] {
                        AppName,
                        Version,
                        files});
        }

        /// <summary>
        /// Sends the end notice in the same form as BeginDownloadingUpdate, with an empty file
        /// list.
        /// </summary>
        public void EndDownloadingUpdate(string AppName, System.Version Version) {
            UpdateDownloadingEnd(AppName, PackageMappings.ToSerializedVersion(Version), new System.String[0]);
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/UpdateDownloadingEnd", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateDownloadingEnd(string AppName, SerializedVersion Version, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] files) {
            this.Invoke("UpdateDownloadingEnd", new object[] {
                    AppName, Version, files});
        }

        /// <summary>
        /// Requests one file, compressed when Zip is true, and maps the PackedFileContent to an
        /// UpdatePackage, or returns null if none came back.
        /// </summary>
        public UpdatePackage GetUpdateFileDto(string AppName, System.Version Version, string File, bool Zip)
        {
            PackedFileContent res = GetUpdateFile(AppName, PackageMappings.ToSerializedVersion(Version), File, Zip);
            return res != null ? PackageMappings.ToUpdatePackage(res) : null;
        }
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://allabex.ru/IUpdateService/GetUpdateFile", RequestNamespace="http://allabex.ru", ResponseNamespace="http://allabex.ru", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public PackedFileContent GetUpdateFile(string AppName, SerializedVersion Version, string File, bool Zip) {
            object[] results = this.Invoke("GetUpdateFile", new object[] {
                        AppName,
                        Version,
                        File,
                        Zip});
            return (results != null && results.Length != 0 ? (PackedFileContent)(results[0]) : null);
        }
        /// <summary>
        /// These explicit IServiceEndpoint members pass straight through to the base protocol's
        /// Url, Proxy and ClientCertificates, so values set through either interface or the class
        /// itself are the same values.
        /// </summary>
        string IServiceEndpoint.ServerUrl {
            get { return this.Url; }
            set { this.Url = value; }
        }

        System.Net.IWebProxy IServiceEndpoint.Proxy {
            get { return this.Proxy; }
            set { this.Proxy = value; }
        }

        System.Security.Cryptography.X509Certificates.X509CertificateCollection IServiceEndpoint.ClientCertificates {
            get { return this.ClientCertificates; }
        }

        /// <summary>
        /// The UpdateClientBase members below only forward to the public methods of this class
        /// under the interface's names and add no logic of their own.
        /// </summary>
        string[] UpdateClientBase.Applications(string AppName) {
            return GetAvailableUpdateVersions(AppName);
        }

        UpdateHistory UpdateClientBase.Application(string AppName, System.Version Version) {
            return GetVersionHistoryDto(AppName, Version);
        }

        UpdateEntity[] UpdateClientBase.Files(string AppName, System.Version Version) {
            return GetUpdateVersions(AppName, Version);
        }

        UpdateEntity[] UpdateClientBase.Files(string AppName, System.Version Version, bool includeDetails) {
            return GetUpdateVersionsDetailed(AppName, Version, includeDetails);
        }

        void UpdateClientBase.BeginDownload(string AppName, System.Version Version) {
            BeginDownloadingUpdate(AppName, Version);
        }

        void UpdateClientBase.EndDownload(string AppName, System.Version Version) {
            EndDownloadingUpdate(AppName, Version);
        }

        UpdatePackage UpdateClientBase.GetFile(string AppName, System.Version Version, string File, bool Zip) {
            return GetUpdateFileDto(AppName, Version, File, Zip);
        }

        /// <summary>
        /// The connectionParams argument is passed to ConnectDefault.
        /// </summary>
        void UpdateClientBase.PingService(ProxyConnectionParams connectionParams) {
            ConnectDefault(connectionParams);
        }

        string UpdateClientBase.EndpointUrl() {
            return this.Url;
        }

        void UpdateClientBase.EndpointUrl(string url) {
            this.Url = url;
        }

        /// <summary>
        /// Only stores the size in MaxResponseLength.
        /// </summary>
        void UpdateClientBase.DefaultBufferSize(int size) {
            MaxResponseLength = size;
        }

        /// <summary>
        /// In seconds.
        /// </summary>
        void UpdateClientBase.Timeout(int timeout) {
            // Goes through TimeoutSeconds, which multiplies by 1000 for the base Timeout in
            // milliseconds.
            TimeoutSeconds = timeout;
        }

        void UpdateClientBase.Expect100Continue(bool value) {
            // Takes effect on the next request through GetWebRequest; setting true does not
            // re-enable a service point that was already switched off.
            Expect100Continue = value;
        }

        System.Security.Cryptography.X509Certificates.X509CertificateCollection UpdateClientBase.ClientCertificates() {
            return this.ClientCertificates;
        }

        void UpdateClientBase.HttpWebProxy(System.Net.IWebProxy proxy) {
            this.Proxy = proxy;
        }
    }
}
