/*
 * Serves application updates straight from a SQL Server database: application names and versions
 * come from [dbo].[appupdate_APP], the item list and file contents of one version from
 * [dbo].[appupdate_APPFILES]. Methods that query the database open a connection of their own
 * through GetConnection and, where a version is needed, resolve its row ID with FindAppVersion.
 * The public query methods wrap failures in an Exception whose message names the step.
 * GetUpdateFile reads a whole file into memory, closes the connection, then writes it under the
 * download folder in chunks while raising DownloadFileProgress. The IS_UPDATING flag ties the
 * methods together: UpdateUploadingBegin sets it, UpdateUploadingEnd writes NULL, and while it is
 * true UpdateDownloadingBegin, GetUpdateFile and UpdateUploadingBegin itself refuse to run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

using App.Core;
using App.Settings2;

namespace Allabex.UpdateService.Client
{
    /// <summary>
    /// Сервис базы данных обновлений
    /// </summary>
    public partial class UpdateDbService : IUpdateDataService, IDisposable
    {
        #region Compile-time constants
        
        /// <summary>
        /// Размер буфера для движения данных.
        /// </summary>
        private static readonly int DataBufferSize = UpdateConstants.DefaultBufferSize;
        
        #endregion // Compile-time constants

        #region Properties
        
        /// <summary>
        /// Строка подключения, параметры подключения.
        /// </summary>
        public DbConnectionStringBuilder ConnectionString { get; set; }

        /// <summary>
        /// Возвращает имя БД и объект.
        /// </summary>
        public string Database
        {
            get
            {
                // Without a builder the name is empty, so error messages built from Database still
                // format.
                if (ConnectionString == null) { return string.Empty; }
                // SqlClient's builder knows the synonyms of the keys, such as Server and Database.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString.ConnectionString);
                // Returns server and catalog joined by a comma: Server=db1;Database=Updates gives
                // "db1, Updates", whichever synonym spelled the keys.
                return string.Format("{0}, {1}", builder.DataSource, builder.InitialCatalog);
            }
        }
        
        #endregion // Properties

        #region Public constructors

        /// <summary>
        /// Конструктор класса службы базы данных обновлений.
        /// </summary>
        /// <param name="connString">Строка параметров подключения к БД.</param>
        public UpdateDbService(string connString)
            : this(new DbConnectionStringBuilder() { ConnectionString = connString }) { }

        /// <summary>
        /// Конструктор класса службы базы данных обновлений.
        /// </summary>
        /// <param name="connParams">Параметры подключения к БД.</param>
        public UpdateDbService(DbConnectionStringBuilder connParams)
        {
            // The builder is kept by reference, not copied; GetConnection later removes the "Data
            // Source Type" key from this same object, so the caller's builder changes too.
            ConnectionString = connParams;
            // Opening a connection here makes construction fail with ConnectionException when the
            // database cannot be reached, rather than on the first query.
            TryConnect();
        }

        #endregion // Public constructors

        /// <summary>
        /// Проверяет возможность подключения к БД.
        /// </summary>
        public void TryConnect()
        {
            // The connection is opened and disposed at once; the only effect is the
            // ConnectionException GetConnection throws when opening fails.
            using (DbConnection dbConnection = GetConnection()) { /* NOP */ }
        }

        /// <summary>
        /// Получает имена обновляемых приложений.
        /// </summary>
        public List<string> GetAvailableUpdateApplications()
        {
            // Stays empty when the table has no rows; an empty table is not an error here, unlike
            // in GetAvailableUpdateVersions.
            List<string> appNames = new List<string>();

            // Every failure, ConnectionException included, comes out as a plain Exception with the
            // original as InnerException.
            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    // формируем параметры запроса
                    string commandText = string.Format(
                        "SELECT DISTINCT NAME FROM [dbo].[appupdate_APP]"
                        );

                    // DISTINCT leaves one entry per name even when the table holds rows for
                    // several versions of the same application.
                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // One NULL name aborts the whole call instead of being
                                    // skipped.
                                    if (reader.IsDBNull(0)) { throw new Exception("Поле [NAME] в таблице [dbo].[appupdate_APP] не должно иметь значение NULL."); }
                                    string appName = reader.GetString(0);

                                    appNames.Add(appName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при формировании списка обновляемых приложений.", ex);
            }

            return appNames;
        }
        /// <summary>
        /// Получение версий обновлений для указанного приложения, поддерживаемых сервером.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        public List<string> GetAvailableUpdateVersions(string appName)
        {
            List<string> appVersions = new List<string>();

            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    // формируем параметры запроса
                    string commandText = "SELECT VERSION FROM [dbo].[appupdate_APP] WHERE NAME=@name";

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        // A null appName is sent as DBNull; under standard NULL comparison
                        // NAME=NULL matches no row, so it ends in the not-found exception below.
                        // The parameter keeps the name out of the SQL text.
                        SqlParameter nameParameter = new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)appName ?? DBNull.Value };
                        command.Parameters.Add(nameParameter);

                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (reader.IsDBNull(0)) { throw new Exception("Поле [VERSION] в таблице [dbo].[appupdate_APP] не должно иметь значение NULL."); }
                                    string appVersion = reader.GetString(0);

                                    appVersions.Add(appVersion);
                                }
                            }
                            else
                            {
                                // No rows means the application is unknown, reported as an error
                                // rather than an empty list; Database adds server and catalog to
                                // the message.
                                throw new Exception(string.Format("Приложение '{0}' в БД \"{1}\" не найдено.", appName, Database));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The not-found message above becomes the InnerException of this one.
                throw new Exception(string.Format("Ошибка при формировании списка доступных версий приложения '{0}'.", appName), ex);
            }

            return appVersions;
        }
        /// <summary>
        /// Обновляет состояние - обновление в БД в данный момент закачивается на клиентское устройство.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        public void UpdateDownloadingBegin(string appName, Version version)
        {
            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    int appVersionId;
                    // The ID is an int, so formatting it into the SQL text below yields only
                    // digits.
                    if (!FindAppVersion(appName, version, out appVersionId))
                    {
                        throw new Exception(string.Format("Обновление {{{0}}} приложения '{1}' в БД \"{2}\" не найдено.", version, appName, Database));
                    }

                    // формируем параметры запроса
                    string commandText = string.Format(
                        "SELECT IS_UPDATING FROM [dbo].[appupdate_APP] WHERE ID={0}", appVersionId
                        );

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        object value = command.ExecuteScalar();
                        // NULL and false both allow the download; only true, written by
                        // UpdateUploadingBegin, blocks it. The method only checks and writes
                        // nothing to the database.
                        if (value != DBNull.Value && ((bool)value) == true)
                        {
                            throw new Exception("Загрузка обновления в данный момент невозможна. Администратор обновляет приложение.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка в процедуре открытия транзакции загрузки файлов из БД.", ex);
            }
        }
        /// <summary>
        /// Обновляет состояние - обновление в БД больше не закачивается на клиентское устройство.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        public void UpdateDownloadingEnd(string appName, Version version)
        {
        }
        /// <summary>
        /// Загружает передаваемое обновление с сервера.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        /// <param name="updateItem">Передаваемый элемент обновления.</param>
        /// <param name="downloadDir">Каталог, в который производится загрузка.</param>
        public void GetUpdateItem(string appName, Version version, IUpdateItemInfo updateItem, string downloadDir)
        {
            // Directories are created locally without touching the database; files go to
            // GetUpdateFile, which reads their contents from the database.
            if (updateItem.IsDirectory)
            {
                try
                {
                    // формируем локальный путь к загруженному каталогу
                    string dirFullPath = CombineDownloadPath(downloadDir, updateItem.RelativeName);
                    // проверяем - может каталог уже существует?
                    if (!Directory.Exists(dirFullPath))
                    {
                        // создаём каталог по имени, указанному в элементе
                        Directory.CreateDirectory(dirFullPath);
                    }

                    // создаём экземпляр класса для каталога
                    DirectoryInfo updatedDirInfo = new DirectoryInfo(dirFullPath)
                    {
                        // записываем атрибуты каталога
                        CreationTime = DateTime.Now,
                    };
                    // DateTime.MinValue marks an unknown time (see GetUpdateItems), so the folder
                    // keeps its own write time.
                    if (updateItem.LastWriteTime != DateTime.MinValue) { updatedDirInfo.LastWriteTime = updateItem.LastWriteTime; }
                    // Only ReadOnly and Hidden are considered; an existing folder keeps its other
                    // attributes, since its current Attributes are the base of the new value.
                    if (updateItem.Attributes.HasAllFlags(FileAttributes.ReadOnly)) { updatedDirInfo.Attributes = updatedDirInfo.Attributes.AddFlag(FileAttributes.ReadOnly); }
                    if (updateItem.Attributes.HasAllFlags(FileAttributes.Hidden)) { updatedDirInfo.Attributes = updatedDirInfo.Attributes.AddFlag(FileAttributes.Hidden); }
                }
                catch (Exception ex)
                {
                    // The error names the item's relative name rather than the full local path.
                    throw new Exception(string.Format("Ошибка при обработке каталога \"{0}\".", updateItem.RelativeName), ex);
                }
                return;
            }
            if (updateItem.IsFile)
            {
                // загружаем файл с сервера
                GetUpdateFile(appName, version, updateItem, downloadDir);
                return;
            }
            // Items built by GetUpdateItems have exactly one of IsDirectory and IsFile set, so
            // this is reached only for other IUpdateItemInfo implementations.
            throw new ArgumentException(string.Format("Сущность обновления '{0}' не является ни каталогом, ни файлом.", updateItem.RelativeName));
        }
        /// <summary>
        /// Загружает передаваемый файл обновления с сервера.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        /// <param name="fileInfo">Информация о загружаемом файле.</param>
        /// <param name="downloadDir">Каталог, в который производится загрузка.</param>
        public void GetUpdateFile(string appName, Version version, IUpdateItemInfo fileInfo, string downloadDir)
        {
            // Read before the try so the catch can name the file even when a later step fails.
            string relativeName = fileInfo.RelativeName;
            try
            {
                // Becomes true only when a progress handler sets IsCompleted; it stops the copy
                // and leads to deleting the partial file.
                bool cancel = false;
                int fileSize;
                byte[] fileContents;

                // формируем локальный путь сохранения файла
                string dirFullPath = CombineDownloadPath(downloadDir, relativeName);
                long totalBytesRead = 0;

                // Created before the download; its cached Exists and Length are stale until
                // Refresh is called after writing.
                FileInfo downloadedFileInfo = new FileInfo(dirFullPath);

                // загружаем данные из БД
                using (DbConnection dbConnection = GetConnection())
                {
                    // находим обновление по наименованию и версии в БД
                    int appVersionId;
                    // The version lookup and the IS_UPDATING check both run before any file data
                    // is read, so a version being uploaded yields no file at all.
                    if (!FindAppVersion(appName, version, out appVersionId))
                    {
                        throw new Exception(string.Format("Обновление {{{0}}} приложения '{1}' в БД \"{2}\" не найдено.", version, appName, Database));
                    }

                    // проверяем значение поля "закачка обновления"
                    CheckUpdateDownloadState(appVersionId, dbConnection);

                    // формируем параметры запроса
                    string commandText = string.Format(
                        "SELECT SIZE, CONTENTS FROM [dbo].[appupdate_APPFILES] WHERE APP={0} AND NAME=@name",
                        appVersionId
                        );

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        // The relative name is matched as NVarChar through a parameter, so its
                        // characters are compared literally rather than becoming SQL text.
                        SqlParameter nameParameter = new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)relativeName ?? DBNull.Value };
                        command.Parameters.Add(nameParameter);

                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // Only the first matching row is read; further rows with the same APP
                            // and NAME are ignored.
                            if (reader.Read())
                            {
                                // SIZE sets the buffer length, not CONTENTS: with SIZE 5000 and
                                // 4000 stored bytes GetBytes returns 4000 and the check below
                                // throws, while with 6000 stored bytes only the first 5000 are
                                // copied and no error arises. A NULL SIZE reads zero bytes.
                                fileSize = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                                fileContents = new byte[fileSize];
                                int readCount = (int)reader.GetBytes(1, 0, fileContents, 0, fileSize);
                                if (readCount != fileSize)
                                {
                                    throw new Exception(string.Format(
                                        "Размер загруженных из БД данных ({0} байт) не совпадает с указанным размером файла ({1} байт).",
                                        readCount, fileSize
                                        ));
                                }
                            }
                            else
                            {
                                // No row for this name in this version is an error, not an empty
                                // file.
                                throw new Exception(string.Format(
                                    "Загружаемый файл \"{0}\" в БД не найден.", relativeName
                                    ));
                            }
                        }
                    }
                }

                // снимаем атрибуты существующего файла
                if (downloadedFileInfo.Exists) { downloadedFileInfo.Attributes = FileAttributes.Normal; }

                // создаём папку для файла
                string directoryPath = Path.GetDirectoryName(dirFullPath);
                // Missing parent folders are created first, since File.Create below fails when the
                // folder of the path does not exist.
                if (!Directory.Exists(directoryPath)) { Directory.CreateDirectory(directoryPath); }

                // копируем файл из буфера в файл
                using (Stream inputStream = new MemoryStream(fileContents))
                using (Stream outputStream = File.Create(dirFullPath))
                {
                    // The bytes are already in memory and the connection closed; the loop copies
                    // DataBufferSize bytes at a time and raises one progress event per chunk. With
                    // a 4096-byte buffer, say, a 10000-byte file writes 4096, 4096 and 1808 bytes,
                    // then reads 0 and breaks.
                    do // запись по кусочкам
                    {
                        // полный буфер слишком велик
                        byte[] buf = new byte[DataBufferSize];
                        // поэтому записываем данные по достаточно маленьким кусочкам
                        int count = inputStream.Read(buf, 0, DataBufferSize);
                        // Counted before the zero check; a zero read adds nothing, so the total
                        // equals the bytes written so far.
                        totalBytesRead += count;

                        // End of the memory stream; this is the normal exit when no handler
                        // cancels.
                        if (count == 0) { break; } // пробуем предотвратить бесконечный цикл

                        // перебрасываем данные из буфера в выходной поток
                        outputStream.Write(buf, 0, count);

                        // Handlers run synchronously on this thread between chunks, so a slow
                        // handler slows the write.
                        if (DownloadFileProgress != null)
                        {
                            // A handler that throws is ignored and the copy goes on; cancel keeps
                            // its earlier value because the assignment below is skipped.
                            try
                            {
                                DownloadProgressEventArgs eventArgs = 
                                    new DownloadProgressEventArgs(relativeName, fileSize, fileSize, count, totalBytesRead);
                                DownloadFileProgress(this, eventArgs);
                                // A handler setting IsCompleted to true stops the loop even after
                                // the last chunk, and the complete file is then deleted as if
                                // cancelled.
                                cancel = eventArgs.IsCompleted;
                            }
                            catch { /* NOP */ }
                        }
                    }
                    while (!cancel);
                }
                // обновляем информацию о загружаемом файле
                downloadedFileInfo.Refresh();

                // Refresh above reloads Exists and Length from disk. A cancelled download deletes
                // the file and returns normally, so callers see no exception, only a missing file.
                if (cancel)
                {
                    // загрузка прервана - удаляем недокачанный файл
                    if (downloadedFileInfo.Exists) { downloadedFileInfo.Delete(); }
                }
                else
                {
                    // проверим загруженный размер файла
                    if (downloadedFileInfo.Length != fileSize) { throw new Exception(string.Format("Размер загруженного файла ({0} байт) не совпадает с размером исходного файла ({1} байт).", downloadedFileInfo.Length, fileSize)); }

                    // попытка откатить время создания загруженного файла на время в исходном файле
                    if (downloadedFileInfo.Exists)
                    {
                        // Creation time is the local time of the download, not a source value; the
                        // write time comes from the item unless it is DateTime.MinValue, the
                        // unknown marker from GetUpdateItems.
                        downloadedFileInfo.CreationTime = DateTime.Now;
                        if (fileInfo.LastWriteTime != DateTime.MinValue) { downloadedFileInfo.LastWriteTime = fileInfo.LastWriteTime; }

                        // попытка простановки атрибутов загруженного файла из исходного
                        if (fileInfo.Attributes.HasAllFlags(FileAttributes.ReadOnly)) { downloadedFileInfo.Attributes = downloadedFileInfo.Attributes.AddFlag(FileAttributes.ReadOnly); }
                        // Only ReadOnly and Hidden are copied from the source; an existing file
                        // had been reset to Normal before being overwritten.
                        if (fileInfo.Attributes.HasAllFlags(FileAttributes.Hidden)) { downloadedFileInfo.Attributes = downloadedFileInfo.Attributes.AddFlag(FileAttributes.Hidden); }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a size mismatch or not-found, is reported under the
                // relative name with the original as InnerException.
                throw new Exception(string.Format("Ошибка при загрузке файла \"{0}\".", relativeName), ex);
            }
        }
        /// <summary>
        /// Формирует список элементов, входящих в обновление.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        /// <returns>Список обновлений, находящихся в БД.</returns>
        public List<IUpdateItemInfo> GetUpdateItems(string appName, Version version)
        {
            // Defaults to reading the stored checksums.
            return GetUpdateItems(appName, version, true);
        }
        /// <summary>
        /// Формирует список элементов, входящих в обновление.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        /// <param name="calcFileChecksum">Флаг - рассчитывать контрольную сумму.</param>
        /// <returns>Список обновлений, находящихся в БД.</returns>
        public List<IUpdateItemInfo> GetUpdateItems(string appName, Version version, bool calcFileChecksum)
        {
            List<IUpdateItemInfo> updateItemInfos = new List<IUpdateItemInfo>();

            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    // находим обновление по наименованию и версии в БД
                    int appVersionId;
                    if (!FindAppVersion(appName, version, out appVersionId))
                    {
                        throw new Exception(string.Format("Обновление {{{0}}} приложения '{1}' в БД \"{2}\" не найдено.", version, appName, Database));
                    }

                    // формируем параметры запроса
                    string commandText = string.Format(
                        "SELECT NAME, SIZE, DATETIME, ATTRIBUTES, FILE_VERSION, CHECKSUM, IS_DIRECTORY FROM [dbo].[appupdate_APPFILES] WHERE APP={0}",
                        appVersionId
                        );

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // No rows yields an empty list, not an error, so a version without
                            // files looks like an empty update.
                            while (reader.Read())
                            {
                                // Each row fills a fresh UpdateEntity, returned wrapped in
                                // UpdateDataInfo.
                                UpdateEntity updateItemInfo = new UpdateEntity();
                                updateItemInfo.SetIsLoaded(true);
                                updateItemInfo.SetIsExternal(true);
                                // NULL columns get defaults instead of failing: empty name, size
                                // 0, and DateTime.MinValue as the unknown-time marker that
                                // GetUpdateItem and GetUpdateFile check.
                                updateItemInfo.SetDisplayName(reader.IsDBNull(0) ? "" : reader.GetString(0));
                                updateItemInfo.SetSize(reader.IsDBNull(1) ? 0 : reader.GetInt32(1));
                                updateItemInfo.SetLastModified(reader.IsDBNull(2) ? DateTime.MinValue : reader.GetDateTime(2));
                                // A NULL ATTRIBUTES column becomes (FileAttributes)-1, a value
                                // with every bit set.
                                updateItemInfo.SetAttributes((FileAttributes)(reader.IsDBNull(3) ? -1 : reader.GetInt32(3)));
                                // A NULL FILE_VERSION leaves the version null; otherwise
                                // VersionExtensions.ParseVersion handles the text.
                                updateItemInfo.SetVersion(reader.IsDBNull(4) ? null : VersionExtensions.ParseVersion(reader.GetString(4)));

                                // рассчитываем контрольную сумму, если требуется
                                if (calcFileChecksum)
                                {
                                    // Nothing is computed here: the flag only decides whether the
                                    // stored CHECKSUM column is copied, a NULL becoming an empty
                                    // string.
                                    updateItemInfo.SetChecksum(reader.IsDBNull(5) ? "" : reader.GetString(5));
                                }

                                // A NULL IS_DIRECTORY counts as a file; IsFile is set to the
                                // negation, so each item is exactly one of the two.
                                updateItemInfo.SetIsDirectory(!reader.IsDBNull(6) && reader.GetBoolean(6));
                                updateItemInfo.SetIsFile(!updateItemInfo.GetIsDirectory());

                                updateItemInfos.Add(new UpdateDataInfo(updateItemInfo));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(
                    "Ошибка при формировании списка файлов, входящих в обновление версии {{{0}}} приложения '{1}'.", version, appName
                    ), ex);
            }

            return updateItemInfos;
        }

        /// <summary>
        /// Обновляет состояние - обновление в БД в данный момент закачивается на сервер.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        public void UpdateUploadingBegin(string appName, Version version)
        {
            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    // находим обновление по наименованию и версии в БД
                    int appVersionId;
                    if (!FindAppVersion(appName, version, out appVersionId))
                    {
                        throw new Exception(string.Format("Обновление {{{0}}} приложения '{1}' в БД \"{2}\" не найдено.", version, appName, Database));
                    }

                    // проверяем значение поля "закачка обновления"
                    CheckUpdateDownloadState(appVersionId, dbConnection);

                    // формируем параметры запроса
                    string commandText = string.Format(
                        "UPDATE [dbo].[appupdate_APP] SET IS_UPDATING=@isUpdating WHERE ID={0}", appVersionId
                        );

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        // Setting the flag blocks UpdateDownloadingBegin, GetUpdateFile and
                        // further UpdateUploadingBegin calls for this version until
                        // UpdateUploadingEnd clears it; the check just above makes a second begin
                        // throw while the flag is set.
                        SqlParameter isUpdatingParameter = new SqlParameter("@isUpdating", SqlDbType.Bit) { Value = true };
                        command.Parameters.Add(isUpdatingParameter);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка в процедуре открытия транзакции загрузки файлов в БД.", ex);
            }
        }
        /// <summary>
        /// Обновляет состояние - обновление в БД больше не закачивается на сервер.
        /// </summary>
        /// <param name="appName">Имя приложения.</param>
        /// <param name="version">Версия обновления.</param>
        public void UpdateUploadingEnd(string appName, Version version)
        {
            // No state check here: the flag is cleared whatever its current value, so End without
            // a Begin just writes NULL again.
            try
            {
                using (DbConnection dbConnection = GetConnection())
                {
                    // находим обновление по наименованию и версии в БД
                    int appVersionId;
                    if (!FindAppVersion(appName, version, out appVersionId))
                    {
                        throw new Exception(string.Format("Обновление {{{0}}} приложения '{1}' в БД \"{2}\" не найдено.", version, appName, Database));
                    }

                    // формируем параметры запроса
                    string commandText = string.Format(
                        "UPDATE [dbo].[appupdate_APP] SET IS_UPDATING=@isUpdating WHERE ID={0}", appVersionId
                        );

                    using (DbCommand command = GetCommand(commandText, dbConnection))
                    {
                        // NULL, not false, is written; both flag checks in this class treat NULL
                        // like false.
                        SqlParameter isUpdatingParameter = new SqlParameter("@isUpdating", SqlDbType.Bit) { Value = DBNull.Value };
                        command.Parameters.Add(isUpdatingParameter);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка в процедуре закрытия транзакции загрузки файлов из БД.", ex);
            }
        }

        /// <summary>
        /// Проверяет значение поля "закачка обновления".
        /// </summary>
        /// <param name="appVersionId">Версия обновления.</param>
        /// <param name="dbConnection">Подключение к БД.</param>
        private void CheckUpdateDownloadState(int appVersionId, DbConnection dbConnection)
        {
            // формируем параметры запроса
            string commandText = string.Format(
                "SELECT IS_UPDATING FROM [dbo].[appupdate_APP] WHERE ID={0}", appVersionId
                );

            // Runs on the caller's open connection, so it opens no connection of its own.
            using (DbCommand command = GetCommand(commandText, dbConnection))
            {
                object value = command.ExecuteScalar();
                // Only a true flag blocks; NULL and false let the caller go on. The exception is
                // not wrapped here; the caller's catch does that.
                if (value != DBNull.Value && ((bool)value) == true)
                {
                    throw new Exception("Загрузка обновления в данный момент невозможна. Администратор обновляет приложение.");
                }
            }
        }

        /// <summary>
        /// Принудительно освобождает ресурсы службы базы данных обновлений.
        /// </summary>
        public void Dispose()
        {
            // Detaching handlers is the only cleanup: no connection outlives the method that
            // opened it.
            this.DownloadFileProgress = null;
        }
        /// <summary>
        /// Событие индикации загрузки файла обновления с
        /// сервера.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadFileProgress;

        #region Private methods

        private DbConnection GetConnection()
        {
            string message;
            try
            {
                // SqlConnection rejects keywords it does not know, so this key is dropped first;
                // Remove on a missing key just returns false. The removal changes the shared
                // builder, so later reads of ConnectionString lack the key too.
                ConnectionString.Remove("Data Source Type");
                // A new connection on each call; the caller owns it and disposes it in a using
                // block.
                DbConnection connection = new SqlConnection(ConnectionString.ConnectionString);
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                message = string.Format("Не удалось подключиться к БД: \"{0}\".", Database);
                // Failures surface as ConnectionException with server and catalog in the message
                // and the driver's error as InnerException.
                throw new ConnectionException(message, ex);
            }
        }
        /// <summary>
        /// The cast holds because GetConnection always creates a SqlConnection; another
        /// DbConnection type would throw InvalidCastException.
        /// </summary>
        private DbCommand GetCommand(string commandText, DbConnection dbConnection)
        {
            // создаём команду запроса
            return new SqlCommand(commandText, (SqlConnection)dbConnection);
        }
        private static string CombineDownloadPath(string downloadDir, string relativeName)
        {
            // A rooted relativeName makes Path.Combine return it unchanged, which the check below
            // rejects unless it lies inside the download folder.
            string combinedPath = Path.Combine(downloadDir, relativeName);
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // An empty download folder means the current directory; trailing separators are
            // trimmed so C:\dl\ and C:\dl compare equal.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(downloadDir) ? "." : downloadDir).TrimEnd(separators);
            string fullPath = Path.GetFullPath(combinedPath).TrimEnd(separators);
            // The resolved path must be the folder itself or lie below it: with C:\dl, bin\a.dll
            // gives C:\dl\bin\a.dll and passes, ..\a.dll gives C:\a.dll and fails, and C:\dlx\a
            // fails because the prefix includes the separator. The comparison ignores case.
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Путь \"{0}\" выходит за пределы каталога загрузки.", relativeName));
            }
            // The combined path is returned as built, not the normalised full path used for the
            // check.
            return combinedPath;
        }
        #endregion // Private methods
    }
}
