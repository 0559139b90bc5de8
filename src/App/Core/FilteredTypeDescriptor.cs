using System;
using System.ComponentModel;
using System.Reflection;

namespace App.Core
{
    /// <summary>
    /// Класс, предоставляющий описание свойств объекта.
    /// </summary>
    internal class FilteredTypeDescriptor : ICustomTypeDescriptor
    {
        #region Реализация ICustomTypeDescriptor

        /// <summary>
        /// Фильтры свойств объекта.
        /// </summary>
        /// <param name="attributes">Атрибуты-фильтры.</param>
        protected PropertyDescriptorCollection GetFilteredProperties(Attribute[] attributes)
        {
            // true skips this custom descriptor, so the call gets the type's plain properties and
            // does not come back here.
            PropertyDescriptorCollection pdcAttributes = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection pdcReordered = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

            // A property is kept when it has no LabelAttribute, or when at least one
            // LabelAttribute matches.
            foreach (PropertyDescriptor propertyDescriptor in pdcAttributes)
            {
                bool showProperty = false;
                bool hasRelatedProperty = false;

                foreach (Attribute attribute in propertyDescriptor.Attributes)
                {
                    if (attribute is LabelAttribute)
                    {
                        hasRelatedProperty = true;
                        LabelAttribute relatedPropertyAttribute = (LabelAttribute)attribute;

                        // GetKey names another property of this object; if that name does not
                        // exist, relatedProperty is null and the next line throws.
                        PropertyDescriptor relatedProperty = pdcAttributes[relatedPropertyAttribute.GetKey()];

                        // A substring test: the property shows when the related property's text
                        // value occurs anywhere in the label. For example a label "True" shows it
                        // when the related flag is true; a null related value matches no label.
                        object relatedValue = relatedProperty.GetValue(this);
                        if (relatedValue != null && relatedPropertyAttribute.GetLabel().IndexOf(relatedValue.ToString()) > -1)
                        {
                            showProperty = true;
                        }
                    }
                }

                // Properties without LabelAttribute always show.
                if (!hasRelatedProperty || showProperty)
                {
                    pdcReordered.Add(propertyDescriptor);
                }
            }

            return pdcReordered;
        }

        /// <summary>
        /// Возвращает коверктер, зависимый от типа для данного экземпляра <see cref="T:System.ComponentModel.ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>Экземпляр класса, который реализует <see cref="T:System.ComponentModel.TypeConverter"/> для этого экземпляра.</returns>
        public TypeConverter GetConverter()
        {
            // This and the other lookups here pass true so they skip this descriptor and do not
            // call back into it.
            return TypeDescriptor.GetConverter(this, true);
        }

        /// <summary>
        /// Возвращает события данного экземпляра объекта с помощью указанного массива атрибутов.
        /// </summary>
        /// <returns>Коллекция EventDescriptorCollection, предоставляющая события для этого экземпляра компонента.</returns>
        /// <param name="attributes">Массив типа Attribute, который используется в качестве фильтра. Из базовой реализации ICustomTypeDescriptor возвращаются только события, совместимые с атрибутами во входном массиве, поэтому, если возвращается пустой массив, будут возвращены все события.</param>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// Возвращает события данного экземпляра объекта.
        /// </summary>
        /// <returns>Коллекция EventDescriptorCollection, предоставляющая события для этого компонента.</returns>
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Возвращает имя компонента для данного экземпляра объекта.
        /// </summary>
        /// <returns>Имя компонента.</returns>
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Возвращает объект, содержащий свойство, описываемый/определяемый указанным элементом PropertyDescriptor.
        /// </summary>
        /// <returns>Объект, владеющий элементом PropertyDescriptor.</returns>
        /// <param name="pd">Элемент PropertyDescriptor, для которого необходимо извлечь объект, его "родителя".</param>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every property belongs to this object itself, including the filtered ones.
            return this;
        }

        /// <summary>
        /// Возвращает коллекцию атрибутов для данного экземпляра объекта.
        /// </summary>
        /// <returns>Коллекция типа AttributeCollection с атрибутами.</returns>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        /// <summary>
        /// Возвращает свойства данного экземпляра объекта с помощью указанного массива атрибутов в качестве фильтра.
        /// </summary>
        /// <returns>Коллекция PropertyDescriptorCollection, предоставляющая свойства для этого экземпляра компонента.</returns>
        /// <param name="attributes">Массив типа Attribute, который используется в качестве фильтра.</param>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Both GetProperties overloads go through the same filter, so the grid never sees
            // hidden properties.
            return GetFilteredProperties(attributes);
        }

        /// <summary>
        /// Возвращает свойства данного экземпляра объекта.
        /// </summary>
        /// <returns>Коллекция PropertyDescriptorCollection, предоставляющая свойства для этого компонента.</returns>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // An empty attribute array applies no attribute filter, so only the LabelAttribute
            // rule hides properties.
            return GetFilteredProperties(new Attribute[]{});
        }

        /// <summary>
        /// Возвращает редактор данного типа объекта, который относится к заданному базовому типу.
        /// </summary>
        /// <param name="editorBaseType">Базовый тип редактора.</param>
        /// <returns>Текущий редактор для данного типа объекта, относящийся к заданному базовому редактору.</returns>
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// Возвращает PropertyDescriptor, соответствующий свойству по умолчанию для данного экземпляра объекта.
        /// </summary>
        /// <returns>Элемент PropertyDescriptor, который представляет свойство по умолчанию для этого экземпляра компонента.</returns>
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        /// <summary>
        /// Возвращает событие по умолчанию для данного экземпляра объекта.
        /// </summary>
        /// <returns>Объект EventDescriptor, который представляет событие по умолчанию для этого экземпляра объекта.</returns>
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// Возвращает имя класса данного экземпляра объекта.
        /// </summary>
        /// <returns>Имя класса или ссылка:null Nothing в Visual Basic, если текущее имя класса не предоставляется.</returns>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        #endregion
    }
}
