namespace App.Settings2
{
  using App.Core;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;

  /// <summary>
  /// Provides a updater client, which is able to retrieve information about system updates, what are
  /// available for download or already downloaded.
  /// </summary>
  internal sealed class UpdateManager : IDisposable
  {
    /// <summary>
    /// Concrete client chosen from the endpoint path in the public constructor, or injected by the
    /// caller.
    /// </summary>
    private UpdateClientBase _UpdateService;

    /// <summary>
    /// Tritt auf wenn die Datei abgefragt wird.
    /// </summary>
    private EventHandler<DownloadProgressEventArgs> m_DownloadProgressChanged;

    private ProxyConnectionParams _ConnParams;

    /// <summary>
    /// Registriert einen Handler, der auftritt wenn eine Datei gelesen wird.
    /// </summary>
    public void AddProgressHandler(EventHandler<DownloadProgressEventArgs> value)
    {
      // Same lock-free subscribe loop as ProgressStream, so handlers can be added from any thread.
      EventHandler<DownloadProgressEventArgs> handler = m_DownloadProgressChanged;
      EventHandler<DownloadProgressEventArgs> handler2;
      do
      {
        handler2 = handler;
        handler = Interlocked.CompareExchange(ref m_DownloadProgressChanged, (EventHandler<DownloadProgressEventArgs>)Delegate.Combine(handler2, value), handler2);
      }
      while (handler != handler2);
    }

    /// <summary>
    /// Entfernt einen Handler, der auftritt wenn eine Datei gelesen wird.
    /// </summary>
    public void RemoveProgressHandler(EventHandler<DownloadProgressEventArgs> value)
    {
      EventHandler<DownloadProgressEventArgs> handler = m_DownloadProgressChanged;
      EventHandler<DownloadProgressEventArgs> handler2;
      do
      {
        handler2 = handler;
        handler = Interlocked.CompareExchange(ref m_DownloadProgressChanged, (EventHandler<DownloadProgressEventArgs>)Delegate.Remove(handler2, value), handler2);
      }
      while (handler != handler2);
    }

    /// <summary>
    /// Deklanchiert das Ereignis DownloadProgressChanged.
    /// </summary>
    /// <param name="e">Event-Argument.</param>
    private void OnDownloadProgressChanged(DownloadProgressEventArgs e)
    {
      // call the event handler
      if (m_DownloadProgressChanged != null)
      {
        // Subscriber exceptions are written to debug output and swallowed so a progress handler
        // cannot abort a transfer.
        try
        {
          m_DownloadProgressChanged(this, e);

        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine(ex);
        } // fail silently

      }
    }

    private Boolean _Disposed = false;

    /// <summary>
    /// Initializes a new instance of UpdateManager.
    /// </summary>
    private UpdateManager() : base()
    {
      SetBufferSize(UpdateConstants.DefaultBufferSize);
    }

    /// <summary>
    /// Initializes a new instance of UpdateManager.
    /// </summary>
    /// <param name="connParams">Connection parameters to service.</param>
    public UpdateManager(ProxyConnectionParams connParams)
    : this()
    {
      if (connParams == null)
        throw new ArgumentNullException("connParams");

      // A clone is stored so the path rewrite below does not change the caller's parameters.
      this.SetConnectionParams((ProxyConnectionParams)connParams.Clone());

      // Ist die angegebene URL des Pfads die virtuelle URL des Endpunktanbieters
      string path = this.GetConnectionParams().Builder.Path.TrimEnd('/');

      // Nur der Dateiname
      string fileName = System.IO.Path.GetFileName(path);

      // Ist die Dateierweiterung angegeben?
      string fileExt = System.IO.Path.GetExtension(fileName);

      // Ummapping der URL welche im Client angegeben wurde
      if (path.ToLower().Contains("/service.ashx/sid"))
      {
        // Endpoint path decides the client type; e.g. ".../UpdateService.ashx" selects
        // UpdateClient, a path without an extension such as ".../update" becomes
        // ".../update/updateservice.svc" with the SOAP client.
        _UpdateService = new SoapUpdateClient();
      }
      else if (path.EndsWith("/updateservice.svc", StringComparison.CurrentCultureIgnoreCase))
      {
        _UpdateService = new SoapUpdateClient();
      }
      else if (path.EndsWith("/updateservice.ashx", StringComparison.CurrentCultureIgnoreCase))
      {
        _UpdateService = new UpdateClient();
      }
      else if (fileExt == String.Empty)
      {
        path = path + "/updateservice.svc"; // Standardtyp
        _UpdateService = new SoapUpdateClient();
      }
      else
      {
        _UpdateService = new SoapUpdateClient(); // Standardtyp
      }

      // Written back so the endpoint URL built in Refresh includes the rewritten path.
      this.GetConnectionParams().Builder.Path = path;

      // Die gemappte URL eingenommen, die Verbindungsparameter in den Client injizieren.
      this.Refresh(this.GetConnectionParams());
    }

    /// <summary>
    /// Uses the supplied client unchanged with no path mapping, but still pings the service, so
    /// construction fails if it is unreachable.
    /// </summary>
    public UpdateManager(UpdateClientBase updateServiceClient, ProxyConnectionParams connParams)
      : this()
    {
      if (updateServiceClient == null)
        throw new ArgumentNullException("updateServiceClient");

      if (connParams == null)
        throw new ArgumentNullException("connParams");

      this.SetConnectionParams((ProxyConnectionParams)connParams.Clone());
      _UpdateService = updateServiceClient;

      // Die gemappte URL eingenommen, die Verbindungsparameter in den Client injizieren.
      this.Refresh(this.GetConnectionParams());
    }

    /// <summary>
    /// Description: Returns the connection parameters to the service.
    /// </summary>
    public ProxyConnectionParams GetConnectionParams()
    {
      return _ConnParams;
    }

    /// <summary>
    /// Description: Sets the connection parameters to the service.
    /// </summary>
    private void SetConnectionParams(ProxyConnectionParams value)
    {
      _ConnParams = value;
    }

    private Int32 _DefaultBufferSize;

    /// <summary>
    /// Description: Returns the default buffer size for any downloand operation.
    /// </summary>
    public Int32 GetBufferSize()
    {
      return _DefaultBufferSize;
    }

    /// <summary>
    /// Description: Sets the default buffer size for any downloand operation.
    /// </summary>
    public void SetBufferSize(Int32 value)
    {
      _DefaultBufferSize = value;
    }

    /// <summary>
    /// Any service failure, including a null reply, is wrapped in InvalidOperationException; an
    /// empty array yields an empty list.
    /// </summary>
    public List<String> GetUpdateNames(String appName)
    {
      String[] responseData = default(String[]);

      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      try
      {
        // retrieve application updates
        responseData = _UpdateService.Applications(appName);

        if (responseData == null)
          throw new System.IO.InvalidDataException("От сервиса не получены данные.");
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка получения списка обновлений.", ex);
      }

      return responseData.ToList();
    }

    /// <summary>
    /// A null package from the service is returned as null, not treated as an error.
    /// </summary>
    public UpdateHistory GetUpdateHistory(String appName, Version version)
    {
      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("Недопустимое значение.", "appName");

      if (version == null)
        throw new ArgumentNullException("version");

      UpdateHistory result = default(UpdateHistory);

      try
      {
        // retrieve application updates
        result = _UpdateService.Application(appName, version);
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка получения истории обновлений.", ex);
      }

      return result;
    }

    /// <summary>
    /// Unlike GetUpdateNames, an empty file list is an error: an update with no files throws.
    /// </summary>
    public List<UpdateEntity> GetUpdateFiles(String appName, Version version)
    {
      UpdateEntity[] responseData = default(UpdateEntity[]);

      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      try
      {
        // retrieve application updates
        responseData = _UpdateService.Files(appName, version);

        if (responseData == null)
          throw new System.IO.InvalidDataException("От сервиса не получены данные.");
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка получения списка файлов входящих в обновление.", ex);
      }

      // test if file exists
      List<UpdateEntity> result;
      if (responseData.Length > 0)
        result = new List<UpdateEntity>(responseData);
      else
        throw new InvalidOperationException("На сервере отсутствуют файлы обновления.");

      return result;
    }

    public List<UpdateEntity> GetAllUpdateFiles(String appName, Version version, Boolean cleanStage)
    {
      UpdateEntity[] responseData = default(UpdateEntity[]);

      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      try
      {
        // retrieve application updates
        responseData = _UpdateService.Files(appName, version, cleanStage);

        if (responseData == null)
          throw new System.IO.InvalidDataException("От сервиса не получены данные.");
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка получения списка файлов входящих в обновление.", ex);
      }

      // test if file exists
      List<UpdateEntity> result;
      if (responseData.Length > 0)
        result = responseData.ToList();
      else
        throw new InvalidOperationException("На сервере отсутствуют файлы обновления.");

      return result;
    }

    public void BeginDownloadTransaction(String appName, Version version)
    {
      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      try
      {
        // begin a long time transaction session
        _UpdateService.BeginDownload(appName, version);
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка начала транзакции загрузки файлов.", ex);
      }
    }

    /// <summary>
    /// Failures are only logged, so closing a transaction never throws once arguments are valid.
    /// </summary>
    public void EndDownloadTransaction(String appName, Version version)
    {
      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      try
      {
        // end a long time transaction session
        _UpdateService.EndDownload(appName, version);
      }
      catch (Exception ex)
      {
        System.Diagnostics.Debug.WriteLine(ex); // fail silently but allow inspection.
      }
    }

    /// <summary>
    /// Items that are neither directory nor file are silently ignored. Both kinds are placed under
    /// downloadDir via ResolveTargetPath, which rejects names leaving it.
    /// </summary>
    public void DownloadUpdateFile(String appName, Version version, UpdateEntity updateItem, String downloadDir, ref Boolean directoryStructureSupported)
    {
      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      if (updateItem == null)
        throw new ArgumentNullException("updateItem");

      if (String.IsNullOrEmpty(downloadDir))
        throw new ArgumentException("downloadDir");

      // If the items is a directory, just ensure that a local directory is reproduced.
      if (updateItem.GetIsDirectory())
      {
        System.IO.DirectoryInfo targetDir = new System.IO.DirectoryInfo(ResolveTargetPath(downloadDir, updateItem.GetDisplayName()));
        if (!targetDir.Exists)
        {
          targetDir.Create();
        }
      }
      else if (updateItem.GetIsFile())
      {
        String remoteFileName = updateItem.GetDisplayName();
        System.IO.FileInfo targetFileInfo = new System.IO.FileInfo(ResolveTargetPath(downloadDir, remoteFileName));

        if (targetFileInfo.Exists)
        {
          // Clears read-only and similar attributes so Create can overwrite an existing file.
          targetFileInfo.Attributes = System.IO.FileAttributes.Normal; // remove all attributes
        }

        // Ensure that all directory items exist
        if (!targetFileInfo.Directory.Exists)
        {
          targetFileInfo.Directory.Create();
        }

        // The ref flag is passed as the cleanStage argument of OpenFileStream and is never changed
        // here.
        System.IO.Stream sourceFileStream = this.OpenFileStream(appName, version, remoteFileName, directoryStructureSupported);

        if (sourceFileStream == null)
          throw new System.IO.InvalidDataException("От сервиса не получены данные.");

        // Get the source stream with the file content.
        using (sourceFileStream)
        using (var targetFileStream = targetFileInfo.Create())
        {
          Byte[] rawdata = new Byte[this.GetBufferSize()];
          Int32 readCount = default(Int32);
          while ((readCount = sourceFileStream.Read(rawdata, 0, rawdata.Length)) > 0)
          {
            targetFileStream.Write(rawdata, 0, readCount);
          }
        }

        // Refresh is required; FileInfo caches Length from before the write.
        targetFileInfo.Refresh();

        // test if the download file is corrupted
        if (targetFileInfo.Length != updateItem.GetSize())
        {
          throw new InvalidOperationException(string.Format("Размер загруженного файла ({0} байт) не совпадает с размером файла на сервере обновлений ({1} байт).", targetFileInfo.Length, updateItem.GetSize())); // Fail
        }

        // Adjust informations for the local file
        targetFileInfo.CreationTime = DateTime.Now;

        // MinValue means the server sent no modification time, so the local write time is left as
        // written.
        if (updateItem.GetLastModified() != DateTime.MinValue)
        {
          targetFileInfo.LastWriteTime = updateItem.GetLastModified();
        }
      }
    }

    private static String ResolveTargetPath(String baseDir, String relativeName)
    {
      String basePath = Path.GetFullPath(baseDir);
      String fullPath = Path.GetFullPath(Path.Combine(basePath, relativeName ?? String.Empty));
      String prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

      if (!String.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) && !fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        throw new InvalidOperationException(String.Format("Недопустимое имя файла обновления: \"{0}\".", relativeName));

      return fullPath;
    }

    /// <summary>
    /// Returns null when the service has no such file; the bytes are already decompressed by
    /// OpenFileStream.
    /// </summary>
    public Byte[] DownloadFileBytes(String appName, Version version, String filename, Boolean cleanStage = false)
    {
      Stream sourceFileStream = this.OpenFileStream(appName, version, filename, cleanStage);

      // Get the source stream with the file content.
      Byte[] result;
      if (sourceFileStream != null)
      {
        using (sourceFileStream)
        using (MemoryStream targetFileStream = new MemoryStream())
        {
          // Dekomprimierung wird bereits im OpenFileStream() gemacht

          Byte[] rawdata = new Byte[this.GetBufferSize()];
          Int32 readCount = default(Int32);
          while ((readCount = sourceFileStream.Read(rawdata, 0, rawdata.Length)) > 0)
          {
            targetFileStream.Write(rawdata, 0, readCount);
          }

          result = targetFileStream.ToArray();
        }
      }
      else
      {
        result = null;
      }

      return result;
    }

    /// <summary>
    /// Returns null if the service knows no such file; otherwise a ProgressStream whose events are
    /// forwarded to this manager's subscribers.
    /// </summary>
    public Stream OpenFileStream(String appName, Version version, String filename, Boolean cleanStage = false)
    {
      if (String.IsNullOrEmpty(appName))
        throw new ArgumentException("appName");

      if (version == null)
        throw new ArgumentNullException("version");

      if (String.IsNullOrEmpty(filename))
        throw new ArgumentException("fileName");

      // Captured by the progress lambda below, so it must be assigned before the handler is
      // attached.
      Int64 responseDataLength = 0; // Trick closure
      UpdateEntity responseInfo;
      Stream resultStream;

      if ((_UpdateService is UpdateClient))
      {
        UpdateClient updateServiceNet = (UpdateClient)(_UpdateService);
        // The info lookup always uses false; only the stream request passes cleanStage.
        responseInfo = updateServiceNet.GetFileInfo(appName, version, filename, false); // No matter what the cleanStage parameter is.
        if (responseInfo == null)
        {
          resultStream = null;
          return resultStream;
        }

        responseDataLength = responseInfo.GetSize();
        try
        {
          resultStream = updateServiceNet.OpenFileStream(appName, version, filename, cleanStage);
        }
        catch (Exception ex)
        {
          throw new InvalidOperationException(String.Format("Ошибка загрузки файла \"{0}\".", filename), ex);
        }
      }
      else
      {
        UpdatePackage responseData = default(UpdatePackage);
        try
        {
          // retrieve application updates
          responseData = this._UpdateService.GetFile(appName, version, filename, cleanStage);
          if (responseData == null)
          {
            resultStream = null;
            return resultStream;
          }
        }
        catch (Exception ex)
        {
          throw new InvalidOperationException(String.Format("Ошибка загрузки файла \"{0}\".", filename), ex);
        }

        // length of raw data delivered
        responseDataLength = responseData.GetData().Length;

        responseInfo = responseData.GetEntity();

        resultStream = new MemoryStream(responseData.GetData());

        // The GZip wrapper owns the memory stream, so disposing the returned stream releases both.
        if (responseData.GetIsZipped()) // If a compress stream was returned, make the decompressor.
        {
          resultStream = new System.IO.Compression.GZipStream(resultStream, System.IO.Compression.CompressionMode.Decompress);
        }
      }

      ProgressStream progressStream = new ProgressStream(responseInfo, resultStream);

      // Capture the progress of file transfer.
      // The source size is used for the progress instead of the dest (if compressed) because the speed of
      // any stream consuming application would compute based on its in speed.
      EventHandler<DownloadProgressEventArgs> capturingDownloadProgressChanged = (sender, e) =>
      {
        e.BytesReceived = responseDataLength;
        this.OnDownloadProgressChanged(e);
      };

      progressStream.AddProgressHandler(capturingDownloadProgressChanged);

      return progressStream;
    }

    /// <summary>
    /// Pushes settings into the client and pings it; any ping failure disposes the manager with its
    /// client and becomes ProxyException naming the endpoint.
    /// </summary>
    private void Refresh(ProxyConnectionParams connParams)
    {
      // Anbindung testen
      this.SetWSConnectionParams(_UpdateService, connParams);

      try
      {
        _UpdateService.PingService(connParams);
      }
      catch (Exception ex)
      {
        string endpointUrl = _UpdateService.EndpointUrl();
        this.Dispose();
        throw new ProxyException(String.Format("Не удалось установить соединение с сервисом обновлений: {0}", endpointUrl), ex);
      }
    }

    private void SetWSConnectionParams(UpdateClientBase client, ProxyConnectionParams connParams)
    {
      // Buffer size must be set before construction calls this, which the private constructor
      // guarantees.
      client.DefaultBufferSize(this.GetBufferSize());

      // Target URL
      client.EndpointUrl(connParams.ToString());

      client.Timeout(connParams.Timeout);

      client.Expect100Continue(connParams.Expect100Continue);

      // Certificates
      if (connParams.Certificates != null)
        client.ClientCertificates().AddRange(connParams.Certificates);

      // Set the http proxy
      this.SetWSProxy(client, connParams);
    }

    private void SetWSProxy(UpdateClientBase client, ProxyConnectionParams connParams)
    {
      // Set the proxy

      try
      {
        System.Net.IWebProxy proxy;
        // With no proxy configured an empty WebProxy is still set, which keeps the request off the
        // system default proxy.
        if (connParams.UseProxy)
        {
          String proxyAddress = connParams.Proxy.ToString();
          String proxyUser = connParams.Proxy.Login;
          String proxyPassword = connParams.Proxy.Password;
          String proxyDomain = connParams.Proxy.Domain;
          // Even with the system proxy, explicit user credentials below override the default
          // credentials.
          if (connParams.Proxy.UseDefaultWebProxy)
          {
            proxy = System.Net.WebRequest.GetSystemWebProxy();
          }
          else
          {
            proxy = new System.Net.WebProxy(proxyAddress, connParams.Proxy.BypassProxyOnLocal);
          }

          // Set proxy authentication
          if (!String.IsNullOrEmpty(proxyUser) && !String.IsNullOrEmpty(proxyPassword))
          {
            if (String.IsNullOrEmpty(proxyDomain))
            {
              proxy.Credentials = new System.Net.NetworkCredential(proxyUser, proxyPassword);
            }
            else
            {
              proxy.Credentials = new System.Net.NetworkCredential(proxyUser, proxyPassword, proxyDomain);
            }
          }
          else
          {
            proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
          }
        }
        else
        {
          proxy = new System.Net.WebProxy();
          proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
        }

        client.HttpWebProxy(proxy);
      }
      catch (Exception ex)
      {
        throw new InvalidOperationException("Ошибка установки параметров прокси-сервера.", ex);
      }
    }

    #region IDisposable Support

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases resources. This should be the only place where Dispose() logic happens.
    /// </summary>
    private void Dispose(Boolean disposing)
    {
      // Checked before and again inside the lock so concurrent callers dispose the client only
      // once.
      if (_Disposed)
        return;

      lock (this)
      {
        // we want to introduce a synchronization guard to prevent any attempts
        // to Dispose the same operation object twice. It also automatically
        // provides synchronized access to _Disposed flag.

        // Check the flag once again. If the object was disposed before we obtain
        // the lock, then bail out.
        if (_Disposed)
          return;

        // From the finalizer only the flag is set; managed members are not touched.
        if (disposing)
        {
          // First, tell callbacks that we dying.
          m_DownloadProgressChanged = null;

          // Done, dispose the service client
          if (_UpdateService != null)
            _UpdateService.Dispose();
        }

        // Note that we finished the disposal

        _Disposed = true;

      }  // SyncLock -- End of synchronized block
    }

    ~UpdateManager()
    {
      Dispose(false);
    }
    #endregion
  }
}
