#region

using System;
using System.Collections;
using System.ComponentModel;

#endregion

namespace App.Core
{
	/// <summary>
	/// Предоставляет свойства объекта в том порядке, в котором они перечислены в <see cref="PropertyOrderAttribute"/> атрибутах.
	/// </summary>
    internal class PropertyOrderConverter : System.ComponentModel.ExpandableObjectConverter
	{
        /// <summary>
        ///   Returns whether this object supports properties, using the specified context.
        /// </summary>
        /// <returns>
        ///   true if <see cref="M:System.ComponentModel.TypeConverter.GetProperties(System.Object)" /> should be called to find the properties of this object; otherwise, false.
        /// </returns>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" />  that provides a format context.</param>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Always true, so the property grid shows the object expandable with its properties
            // listed.
            return true;
        }

		/// <summary>
		/// Возвращает свойства объекта в том порядке, в котором они перечислены в <see cref="PropertyOrderAttribute"/> атрибутах.
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <param name="value">Объект, для которого следует получить свойства.</param>
        /// <param name="attributes">Атрибуты.</param>
        /// <returns>Свойства объекта.</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Properties are read from the value itself, so the order applies to whatever object
            // the grid expands.
            PropertyDescriptorCollection attrs = TypeDescriptor.GetProperties(value, attributes);
            ArrayList entries = new ArrayList();
        	PropertyDescriptorCollection result;
            
            // Создать список PropertyBag для сортировки.
            foreach (PropertyDescriptor pd in attrs)
            {
                // Получить необходимую информацию.
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attr != null)
                {
                    PropertyOrderAttribute order = (PropertyOrderAttribute)attr;
                    entries.Add(new PropertyOrderEntry(pd.Name, order.GetPosition())); // Если указан атрибут, использовать его позицию.
                }
                else
                {
                    // Properties without the attribute get position 0 and so come before any
                    // property with a positive position.
                    entries.Add(new PropertyOrderEntry(pd.Name, 0)); // Иначе использовать позицию по умолчанию = нулю.
                }
            }

            // Отсортировать.
            entries.Sort();

            // Получить новый список отсортированного массива строковых значений.
            ArrayList names = new ArrayList();
            // The names are collected in sorted order, and the Sort call below orders the
            // descriptors by that list.
            foreach (PropertyOrderEntry entry in entries)
            {
                names.Add(entry.GetName());
            }

            // Получить новый список отсортированных по их порядку свойств.
            result = attrs.Sort((string[])names.ToArray(typeof(string)));

            return result;
        }

		#region Nested type: PropertyOrderEntry

		/// <summary>
		/// Предоставляет объекты, используемые для сортировки.
		/// </summary>
        private class PropertyOrderEntry : IComparable
		{
            /// <summary>
            /// Имя свойства.
            /// </summary>
            private string propertyName;

            /// <summary>
            /// Позиция свойства.
            /// </summary>
            private int order;

			/// <summary>
            /// Инициализирует экземпляр.
			/// </summary>
			/// <param name="name">Имя свойства.</param>
			/// <param name="value">Позиция свойства.</param>
            public PropertyOrderEntry(string name, int value)
			{
				// Name and position are fixed at construction; the setters are private.
				SetName(name);
				SetOrder(value);
			}

			/// <summary>
			/// Возвращает имя свойства.
			/// </summary>
            /// <returns>Имя свойства.</returns>
			public string GetName()
            {
                return propertyName;
            }

            /// <summary>
            /// Задает имя свойства.
            /// </summary>
            /// <param name="value">Имя свойства.</param>
            private void SetName(string value)
            {
                propertyName = value;
            }

			/// <summary>
			/// Возвращает позицию свойства.
			/// </summary>
			/// <remarks>Позиция обычно задается с помощью <see cref="PropertyOrderAttribute"/> атрибута.</remarks>
            /// <returns>Позиция свойства.</returns>
            public int GetOrder()
            {
                return order;
            }

            /// <summary>
            /// Задает позицию свойства.
            /// </summary>
            /// <param name="value">Позиция свойства.</param>
            private void SetOrder(int value)
            {
                order = value;
            }

			#region IComparable Members

			/// <summary>
			///   Compares this instance to a specified <see cref="T:System.Object" /> and returns an integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as the specified <see cref="T:System.Object" />.
			/// </summary>
			/// <param name="obj">An <see cref="T:System.Object" /> to compare to this instance.</param>
            /// <returns>
			///   A signed number indicating the relative values of this instance and the <paramref name="obj" /> parameter.
			/// Number Description Less than zero This instance precedes <paramref name="obj" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj" />. Greater than zero This instance follows <paramref name="obj" /> in the sort order.
			/// </returns>
            public int CompareTo(object obj)
			{
                // The cast throws if the list holds anything other than PropertyOrderEntry
                // objects.
                int value = ((PropertyOrderEntry)obj).GetOrder();

                int result; 
                
				// Equal positions fall back to a culture-sensitive name comparison, so ties sort
				// alphabetically; for example two properties at 0 named "B" and "A" come out as A,
				// B.
				if (value == GetOrder())
				{
                    // Если позиции равны, то выполнить сравнение по имени.
                    string name = ((PropertyOrderEntry)obj).GetName();
                    result = string.Compare(GetName(), name);
				}
				else if (value > GetOrder())
				{
                    // A lower position sorts first, so 10 comes before 20.
                    result = -1;
				}
				else
				{
                    result = 1;
				}

			    return result;
		    }

			#endregion
		}

		#endregion
	}
}
