#region

using System;
using System.ComponentModel;
using System.Configuration;
using App.Core;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Раздел, описывающий параметры соединения с сервером.
    /// </summary>
    [TypeConverter(typeof (PropertyOrderConverter))]
    internal sealed class ConnectionSettings : ConnectionSettingsElement
    {
        #region Константы и Поля

        /// <summary>
        /// Таймаут в секундах. Значение по умолчанию.
        /// </summary>
        public const int DefaultTimeout = 60;

        #endregion

        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр класса.
        /// </summary>
        public ConnectionSettings()
        {}

        #endregion

        #region Свойства

        /// <summary>
        /// <para>Время ожидания ответа от сервера.</para> 
        /// <para>В секундах.</para>
        /// </summary>
        /// <value>Таймаут.</value>
        [Description("Время ожидания ответа от сервера (в секундах).")]
        [Browsable(true)]
        [DisplayName("Таймаут")]
        [ConfigurationProperty("Timeout", DefaultValue = DefaultTimeout, Options = ConfigurationPropertyOptions.None)]
        [PropertyOrder(10)]
        public int Timeout
        {
            get
            {
                int result;
                // Falls back to DefaultTimeout when the stored value is null.
                if (this["Timeout"] != null)
                {
                    // The value is in seconds; the default is 60.
                    result = (int)this["Timeout"];
                }
                else
                {
                    result = DefaultTimeout;
                }
                return result;
            }

            set
            {
                this["Timeout"] = value;
            }
        }

        /// <summary>
        /// <para>Значение, определяющее необходимость соединятся с сервером по прокси.</para> 
        /// <para>По умолчанию, <c>false</c>.</para>
        /// </summary>
        /// <value>Флаг, определяющий, следует ли соединяться с сервером по прокси.</value>
        [ConfigurationProperty("UseProxy", DefaultValue = false, Options = ConfigurationPropertyOptions.None)]
        [Browsable(true)]
        [DisplayName("Использовать прокси-сервер")]
        [Description("Подключаться к серверу через прокси-сервер.")]
        [TypeConverter(typeof(YesNoConverter))]
        [PropertyOrder(20)]
        public bool UseProxy
        {
            get
            {
                bool result;

                // Falls back to false when the stored value is null.
                if (this["UseProxy"] != null)
                {
                    result = (bool) this["UseProxy"];
                }
                else
                {
                    result = false;
                }

                return result;
            }

            set
            {
                this["UseProxy"] = value;
            }
        }

        /// <summary>
        /// Параметры подключения к прокси-серверу.
        /// </summary>
        /// <value>Параметры подключения к прокси-серверу.</value>
        [PropertyOrder(30)]
        [Browsable(true)]
        [DisplayName("Настройки прокси-сервера")]
        [ConfigurationProperty("Proxy", DefaultValue = null, Options = ConfigurationPropertyOptions.None)]
        [Description("Параметры подключения к прокси-серверу.")]
        public ProxyConnectionSettings Proxy
        {
            get
            {
                // The cast fails if the stored value is not ProxyConnectionSettings.
                return (ProxyConnectionSettings) this["Proxy"];
            }

            internal set
            {
                this["Proxy"] = value;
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
            // Copies this instance into target, despite the name; every failure, including a wrong
            // target type, is rethrown wrapped in a general Exception.
            try
            {
                ConnectionSettings settings;

                // Создать объект если не передан.
                if (target == null)
                {
                    // The replacement object is local to this method, so a null target is filled
                    // and then discarded and the caller receives nothing.
                    target = new ConnectionSettings();
                }

                // Проверить тип объекта, что бы не нарываться на эксепшен.
                if (target is ConnectionSettings)
                {
                    settings = target as ConnectionSettings;
                    base.CopyFrom(settings);
                    settings.Timeout = Timeout;
                    settings.UseProxy = UseProxy;
                    // Proxy copies itself into the target's Proxy, so the nested settings are
                    // copied object by object instead of the reference being shared.
                    Proxy.CopyFrom(settings.Proxy);
                }
                else
                {
                    throw new ArgumentException("Параметр должен иметь тип 'ConnectionSettingsConfigurationElement'.",
                                                "settings");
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
            // CopyFrom fills the argument from this instance, so the new object receives this
            // instance's values.
            ConnectionSettings copy = new ConnectionSettings();

            CopyFrom(copy);

            return copy;
        }

        /// <summary>
        /// Копирует текущий экземпляр.
        /// </summary>
        /// <returns>Копия экземпляра.</returns>
        public override object Clone()
        {
            // Clone goes through CreateCopy, so it returns a deep copy.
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
            ConnectionSettings settings;
            bool result;

            // Null and objects of another type are never equal.
            if (obj == null)
            {
                result = false;
            }
            else if (!(obj is ConnectionSettings))
            {
                result = false;
            }
            else if (ReferenceEquals(this, obj))
            {
                result = true;
            }
            else
            {
                settings = obj as ConnectionSettings;
                // The base comparison and then the specific fields; Proxy must not be null, or
                // Equals throws.
                if (((base.Equals(settings) && (settings.Timeout == Timeout)) && (settings.UseProxy == UseProxy) && (Proxy.Equals(settings.Proxy))))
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
            // Shows only what the base class gives.
            return base.ToString();
        }

        #endregion

        #endregion
    }
}
