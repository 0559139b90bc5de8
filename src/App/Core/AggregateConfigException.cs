#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace App.Core
{
    /// <summary>
    /// Представляет класс исключения со списком внутренних исключений.
    /// </summary>
    [Serializable]
    internal class AggregateConfigException : Exception, ISerializable
    {
        #region Константы и Поля

        /// <summary>
        /// Коллекция исключений.
        /// </summary>
        private List<Exception> exceptions;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Инициализирует экземпляр класса.
        /// </summary>
        public AggregateConfigException() : this("")
        {}

        /// <summary>
        /// Инициализирует новый экземпляр класса с указанной ошибкой.
        /// </summary>
        /// <param name="message">Описание ошибки.</param>
        public AggregateConfigException(string message) : this(message, null)
        {}

        /// <summary>
        /// Инициализирует новый экземпляр класса с указанной ошибкой и ссылкой на внутреннюю ошибку
        /// </summary>
        /// <param name="message">Описание ошибки.</param>
        /// <param name="inner">Вложенный объект <see cref="Exception"/></param>
        public AggregateConfigException(string message, Exception inner) : base(message, inner)
        {
            // Every instance starts with an empty list, so GetExceptions is never null for objects
            // created with these constructors.
            SetExceptions(new List<Exception>());
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса из строки данных сериализации.
        /// </summary>
        /// <param name="info">Данные сериализации.</param>
        /// <param name="context">Контекст сериализации.</param>
        protected AggregateConfigException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The list is read back under the same "Exceptions" name that GetObjectData writes.
            SetExceptions(info.GetValue("Exceptions", typeof(List<Exception>)) as List<Exception>);
        }

        #endregion

        /// <summary>
        /// Коллекция исключений.
        /// </summary>
        /// <returns>Коллекция исключений.</returns>
        public List<Exception> GetExceptions()
        {
            // Returns the list itself, so callers add inner exceptions by changing it directly.
            return exceptions;
        }

        /// <summary>
        /// Задает коллекцию исключений.
        /// </summary>
        /// <param name="value">Коллекция исключений.</param>
        private void SetExceptions(List<Exception> value)
        {
            // Only constructors set the list.
            exceptions = value;
        }

        #region ISerializable Members

        /// <summary>
        /// При переопределении в производном классе задает System.Runtime.Serialization.SerializationInfo 
        /// со сведениями, необходимыми для создания сериализованного объекта описанного исключения.
        /// </summary>
        /// <param name="info"> объект System.Runtime.Serialization.SerializationInfo, который сохраняет объект 
        /// сериализованного объекта, описывающего исключение.</param>
        /// <param name="context">Сведения о контексте источника или назначения сериализуемых данных.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected before any data is written.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Base data is written first, then the list under "Exceptions", which the
            // serialization constructor reads.
            base.GetObjectData(info, context);
            // Exceptions stored in the list must be serializable, or serialization fails.
            info.AddValue("Exceptions", GetExceptions());
        }

        #endregion
    }
}
