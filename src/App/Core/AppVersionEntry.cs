using System;

namespace App.Core
{
    /// <summary>
    /// Сведения о версии.
    /// </summary>
    [Serializable]
    internal class AppVersionEntry
    {
        #region Свойства
        
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        public string Version { get; set; }

        #endregion Свойства

        #region Методы

        /// <summary>
        /// Получение строкового представления.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Name is wrapped in quotes. A null Name or Version prints as an empty value.
            return string.Format("\"{0}\", Версия: {1}", this.Name, this.Version);
        }

        #endregion Методы
    }
}
