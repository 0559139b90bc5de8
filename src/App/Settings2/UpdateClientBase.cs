using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using App.Core;

namespace App.Settings2
{
    /// <summary>
    /// Клиент сервиса обновлений, через который работает UpdateManager: SoapUpdateClient (SOAP)
    /// или UpdateClient (JSON). Настройки задаются и читаются методами.
    /// </summary>
    internal interface UpdateClientBase : IDisposable
    {
        /// <summary>Версии обновлений приложения.</summary>
        string[] Applications(string appName);

        /// <summary>История версии.</summary>
        UpdateHistory Application(string appName, Version version);

        UpdateEntity[] Files(string appName, Version version);

        UpdateEntity[] Files(string appName, Version version, bool cleanStage);

        void BeginDownload(string appName, Version version);

        void EndDownload(string appName, Version version);

        /// <summary>Содержимое файла версии или null, если такого файла нет.</summary>
        UpdatePackage GetFile(string appName, Version version, string fileName, bool cleanStage);

        /// <summary>Проверяет соединение с сервисом (и входит в него, если он этого требует).</summary>
        void PingService(ProxyConnectionParams connParams);

        string EndpointUrl();

        void EndpointUrl(string url);

        void DefaultBufferSize(int size);

        void Timeout(int timeout);

        void Expect100Continue(bool value);

        X509CertificateCollection ClientCertificates();

        void HttpWebProxy(IWebProxy proxy);
    }
}
