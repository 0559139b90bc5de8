using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace App.Settings2
{
    /// <summary>
    /// Адрес, прокси и сертификаты клиента, через которые клиент обращается к сервису обновлений.
    /// </summary>
    internal interface IServiceEndpoint
    {
        string ServerUrl { get; set; }

        IWebProxy Proxy { get; set; }

        X509CertificateCollection ClientCertificates { get; }
    }
}
