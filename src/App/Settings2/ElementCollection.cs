#region

using System.Configuration;
using App.Core;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Определяет коллекцию элементов настроек.
    /// </summary>
    /// <typeparam name="T">Тип настройки.</typeparam>
    internal abstract class ElementCollection<T> : ConfigElementCollection where T : ConfigurationElement, new()
    {
        #region Индексаторы

        /// <summary>
        /// Выполняет доступ к элементу по указанному имени.
        /// </summary>
        /// <returns>Требуемый элемент.</returns>
        public virtual T this[object key]
        {
            // Returns whatever BaseGet gives for the key, cast to T.
            get
            {
                return (T) BaseGet(key);
            }

            // The key in brackets is ignored; the value is added under its own key.
            set { base.Add(value); }
        }

        #endregion
    }
}
