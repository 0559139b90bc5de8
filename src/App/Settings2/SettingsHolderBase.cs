using System;
using System.Configuration;
using App.Core;
using System.Security.Cryptography;

namespace App.Settings2
{
    /// <summary>
    /// Базовый класс держателя настроек.
    /// </summary>
    abstract class SettingsHolderBase : System.MarshalByRefObject, ISettingsHolder
    {
        /// <summary>
        /// Конструктор держателя настроек.
        /// </summary>
        public SettingsHolderBase()
        {
        }

        /// <summary>
        /// Свойство доступа к пути конфигурационного файла.
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                // Empty while no settings or configuration are attached.
                return this.Settings == null || this.Settings.Configuration == null ? string.Empty : this.Settings.Configuration.FilePath;
            }
        }

        /// <summary>
        /// Поле хранения настроек.
        /// </summary>
        private SettingsSectionBase settings;

        /// <summary>
        /// Свойство доступа к настройкам.
        /// </summary>
        public SettingsSectionBase Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// Сброс настроек; в базовой реализации ничего не делает.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Загрузка настроек.
        /// </summary>
        public virtual void Load()
        {
            // проверка наличия присвоенного параметра, а также самого его
            if (!EnsureSettingsAssigned()) { return; }

            this.Settings.Initialize();
        }

        /// <summary>
        /// Сохранение настроек.
        /// </summary>
        public virtual void Save()
        {
            // проверка наличия присвоенного параметра, а также самого его
            if (!EnsureSettingsAssigned()) { return; }

            this.Settings.Save();
        }

        /// <summary>
        /// Применение настроек.
        /// </summary>
        public virtual void Apply()
        {
            // проверка наличия присвоенного параметра, а также самого его
            if (!EnsureSettingsAssigned()) { return; }

            this.Settings.Validate();
        }

        /// <summary>
        /// Never returns false: a missing Settings value throws, so the early returns in Load, Save
        /// and Apply never happen.
        /// </summary>
        protected virtual bool EnsureSettingsAssigned()
        {
            bool reval;
            if (this.Settings != null)
            {
                reval = true;
            }
            else
            {
                throw new System.Exception("Не задано свойство 'Settings'.");
            }

            return reval;
        }

        /// <summary>
        /// Отключает ограничение времени жизни объекта при удалённом доступе.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // A null lease makes the remoting object live until its app domain unloads.
            return null;
        }
        /// <summary>
        /// Расширение файла конфигурации.
        /// </summary>
        public static readonly string ConfigFileExtension = ".config";
    }
}
