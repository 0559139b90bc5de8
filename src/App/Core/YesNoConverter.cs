#region

using System;
using System.ComponentModel;
using System.Globalization;

#endregion

namespace App.Core
{
    /// <summary>
    /// Shows booleans in the property grid as "Да" or "Нет" and reads them back from those words.
    /// </summary>
    internal class YesNoConverter : BooleanConverter
    {
        #region Методы

        /// <summary>
        /// Преобразует переданное типизированное значение в указанный тип.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="culture">Культурно-региональные параметры.</param>
        /// <param name="value">Значение.</param>
        /// <param name="destinationType">Тип.</param>
        /// <returns>Результат преобразования.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                                Type destinationType)
        {
            // The value is always cast to bool and always returned as a string, whatever the
            // destination type or culture.
            return (bool)value ? "Да" : "Нет";
        }

        /// <summary>
        /// Преобразует строковое представление в типизированное значение.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="culture">Культурно-региональные параметры.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Результат преобразования.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only "Да", in any case, gives true; any other text, including "Yes", gives false,
            // and a value that is not a string makes the cast throw.
            return ((string)value).Equals("Да", StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
