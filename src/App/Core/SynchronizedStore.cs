#region

using System;
using System.Collections;

#endregion

namespace App.Core
{
    /// <summary>
    /// Коллекция, элементы которой адресуются ключом.
    /// </summary>
    [Serializable]
    internal class SynchronizedStore<T> : SynchronizedList<T> where T : class
    {
        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        public SynchronizedStore()
        {
            // Replacing the inner list with NamedCollection lets the casts below look items up by
            // key; T must have a GetKey method.
            items = new NamedCollection<T>();
        }

        #endregion

        #region Индексаторы

        /// <summary>
        /// Выполняет доступ к обработчику по заданному ключу.
        /// </summary>
        /// <value>Требуемый ключ.</value>
        /// <returns>Требуемый обработчик.</returns>
        public T this[string key]
        {
            get
            {
                T result;
                // Every keyed read takes the same SyncRoot lock as the writes.
                lock (SyncRoot)
                {
                    if (((NamedCollection<T>) items).Contains(key))
                    {
                        result = ((NamedCollection<T>) items)[key];
                    }
                    else
                    {
                        // A missing key gives null instead of throwing.
                        result = default(T);
                    }
                }

                return result;
            }

            set
            {
                lock (SyncRoot)
                {
                    // Удалить существующий раньше ключ.
                    if (((NamedCollection<T>) items).Contains(key))
                    {
                        ((NamedCollection<T>) items).Remove(key);
                    }

                    // The key used in the indexer is ignored; the item is stored under its own
                    // GetKey value, so passing a key that differs leaves the old entry under the
                    // item's key in place and adding throws on a duplicate.
                    items.Add(value);
                }
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Определяет, содержит ли данный IDictionary объект с определенным ключом
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <returns>
        /// true, если IDictionary содержит элемент с ключом; в противном случае — false.
        /// </returns>
        public bool ContainsKey(string key)
        {
            bool result;
            lock (SyncRoot)
            {
                // Keys are compared ignoring case.
                result = ((NamedCollection<T>) items).Contains(key);
            }

            return result;
        }

        /// <summary>
        /// Удаляет элемент с указанным ключом из объекта ICollection.
        /// </summary>
        /// <param name="key">Ключ, по которому надо удалить объект из объекта ICollection.</param>
        /// <returns><c>true</c> в случае успеха, иначе <c>false</c>.</returns>
        public bool RemoveKey(string key)
        {
            bool result;
            lock (SyncRoot)
            {
                if (((NamedCollection<T>) items).Contains(key))
                {
                    // The check and the removal both run under one lock, so no other thread can
                    // remove the item in between.
                    result = ((NamedCollection<T>) items).Remove(key);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion
    }
}
