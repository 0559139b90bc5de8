using System;
using System.Collections.Generic;
using Allabex.UpdateService;
using System.ServiceModel;
using App.Core;
using App.Settings2;

namespace Allabex.UpdateService.Client
{
    /// <summary>
    /// Сервис обновлений. Контролирует доступ к обновлению и производит
    /// его загрузку.
    /// </summary>
    public class UpdateService : IUpdateDataService, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Клиент того, кто предоставляет услугу.
        /// </summary>
        private readonly UpdateManager serviceProxy;
        #endregion // Private fields

        #region Public constructors

        public UpdateService(ConnectionParameters connParams)
        {
            try
            {
                // A ProxyException thrown here is rewrapped as ConnectionException with its inner
                // exception, so callers handle the same type as for UpdateDbService.
                serviceProxy = new UpdateManager(connParams.ToNativeParameters());
            }
            catch (ProxyException exc)
            {
                throw new ConnectionException(exc.Message, exc.InnerException);
            }
        }

        #endregion // Public constructors
        #region Public methods
        /// <summary>
        /// Получение имен обновляемых приложений. 
        /// Метод не поддерживается.
        /// </summary>
        public List<string> GetAvailableUpdateApplications()
        {
            // The remote service has no listing call, so callers must already know the application
            // name.
            throw new NotSupportedException("Получение списка обновляемых приложений не поддерживается");
        }
        /// <summary>
        /// Получение версий обновлений для указанного приложения, поддерживаемых
        /// сервером.
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        public List<string> GetAvailableUpdateVersions(string appName)
        {
            return serviceProxy.GetUpdateNames(appName);
        }
        /// <summary>
        /// Загружает передаваемое обновление с сервера
        /// </summary>
        /// <param name="updateItem">Передаваемый элемент обновления</param>
        /// <param name="downloadDir">Каталог, в который производится 
        /// загрузка</param>
        public void GetUpdateItem(string appName, Version version, IUpdateItemInfo updateItem, string downloadDir)
        {
            // The flag is local and never read, so this path offers no way to cancel.
            bool cancel = false;
            // The cast requires updateItem to be an UpdateDataInfo, as GetUpdateItems returns;
            // any other implementation throws InvalidCastException.
            serviceProxy.DownloadUpdateFile(appName, version, ((UpdateDataInfo)updateItem).updateItem, downloadDir, ref cancel);
        }
        /// <summary>
        /// Формирует список элементов, входящих в обновление
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        /// <param name="version">Версия обновления</param>
        /// <param name="calcFileChecksum">Рассчитывать контрольная сумма (лишь для обновления файлов)</param>
        /// <returns>Список элементов обновления</returns>
        public List<IUpdateItemInfo> GetUpdateItems(string appName, Version version, bool calcFileChecksum)
        {
            List<UpdateEntity> updateItems = serviceProxy.GetAllUpdateFiles(appName, version, calcFileChecksum);
            // The converter is cached in a static field on first use; two threads racing here only
            // build it twice, which does no harm.
            if (UpdateItemInfoConverter == null) UpdateItemInfoConverter = new Converter<UpdateEntity, IUpdateItemInfo>(ToUpdateItemInfo);
            return updateItems.ConvertAll<IUpdateItemInfo>(UpdateItemInfoConverter);
        }
        /// <summary>
        /// Обновляет состояние - обновление в БД в данный момент закачивается на 
        /// клиентское устройство
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        /// <param name="version">Версия обновления</param>
        public void UpdateDownloadingBegin(string appName, Version version)
        {
            serviceProxy.BeginDownloadTransaction(appName, version);
        }
        /// <summary>
        /// Обновляет состояние - обновление в БД больше не закачивается на 
        /// клиентское устройство
        /// </summary>
        /// <param name="appName">Имя приложения</param>
        /// <param name="version">Версия обновления</param>
        public void UpdateDownloadingEnd(string appName, Version version)
        {
            serviceProxy.EndDownloadTransaction(appName, version);
        }
        /// <summary>
        /// Принудительно освобождает ресурсы, используемые 
        /// объектом сервиса
        /// </summary>
        public void Dispose()
        {
            // The proxy is created in the constructor or the constructor throws, so it is null
            // only if the constructor did not finish.
            if (serviceProxy != null)
            {
                serviceProxy.Dispose();
            }
        }
        #endregion // Public methods
        #region Private methods
        
        /// <summary>
        /// Преобразователь элементов обновления в интерфейс элемента обновления
        /// </summary>
        private static Converter<UpdateEntity, IUpdateItemInfo> UpdateItemInfoConverter;
        private static IUpdateItemInfo ToUpdateItemInfo(UpdateEntity updateItem)
        {
            return new UpdateDataInfo(updateItem);
        }

        #endregion // Private methods
    }
}
