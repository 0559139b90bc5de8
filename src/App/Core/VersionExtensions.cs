/*
 * Extension and helper methods that turn version strings into System.Version values or padded
 * four-part strings, and that locate and read update content laid out as baseDir\appName\<version
 * folder>. Folder names are matched to versions by normalizing each name with
 * TryNormalizeVersionString and parsing it with ParseVersion, so the folder-lookup methods depend
 * on the string rules defined first. TryFindVersionDirectory sits on top of TryFindAppDirectory,
 * and the metadata, history and entry readers all resolve their folder through it. Each public
 * method wraps any failure in a new Exception that carries a context message, with the original as
 * inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace App.Core
{
    internal static class VersionExtensions
    {
        #region Методы

        #region Version

        /// <summary>
        /// Преобразование в версию.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Version ParseVersion(this string str)
        {
            // Проверим "как есть"
            try
            {
                // System.Version accepts only two to four numeric components, so a one-part string
                // such as "7" or any name with a prefix fails here and falls through to the second
                // attempt.
                return new Version(str);
            }
            catch (Exception asIsError)
            {
                // Проверим без префикса
                try
                {
                    // Drops everything up to and including the first underscore, then turns the
                    // remaining underscores into dots, so "App_1_2_3" becomes "1.2.3". With no
                    // underscore, IndexOf gives -1 and Substring(0) keeps the whole string.
                    str = str.Substring(str.IndexOf("_") + 1).Replace("_", ".");
                    return new Version(str);
                }
                catch (Exception prefixError)
                {
                    // Both failures are kept: the message of the as-is attempt, built by
                    // GetFullMessage, becomes a new exception whose inner exception is the
                    // prefix-stripping failure. The outer message quotes str after it was
                    // reassigned by the prefix step.
                    Exception inner = new Exception(ExceptionExtensions.GetFullMessage(asIsError), prefixError);
                    throw new Exception(string.Format("Ошибка при преобразовании строки \"{0}\" в версию.", str), inner);
                }
            }
        }

        /// <summary>
        /// Попытка преобразования к версии.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="version"></param>
        /// <param name="onErrorThrow"></param>
        /// <returns></returns>
        public static bool TryParseVersion(this string str, out Version version, bool onErrorThrow)
        {
            // version is set to null before the attempt so the out parameter is defined on every
            // return path, including the false one.
            version = null;
            try
            {
                version = ParseVersion(str);
                if (version == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // onErrorThrow selects between a boolean failure and propagating the exception
                // from ParseVersion.
                if (onErrorThrow)
                {
                    throw ex;
                }
                return false;
            }
        }

        /// <summary>
        /// Преобразование версии в строку.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string FormatVersionParts(this Version version, int parts)
        {
            // Components are read from the Version object rather than from the original text, so a
            // component the Version leaves undefined is printed as the -1 it reports. Any parts
            // value outside 1 to 4 throws.
            switch (parts)
            {
                case 1:
                    return string.Format("{0}", version.Major);
                case 2:
                    return string.Format("{0}.{1}", version.Major, version.Minor);
                case 3:
                    return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
                case 4:
                    return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                default:
                    throw new Exception("Количество составных частей в версии должно быть от 1 до 4.");
            }
        }

        /// <summary>
        /// Преобразование строки к строке заданного формата.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string GetVersionPart(this string str, int parts)
        {
            try
            {
                // Validates the whole string first, so only strings that System.Version accepts
                // reach the split. The split then keeps the original component text, e.g. "01.2"
                // stays "01.2" rather than becoming "1.2".
                new Version(str);
                string[] items = str.Split(new char[] { '.' });
                switch (parts)
                {
                    case 1:
                        if (items.Length >= 1)
                        {
                            return string.Format("{0}", items[0]);
                        }
                        return null;
                    case 2:
                        if (items.Length >= 2)
                        {
                            return string.Format("{0}.{1}", items[0], items[1]);
                        }
                        else if (items.Length == 1)
                        {
                            return string.Format("{0}.{1}", items[0], 0);
                        }
                        return null;
                    case 3:
                        if (items.Length >= 3)
                        {
                            return string.Format("{0}.{1}.{2}", items[0], items[1], items[2]);
                        }
                        else if (items.Length == 2)
                        {
                            return string.Format("{0}.{1}.{2}", items[0], items[1], 0);
                        }
                        else if (items.Length == 1)
                        {
                            return string.Format("{0}.{1}.{2}", items[0], 0, 0);
                        }
                        return null;
                    case 4:
                        if (items.Length >= 4)
                        {
                            return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);
                        }
                        else if (items.Length == 3)
                        {
                            return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], 0);
                        }
                        else if (items.Length == 2)
                        {
                            return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], 0, 0);
                        }
                        else if (items.Length == 1)
                        {
                            return string.Format("{0}.{1}.{2}.{3}", items[0], 0, 0, 0);
                        }
                        return null;
                    default:
                        throw new Exception("Количество составных частей в версии должно быть от 1 до 4.");
                }
            }
            catch (Exception ex)
            {
                // The range exception thrown by the default branch is also caught here, so every
                // failure, including a bad parts value, surfaces as a conversion error on str.
                throw new Exception(string.Format("Ошибка при преобразовании строки \"{0}\" в версию.", str), ex);
            }
        }

        /// <summary>
        /// Преобразование версии.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static Version PadVersionWithMax(this Version version, int parts)
        {
            switch (parts)
            {
                case 1:
                    return new Version(string.Format("{0}.{1}.{2}.{3}", version.Major, int.MaxValue, int.MaxValue, int.MaxValue));
                case 2:
                    return new Version(string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, int.MaxValue, int.MaxValue));
                case 3:
                    return new Version(string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, int.MaxValue));
                case 4:
                    // With parts 4 the version is rebuilt from its own four components, so all
                    // four must be defined for the string to parse back.
                    return new Version(string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision));
                default:
                    throw new Exception("Количество составных частей в версии должно быть от 1 до 4.");
            }
        }

        /// <summary>
        /// Приведение строки к формату версии.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string NormalizeVersionString(this string str)
        {
            try
            {
                // Validation alone; the return value is discarded and only an exception matters
                // here.
                new Version(str);
                string[] items = str.Split(new char[] { '.' });
                if (items.Length == 4)
                {
                    return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);
                }
                if (items.Length == 3)
                {
                    return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], 0);
                }
                if (items.Length == 2)
                {
                    return string.Format("{0}.{1}.{2}.{3}", items[0], items[1], 0, 0);
                }
                if (items.Length == 1)
                {
                    return string.Format("{0}.{1}.{2}.{3}", items[0], 0, 0, 0);
                }
                // Thrown inside the try, so this case is caught below and retried with the prefix
                // rule instead of reaching the caller directly.
                throw new Exception("Количество составных частей в версии должно быть от 1 до 4.");
            }
            catch (Exception asIsError)
            {
                try
                {
                    string withoutPrefix = str.Substring(str.IndexOf("_") + 1).Replace("_", ".");
                    new Version(withoutPrefix);
                    return withoutPrefix;
                }
                catch (Exception prefixError)
                {
                    // Same wrapping as ParseVersion, but the outer message quotes the unchanged
                    // input because the stripped text is held in a separate variable.
                    Exception inner = new Exception(ExceptionExtensions.GetFullMessage(asIsError), prefixError);
                    throw new Exception(string.Format("Ошибка при преобразовании строки \"{0}\" в версию.", str), inner);
                }
            }
        }

        /// <summary>
        /// Попытка приведения строки к формату версии.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        /// <param name="onErrorThrow"></param>
        /// <returns></returns>
        public static bool TryNormalizeVersionString(this string str, out string result, bool onErrorThrow)
        {
            try
            {
                // Validation before splitting; an invalid string jumps to the prefix attempt.
                // result is assigned on every path before returning, as the out parameter
                // requires.
                new Version(str);
                result = str;
                string[] items = result.Split(new char[] { '.' });
                if (items.Length == 4)
                {
                    result = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);   
                    return true;
                }
                else if (items.Length == 3)
                {
                    result = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], 0);
                    return true;
                }
                else if (items.Length == 2)
                {
                    result = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], 0, 0);
                    return true;
                }
                else if (items.Length == 1)
                {
                    result = string.Format("{0}.{1}.{2}.{3}", items[0], 0, 0, 0);
                    return true;
                }
                else if (onErrorThrow)
                {
                    // Thrown inside the try, so it is caught by the handler below, which then
                    // tries the prefix rule before deciding whether to throw again.
                    throw new Exception("Количество составных частей в версии должно быть от 1 до 4.");
                }
                return false;
            }
            catch (Exception asIsError)
            {
                try
                {
                    // Prefix path: "App_2_0_1" becomes "2.0.1" and is accepted without padding.
                    result = str.Substring(str.IndexOf("_") + 1).Replace("_", ".");
                    new Version(result);
                    return true;
                }
                catch (Exception prefixError)
                {
                    // result is reset to null so a failed attempt never leaves a half-converted
                    // string in the out parameter.
                    result = null;
                    if (onErrorThrow)
                    {
                        Exception inner = new Exception(ExceptionExtensions.GetFullMessage(asIsError), prefixError);
                        throw new Exception(string.Format("Ошибка при преобразовании строки \"{0}\" в версию.", str), inner);
                    }
                    return false;
                }
            }
        }

        #endregion Version

        #region Update

        /// <summary>
        /// Получение файлов обновления из текущего каталога рекурсивно.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static List<UpdateEntity> ListUpdateFiles(this string dir)
        {
            // Recursive listing of dir with nothing excluded.
            return ListUpdateFilesRecursive(dir, true);
        }

        /// <summary>
        /// Получение файлов обновления из текущего каталога.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static List<UpdateEntity> ListUpdateFilesRecursive(this string dir, bool recursive)
        {
            // The null ignore list means nothing is excluded.
            return ListUpdateFilesExcluding(dir, recursive, null);
        }

        /// <summary>
        /// Получение файлов обновления из текущего каталога.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="recursive"></param>
        /// <param name="ignoreList"></param>
        /// <returns></returns>
        public static List<UpdateEntity> ListUpdateFilesExcluding(this string dir, bool recursive, List<string> ignoreList)
        {
            // A null or empty root is rejected before any file-system access, and is not wrapped
            // like the errors below.
            if (string.IsNullOrEmpty(dir))
            {
                throw new ArgumentException("dir");
            }
            try
            {
                // dir is passed twice: as the folder to scan and as the fixed base that relative
                // ignore entries and every entry's BaseDir refer to.
                return ListUpdateFilesCore(dir, dir, recursive, ignoreList);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при обработке каталога с файлами обновления.", ex);
            }
        }

        /// <summary>
        /// Walks one folder and returns its entries in pre-order: each folder's own entry is added
        /// before the entries found inside it.
        /// </summary>
        private static List<UpdateEntity> ListUpdateFilesCore(string dir, string baseDir, bool recursive, List<string> ignoreList)
        {
            List<UpdateEntity> entries = new List<UpdateEntity>();

            // Ignore entries are relative to baseDir and are combined into full paths to be
            // compared with the full paths returned by GetFileSystemEntries. For example, with
            // baseDir "upd" and entry "cfg\a.xml", the path "upd\cfg\a.xml" is skipped. The list
            // is rebuilt at every recursion level from the same inputs.
            List<string> ignoredPaths = new List<string>();
            if (ignoreList != null)
            {
                foreach (string ignored in ignoreList)
                {
                    ignoredPaths.Add(Path.Combine(baseDir, ignored));
                }
            }

            // Returns both files and subfolders of this level only; deeper levels are reached
            // through the recursive call below.
            string[] paths = Directory.GetFileSystemEntries(dir, "*.*");
            foreach (string path in paths)
            {
                // Matching is a culture-aware, case-insensitive whole-path comparison, and the
                // continue comes before the recursion, so an ignored folder is skipped together
                // with everything inside it.
                if (ignoredPaths.Contains(path, StringComparer.CurrentCultureIgnoreCase))
                {
                    continue;
                }       
                UpdateEntity entry = new UpdateEntity(path, recursive);
                // Every entry, however deep, gets the root of the walk as BaseDir rather than its
                // own parent folder.
                entry.BaseDir = baseDir;
                entries.Add(entry);
                // Only a recursive listing descends into the folders.
                if (recursive && entry.GetIsDirectory())
                {
                    // The recursive call keeps baseDir and the ignore list unchanged and scans the
                    // child entry's FullPath.
                    entries.AddRange(ListUpdateFilesCore(entry.FullPath, baseDir, recursive, ignoreList));
                }
            }

            return entries;
        }

        #endregion Update

        #region Update info

        /// <summary>
        /// Попытка получения полного пути.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public static bool TryFindAppDirectory(string baseDir, string appName, out string fullName)
        {
            // Both names are checked before fullName is assigned, so these ArgumentExceptions
            // leave the out parameter unset and are not wrapped.
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }
            fullName = null;

            try
            {
                string appDir = Path.Combine(baseDir, appName);
                // Only a folder counts; a file with the application's name leaves fullName null
                // and returns false.
                if (Directory.Exists(appDir))
                {
                    fullName = appDir;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка поиска приложения '{0}' в каталоге \"{1}\".", appName, baseDir), ex);
            }
        }

        /// <summary>
        /// Попытка получения пути к обновлению.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public static bool TryFindVersionDirectory(string baseDir, string appName, Version version, out string fullName)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            fullName = null;

            bool found = false;
            try
            {
                string appDir;
                if (TryFindAppDirectory(baseDir, appName, out appDir))
                {
                    // Each subfolder of the application folder is a version candidate; folders
                    // whose names cannot be normalized, even with the prefix rule, are skipped
                    // without error.
                    string[] versionDirs = Directory.GetDirectories(appDir);
                    foreach (string versionDir in versionDirs)
                    {
                        string directoryVersion;
                        if (!new DirectoryInfo(versionDir).Name.TryNormalizeVersionString(out directoryVersion, false))
                        {
                            continue;
                        }
                        if (directoryVersion.ParseVersion() == version)
                        {
                            fullName = versionDir;
                            found = true;
                            break;
                        }
                    }
                }
                return found;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка поиска обновления {0} приложения '{1}' в каталоге \"{2}\".", version, appName, baseDir), ex);
            }
        }

        /// <summary>
        /// Получение упорядоченного списка доступных версий приложения.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static List<string> GetAvailableVersions(string baseDir, string appName)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }

            try
            {
                string appDir;
                if (TryFindAppDirectory(baseDir, appName, out appDir))
                {
                    List<string> versions;
                    versions = new List<string>();
                    string[] availableDirs = Directory.GetDirectories(appDir);
                    foreach (string availableDir in availableDirs)
                    {
                        DirectoryInfo availableDirInfo;
                        availableDirInfo = new DirectoryInfo(availableDir);
                        // Hidden folders are left out of the list, although
                        // TryFindVersionDirectory still finds them by exact version.
                        if ((availableDirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        {
                            continue;
                        }
                        string directoryVersion;
                        if (!new DirectoryInfo(availableDir).Name.TryNormalizeVersionString(out directoryVersion, false))
                        {
                            continue;
                        }
                        versions.Add(directoryVersion);
                    }
                    versions = versions.OrderBy(w => w.ParseVersion()).ToList();

                    return versions;
                }

                // A missing application folder is an error here rather than an empty list; this
                // exception is then wrapped by the catch below.
                throw new Exception(string.Format("Приложение '{0}' в каталоге \"{1}\" не найдено.", appName, baseDir));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка при формировании списка доступных версий приложения '{0}'.", appName), ex);
            }
        }

        /// <summary>
        /// Получение метаданных обновления.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ReadUpdateMetadata(string baseDir, string appName, Version version, string fileName)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            try
            {
                string versionDir;
                // Resolves the version folder through TryFindVersionDirectory, so the exact-match
                // rule for versions applies.
                if (TryFindVersionDirectory(baseDir, appName, version, out versionDir))
                {
                    // fileName is not checked; it is combined with the version folder as given,
                    // and a missing file surfaces as the wrapped exception from File.ReadAllText.
                    string filePath = Path.Combine(versionDir, fileName);

                    return File.ReadAllText(filePath);
                }
                throw new Exception(string.Format("Приложение '{0}' в каталоге \"{1}\" не найдено.", appName, baseDir));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка при чтении метаданных обновления {0} приложения '{1}'.", version, appName), ex);
            }
        }

        /// <summary>
        /// Получение истории обновления.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static UpdateHistory ReadUpdateHistoryFile(string baseDir, string appName, Version version)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            try
            {
                string versionDir;
                if (TryFindVersionDirectory(baseDir, appName, version, out versionDir))
                {
                    UpdateHistory history;
                    history = null;

                    // First looks for the exact history file name from UpdateConstants in the
                    // version folder.
                    string historyPath = Path.Combine(versionDir, UpdateConstants.HistoryFileName);
                    if (File.Exists(historyPath))
                    {
                        history = new UpdateHistory();
                        // Only the file name, not the full path, is stored in the history object,
                        // together with the raw bytes read below.
                        history.SetPath(Path.GetFileName(historyPath));
                        history.SetContentBytes(File.ReadAllBytes(historyPath));
                    }
                    else
                    {
                        // Fallback: any file with the same base name and any extension. Only the
                        // first result is read, and its choice follows the order returned by
                        // Directory.GetFiles.
                        string[] candidates = Directory.GetFiles(versionDir, Path.GetFileNameWithoutExtension(historyPath) + ".*");
                        if (candidates.Length > 0)
                        {
                            historyPath = candidates[0];
                            history = new UpdateHistory();
                            history.SetPath(Path.GetFileName(historyPath));
                            history.SetContentBytes(File.ReadAllBytes(historyPath));
                        }
                    }

                    // null means the version folder exists but holds no history file; a missing
                    // version folder throws instead.
                    return history;
                }
                throw new Exception(string.Format("Обновление {0} приложения '{1}' в каталоге \"{2}\" не найдено.", version, appName, baseDir));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка при получении истории версий приложения '{0}'.", appName), ex);
            }
        }

        /// <summary>
        /// Получение списка файлов обновления для конкретной версии.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static List<UpdateEntity> GetUpdateEntries(string baseDir, string appName, Version version)
        {
            // Recursive form of LoadUpdateEntries.
            return LoadUpdateEntries(baseDir, appName, version, true);
        }

        /// <summary>
        /// Получение списка файлов обновления для конкретной версии.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static List<UpdateEntity> LoadUpdateEntries(string baseDir, string appName, Version version, bool recursive)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                throw new ArgumentException("baseDir");
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentException("appName");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            try
            {
                string versionDir;
                if (TryFindVersionDirectory(baseDir, appName, version, out versionDir))
                {
                    // The version folder becomes both the scan root and each entry's BaseDir, with
                    // no ignore list.
                    List<UpdateEntity> entries = ListUpdateFilesRecursive(versionDir, recursive);
                    // An update folder with no files or subfolders is treated as an error, so
                    // callers always receive a non-empty list.
                    if (entries == null || entries.Count == 0)
                    {
                        throw new Exception("Файлы обновления отсутствуют.");
                    }

                    foreach (UpdateEntity entry in entries)
                    {
                        // Every returned entry is flagged as external before the list is handed
                        // back.
                        entry.SetIsExternal(true);
                    }
                    return entries;
                }
                throw new Exception(string.Format("Обновление {0} приложения '{1}' в каталоге \"{2}\" не найдено.", version, appName, baseDir));
            }
            catch (Exception ex)
            {
                // All failures, including the empty-folder and version-not-found cases above, are
                // rewrapped with the version and application name.
                throw new Exception(string.Format("Ошибка при формировании списка файлов, входящих в обновление версии {0} приложения '{1}'.", version, appName), ex);
            }
        }

        #endregion Update info

        #endregion Методы
    }
}
