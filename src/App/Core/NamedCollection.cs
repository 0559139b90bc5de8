#region

using System;
using System.Collections.ObjectModel;
using System.Reflection;

#endregion

namespace App.Core
{
    /// <summary>
    /// Коллекция с ключами для произвольных объектов.
    /// </summary>
    /// <typeparam name="T">Тип.</typeparam>
    internal class NamedCollection<T> : KeyedCollection<string, T> where T : class
    {
        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        public NamedCollection() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>
        /// When implemented in a derived class, extracts the identifying key from an item.
        /// </summary>
        /// <returns>The identifying key for the <paramref name="item"/>.</returns>
        /// <param name="item">The item to extract the key from.</param>
        protected override string GetKeyForItem(T item)
        {
            // The key is found by reflection on the runtime type, so items need a public
            // parameterless GetKey method returning string; the collection's comparer makes keys
            // ignore case, so "A" and "a" collide.
            MethodInfo mi = item.GetType().GetMethod("GetKey");
            string result;

            if (mi != null)
            {
                result = (string)mi.Invoke(item, null);
            }
            else
            {
                // An item without GetKey cannot be stored, because KeyedCollection asks for its
                // key on every add.
                throw new Exception("Объект должен иметь метод \"GetKey()\", возвращающий уникальный строковый ключ объекта.");
            }
            
            return result;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Shows only the item count, for example "Count: 3".
            return string.Format("Count: {0}", Count);
        }
    }
}
