#region

using System;
using App.Core;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Pairs the base owner with a descriptor of type ValueDescriptor; ToString shows both.
    /// </summary>
    [Serializable]
    internal class NamedValue : RecordEventArgs
    {
        #region Константы и Поля

        /// <summary>
        /// Null until SetDescriptor is called.
        /// </summary>
        private ValueDescriptor descriptor;

        #endregion

        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр класса.
        /// </summary>
        public NamedValue()
        {}

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает дескриптор.
        /// </summary>
        /// <returns>Дескриптор.</returns>
        public new ValueDescriptor GetOwner()
        {
            // Hides the base GetOwner with a method of the same name returning the descriptor
            // instead of the base owner.
            return descriptor;
        }

        /// <summary>
        /// Задает дескриптор.
        /// </summary>
        /// <param name="value">Дескриптор.</param>
        public void SetDescriptor(ValueDescriptor value)
        {
            descriptor = value;
        }

        #endregion

        #region Перегрузка Object

        /// <summary>
        /// Возвращает строковое представление текущего объекта.
        /// </summary>
        /// <returns>
        /// Строковое представление текущего объекта.
        /// </returns>
        public override string ToString()
        {
            // base.GetOwner gives the owner from the base class, and GetOwner gives the
            // descriptor.
            return string.Format("{0}  {1}", base.GetOwner(), GetOwner());
        }

        #endregion
    }
}
