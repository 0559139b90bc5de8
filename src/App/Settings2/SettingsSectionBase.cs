#region

using System;
using System.Configuration;
using System.IO;
using System.Web.Configuration;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Определяет раздел конфигурационного файла.
    /// </summary>
    internal abstract class SettingsSectionBase : ConfigurationSection, App.Core.ISettingsSection, ICloneable
    {
        #region Константы и Поля

        /// <summary>
        /// Конфигурация (файл, в котором содержится данный раздел).
        /// </summary>
        private Configuration configuration;

        #endregion

        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        protected SettingsSectionBase()
        {
            // Записать раздел в конфигурационный файл в любом случае.
            SectionDetails.ForceSave = true;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Subclasses fill in the section's values here; nothing in this class calls it.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Subclasses check the section's values here; nothing in this class calls it.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Copies values from the given section into this one, the opposite direction to CopyFrom
        /// on the connection elements.
        /// </summary>
        public abstract void CopyFrom(SettingsSectionBase source);

        /// <summary>
        /// Создает копию экземпляра.
        /// </summary>
        /// <returns>Копия экземпляра.</returns>
        public abstract SettingsSectionBase CreateCopy();

        /// <summary>
        /// Создает экземпляр со значениями по умолчанию.
        /// </summary>
        /// <returns>Экземпляр со значениями по умолчанию.</returns>
        public abstract SettingsSectionBase CreateDefault();

        /// <summary>
        /// Записывает в конфигурационный файл.
        /// </summary>
        public virtual void Save()
        {
            // Full mode writes every property, including values equal to their defaults, and false
            // skips writing properties that were not modified, so the whole section always lands
            // in the file.
            try
            {
                // Записать в файл.
                Configuration.Save(ConfigurationSaveMode.Full, false);
            }
            catch (Exception ex)
            {
                // Any save failure is wrapped with the file path so the caller can tell which
                // configuration file could not be written.
                throw new Exception(string.Format("Ошибка при записи настроек в конфигурационный файл \"{0}\"", Configuration.FilePath), ex);
            }
        }

        /// <summary>
        /// Перечитывает указанный раздел конфигурации.
        /// </summary>
        /// <param name="sectionName">Имя раздела.</param>
        protected void RefreshSection(string sectionName)
        {
            // Перечитать раздел (файл, секцию, элемент).
            ConfigurationManager.RefreshSection(sectionName);
        }

        /// <summary>
        /// Копирует текущий экземпляр.
        /// </summary>
        /// <returns>Копия экземпляра.</returns>
        public virtual object Clone()
        {
            // Clone goes through CreateCopy, so each subclass decides how deep the copy is.
            return CreateCopy();
        }

        /// <summary>
        /// Загружает в экземпляр значения из конфигурационного файла.
        /// </summary>
        /// <param name="conf">Конфигурационный файл.</param>
        /// <param name="sectionName">Имя раздела.</param>
        /// <returns>Экземпляр.</returns>
        protected SettingsSectionBase LoadSection(Configuration conf, string sectionName)
        {
            // Stays null when the file has no such section, which is the signal to create and
            // store a default one below.
            SettingsSectionBase result = null;
            Exception error;

            // Считать из конфигурационного файла. 
            try
            {
                // A section of another type in the file makes this cast throw, and the error is
                // reported as a read failure.
                result = (SettingsSectionBase) conf.GetSection(sectionName);
            }
            catch (Exception ex)
            {
                error = ex;
                throw new Exception(string.Format("Ошибка при чтении настроек из конфигурационного файла \"{0}\".",
                                                  conf.FilePath),
                                    error);
            }

            // Если в конфигурационном файле раздел отсутствует, добавить его.
            if (result == null)
            {
                try
                {
                    // A missing section is created from defaults, registered under the given name
                    // and saved at once, so the file contains it after the first load.
                    result = CreateDefault();
                    if (result != null)
                    {
                        conf.Sections.Add(sectionName, result);
                        // Saving here writes the new section to disk during a read, so loading can
                        // fail on a file that cannot be written.
                        conf.Save(ConfigurationSaveMode.Full, false);
                    }
                    else
                    {
                        // A null default would leave nothing to register, so loading stops here
                        // instead of returning null.
                        throw new Exception("Необходимо переопределить метод \"GetDefaultValues()\".");
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                    throw new Exception(
                        string.Format("Ошибка при создании настроек в конфигурационном файле \"{0}\".", conf.FilePath),
                        error);
                }
            }

            // Связать с конфигурационным файлом.
            result.Configuration = conf;

            // The returned section always has Configuration set, which Save relies on to know
            // which file to write.
            return result;
        }

        /// <summary>
        /// Получает значение, определяющее, является ли этот ConfigurationElement доступным только для чтения.
        /// </summary>
        /// <returns>true, если этот элемент доступен только для чтения иначе – false.</returns>
        public override bool IsReadOnly()
        {
            // Always false, so the section stays editable even when the configuration system would
            // otherwise report it as read-only.
            return false;
        }

        #endregion

        #region Статические методы

        /// <summary>
        /// Возвращает конфигурационный файл.
        /// </summary>
        /// <returns>Конфигурационный файл.</returns>
        public static Configuration OpenConfiguration()
        {
            Configuration result = null;
            string webConfigFile;

            // Открыть файл конфигурации.
            try
            {
                // Проверить, есть ли в текущей папке файл "Web.config", с помощью которого
                // можно прочитать конфигурационный файл.
                webConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.config");
                // A Web.config in the application base folder takes priority, and then the
                // executable's configuration is never opened.
                if (File.Exists(webConfigFile))
                {
                    // Использовать "Web.config" для открытия конфигурационного файла.
                    result = OpenWebConfiguration(webConfigFile);
                }
                else
                {
                    // Получить конфигурационный файл, не используя "Web.config".
                    result = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    if (result != null)
                    {
                        // When the executable runs under the IDE hosting process the path contains
                        // "vshost."; removing it opens the same configuration file the plain
                        // executable uses, e.g. "App.vshost.exe.config" becomes "App.exe.config".
                        if (result.FilePath.Contains("vshost."))
                        {
                            result = OpenMappedExeConfiguration(result.FilePath.Replace("vshost.", string.Empty));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при чтении конфигурации.", ex);
            }

            // Can be null only if OpenExeConfiguration returns null; every failure is rethrown as
            // an exception.
            return result;
        }

        /// <summary>
        /// Возвращает конфигурационный файл.
        /// </summary>
        /// <param name="webConfigFile">Путь к конфигурационному файлу.</param>
        /// <returns>Конфигурационный файл.</returns>
        public static Configuration OpenWebConfiguration(string webConfigFile)
        {
            bool fileExeDir;
            WebConfigurationFileMap configFileMap;
            VirtualDirectoryMapping directoryMap;
            Configuration result;

            // Проверить параметры метода.
            if (string.IsNullOrEmpty(webConfigFile))
            {
                // An empty path is rejected before any file access, so it never reaches the
                // configuration mapping.
                throw new ArgumentException("Не задан путь к конфигурационному файлу настроек.", "webConfigFile");
            }

            // Открыть файл конфигурации для web-сайта или web-сервиса.
            try
            {
                // Проверить, является ли папка, в которой находится файл конфигурации,
                // папкой запуска приложения.
                // The base folder ends with a separator and the file's folder does not.
                fileExeDir =
                    Path.GetDirectoryName(webConfigFile).TrimEnd(Path.DirectorySeparatorChar).Equals(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar),
                                                                        StringComparison.CurrentCultureIgnoreCase);

                // Создать маску для web-конфигурации.
                configFileMap = new WebConfigurationFileMap();

                // Добавить используемый файл конфигурации.
                directoryMap = new VirtualDirectoryMapping(Path.GetDirectoryName(webConfigFile), fileExeDir,
                                                            Path.GetFileName(webConfigFile));
                // The folder is mapped to the root virtual path, and the configuration is opened
                // at that same root path, so the given file serves as the site root configuration.
                configFileMap.VirtualDirectories.Add(string.Empty, directoryMap);

                // Получить файл конфигурации web-сайта/сервиса.
                result = WebConfigurationManager.OpenMappedWebConfiguration(configFileMap, string.Empty);
            }
            catch (Exception ex)
            {
                // Wrapped with the file path, like the other open and save failures in this class.
                throw new Exception(string.Format("Ошибка при открытии конфигурационного файла \"{0}\".", webConfigFile), ex);
            }

            return result;
        }

        /// <summary>
        /// Возвращает конфигурационный файл.
        /// </summary>
        /// <param name="configFile">Путь к конфигурационному файлу.</param>
        /// <returns>Конфигурационный файл.</returns>
        public static Configuration OpenMappedExeConfiguration(string configFile)
        {
            Configuration result;

            // Проверить параметры метода.
            if (string.IsNullOrEmpty(configFile))
            {
                // An empty path is rejected before any file access.
                throw new ArgumentException("Не задан путь к конфигурационному файлу настроек.", "configFile");
            }
            
            // Открыть файл конфигурации для консольного приложения или dll-библиотеки.
            try
            {
                // Opening by explicit file name does not depend on the running executable, which
                // is why the vshost case uses it.
                result = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                    {ExeConfigFilename = configFile}, ConfigurationUserLevel.None);
            }
            catch (Exception ex)
            {
                // Wrapped with the file path, like the other open failures in this class.
                throw new Exception(string.Format("Ошибка при открытии конфигурационного файла \"{0}\".", configFile),
                                    ex);
            }

            return result;
        }

        #endregion

        #region Свойства

        #region Недоступные для использования конструктором

        /// <summary>
        /// Конфигурация (файл, в котором содержится данный раздел).
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Configuration Configuration
        {
            // Null until LoadSection links the section to its file, so Save on an unlinked section
            // fails.
            get { return configuration; }
            protected set { configuration = value; }
        }

        #region [ConfigurationElement]

        /// <summary>
        /// Получает или задает значение, определяющее, заблокирован ли этот элемент конфигурации.
        /// </summary>
        /// <returns>
        /// Значение true, если данный элемент конфигурации заблокирован; в 
        /// противном случае – false.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public bool IsItemLocked
        {
            // Exposes the protected lock flag under a public name and is hidden from the property
            // grid.
            get { return LockItem; }
            set { LockItem = value; }
        }

        /// <summary>
        /// Получает заблокированные подэлементы конфигурации.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Configuration.ConfigurationLockCollection"/>,
        /// который является перечнем имен для заблокированных подэлементов конфигурации в текущем 
        /// <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public ConfigurationLockCollection LockedElements
        {
            // Exposes the protected lock list under a public name and is hidden from the property
            // grid.
            get { return LockElements; }
        }

        /// <summary>
        /// Получает перечень заблокированных атрибутов конфигурации, которые не могут быть переопределены.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Configuration.ConfigurationLockCollection"/>,
        /// который содержит имена атрибутов, которые заблокированы в текущем 
        /// <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public ConfigurationLockCollection LockedAttributes
        {
            // Exposes the protected lock list under a public name and is hidden from the property
            // grid.
            get { return LockAttributes; }
        }

        /// <summary>
        /// Получает перечень имен элементов конфигурации, которые разрешено заменять.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Configuration.ConfigurationLockCollection"/>,
        /// который содержит имена элементов конфигурации, которые не заблокированы, 
        /// даже если элемент, который их содержит, содержит атрибут lockAllElementsExcept
        /// (ASP.NET Settings Schema).
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public ConfigurationLockCollection LockAllElementsExceptCollection
        {
            // Exposes the protected lock list under a public name and is hidden from the property
            // grid.
            get { return LockAllElementsExcept; }
        }

        /// <summary>
        /// Получает перечень имен атрибутов, которые разрешено заменять.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Configuration.ConfigurationLockCollection"/>,
        /// который содержит имена атрибутов конфигурации, которые не заблокированы, 
        /// даже если элемент, который их содержит, содержит атрибут lockAllAttributesExcept.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public ConfigurationLockCollection LockAllAttributesExceptCollection
        {
            // Exposes the protected lock list under a public name and is hidden from the property
            // grid.
            get { return LockAllAttributesExcept; }
        }

        /// <summary>
        /// Получает информацию о данном конфигурационном элементе.
        /// </summary>
        /// <returns>
        /// Объект <see cref="T:System.Configuration.ElementInformation"/>,
        /// содержащий информацию об этом элементе.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public ElementInformation ElementDetails
        {
            // Exposes the protected element information under a public name and is hidden from the
            // property grid.
            get { return ElementInformation; }
        }

        #endregion

        #region [ConfigurationSection]

        /// <summary>
        /// Получает информацию о разделе, которую можно использовать для изменения режима обработки раздела
        /// во время выполнения и во время разработки.
        /// </summary>
        /// <returns>
        /// Объект типа <see cref="T:System.Configuration.SectionInformation"/>,
        /// который содержит инстанс раздела для запуска и представления кода времени разработки.
        /// </returns>
        [System.ComponentModel.Browsable(false)]
        public SectionInformation SectionDetails
        {
            // The constructor sets ForceSave through this property, so the section is written even
            // when all its values are defaults.
            get { return SectionInformation; }
        }

        #endregion

        #endregion

        #endregion
    }
}
