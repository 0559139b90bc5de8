#region

using System;

#endregion

namespace App.Core
{
	/// <summary>
	/// Позиция свойства объекта при отображении в PropertyGrid.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
    internal class PropertyOrderAttribute : Attribute
	{
        /// <summary>
        /// Позиция в грид компоненты PropertyGrid.
        /// </summary>
        private int position;

		/// <summary>
		/// Инициализирует экземпляр.
		/// </summary>
		/// <param name="position">Позиция в грид компоненты PropertyGrid.</param>
		public PropertyOrderAttribute(int position)
        {
            // The position is fixed once the attribute is created; PropertyOrderConverter sorts
            // ascending by it.
            SetPosition(position);
        }

        /// <summary>
        /// Позиция в грид компоненты PropertyGrid.
        /// </summary>
        /// <returns>Позиция в грид компоненты PropertyGrid.</returns>
        public int GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Задает позицию в грид компоненты PropertyGrid.
        /// </summary>
        /// <param name="value">Позиция в грид компоненты PropertyGrid.</param>
        private void SetPosition(int value)
        {
            position = value;
        }
	}
}
