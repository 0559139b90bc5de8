#region

using System;
using System.ComponentModel;
using System.Configuration;
using App.Core;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Раздел, описывающий параметры соединения с прокси-сервером.
    /// </summary>
    [TypeConverter(typeof (PropertyOrderConverter))]
    internal sealed class ProxyConnectionSettings : ConnectionSettingsElement
    {
        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр класса.
        /// </summary>
        public ProxyConnectionSettings()
        {}

        #endregion

        #region Методы

        /// <summary>
        /// Вызывает конструктор, чтобы настроить новый экземпляр объекта ConfigurationElement.
        /// </summary>
        protected override void Init()
        {
            // The base initialization runs first, then login and password start as empty strings
            // rather than null.
            base.Init();
            // Login and Password are set but not declared here.
            Login = string.Empty;
            Password = string.Empty;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// <para>Значение, определяющее необходимость использовать системные настройки
        /// для прокси-сервера или использовать заданные параметры.</para>
        /// </summary>
        /// <value><c>True</c> - использовать системные настройки, <c>false</c> - использовать заданные параметры.</value>
        [Browsable(true)]
        [PropertyOrder(10)]
        [TypeConverter(typeof(YesNoConverter))]
        [ConfigurationProperty("UseDefaultWebProxy", DefaultValue = false, Options = ConfigurationPropertyOptions.None)]
        [DisplayName("Использовать системные настройки для прокси-сервера")]
        [Description("Настройки прокси-сервера берутся из настроек браузера ОС (Internet Explorer).")]
        public bool UseDefaultWebProxy
        {
            get
            {
                bool result;

                // Falls back to false when the stored value is null.
                if (this["UseDefaultWebProxy"] != null)
                {
                    result = (bool) this["UseDefaultWebProxy"];
                }
                else
                {
                    result = false;
                }

                return result;
            }

            set
            {
                this["UseDefaultWebProxy"] = value;
            }
        }

        /// <summary>
        /// <para>Значение, определяющее необходимость использовать локальное соединение напрямую, 
        /// не используя прокси-сервер.</para>
        /// </summary>
        /// <value><c>True</c> - соединяться с локальными адресами напрямую, <c>false</c> - через прокси-сервер.</value>
        [Browsable(true)]
        [PropertyOrder(20)]
        [TypeConverter(typeof(YesNoConverter))]
        [DisplayName("Соединение напрямую, не используя прокси-сервер")]
        [Description("Осуществлять для локальных адресов соединение напрямую, не используя прокси-сервер.")]
        [ConfigurationProperty("BypassProxyOnLocal", DefaultValue = false, Options = ConfigurationPropertyOptions.None)]
        public bool BypassProxyOnLocal
        {
            get
            {
                bool result;

                // Falls back to false when the stored value is null.
                if (this["BypassProxyOnLocal"] != null)
                {
                    result = (bool) this["BypassProxyOnLocal"];
                }
                else
                {
                    result = false;
                }

                return result;
            }

            set
            {
                this["BypassProxyOnLocal"] = value;
            }
        }

        #endregion

        #region ConfigElementBase

        #region ConnectionSettingsElement

        /// <summary>
        /// Копирует настройки.
        /// При этом будет создана "глубокая копия" настроек 
        /// (копии будут иметь свои собственные автономные данные).
        /// </summary>
        /// <param name="target">Объект, в который копируются настройки текущего экземпляра.</param>
        public override void CopyFrom(ConfigElementBase target)
        {
            // Copies this instance into target; every failure is rethrown wrapped in a general
            // Exception.
            try
            {
                ProxyConnectionSettings settings;

                // Создать объект если не передан.
                if (target == null)
                {
                    // The replacement object is local to this method, so a null target is filled
                    // and then discarded.
                    target = new ProxyConnectionSettings();
                }

                // Проверить тип объекта.
                if (target is ProxyConnectionSettings)
                {
                    settings = target as ProxyConnectionSettings;
                    // The base part is copied first, then the two proxy flags.
                    base.CopyFrom(settings);
                    settings.UseDefaultWebProxy = UseDefaultWebProxy;
                    settings.BypassProxyOnLocal = BypassProxyOnLocal;
                }
                else
                {
                    throw new ArgumentException(
                        "Параметр должен иметь тип 'ProxyConnectionSettingsConfigurationElement'.", "settings");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при копировании настроек соединения.", ex);
            }
        }

        /// <summary>
        /// Возвращает копию объекта.
        /// </summary>
        /// <returns>Копия объекта.</returns>
        public override ConfigElementBase CreateCopy()
        {
            // CopyFrom fills the argument from this instance.
            var copy = new ProxyConnectionSettings();

            CopyFrom(copy);

            return copy;
        }

        /// <summary>
        /// Копирует текущий экземпляр.
        /// </summary>
        /// <returns>Копия экземпляра.</returns>
        public override object Clone()
        {
            return CreateCopy();
        }

        /// <summary>
        /// Определяет, равен ли заданный объект текущему объекту.
        /// </summary>
        /// <param name="obj">Объект для сравнения.</param>
        /// <returns>
        /// true, если заданный объект равен текущему объекту; в противном случае — false.
        /// </returns>
        public override bool Equals(object obj)
        {
            ProxyConnectionSettings settings;
            bool result;

            // Null and objects of another type are never equal.
            if (obj == null)
            {
                result = false;
            }
            else if (!(obj is ProxyConnectionSettings))
            {
                result = false;
            }
            else if (ReferenceEquals(this, obj))
            {
                result = true;
            }
            else
            {
                settings = obj as ProxyConnectionSettings;
                // The base comparison and then the flags.
                if (((base.Equals(settings) && (settings.UseDefaultWebProxy == UseDefaultWebProxy)) && (settings.BypassProxyOnLocal == BypassProxyOnLocal)))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает строковое представление текущего объекта.
        /// </summary>
        /// <returns>
        /// Строковое представление текущего объекта.
        /// </returns>
        public override string ToString()
        {
            // Shows only the address from the base class.
            return base.Address;
        }

        #endregion

        #endregion
    }
}
