using System;

namespace App.Core
{
    /// <summary>
    /// Исключение прокси службы обновлений.
    /// </summary>
    [Serializable]
    class ProxyException : System.Exception
    {
        /// <summary>
        /// Конструктор исключения.
        /// </summary>
        public ProxyException() { }
        /// <summary>
        /// Конструктор исключения.
        /// </summary>
        public ProxyException(string message) : base(message) { }
        /// <summary>
        /// Конструктор исключения.
        /// </summary>
        public ProxyException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Конструктор исключения.
        /// </summary>
        protected ProxyException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
