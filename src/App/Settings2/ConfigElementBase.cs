using System;
using System.ComponentModel;
using System.Configuration;
using App.Core;

namespace App.Settings2
{
    /// <summary>
    /// Базовый элемент конфигурации с поддержкой копирования.
    /// </summary>
    abstract class ConfigElementBase : ConfigurationElement, IConfigElement, ICloneable
    {
        /// <summary>
        /// Копирует значения из указанного элемента.
        /// </summary>
        /// <param name="source">Исходный элемент.</param>
        public abstract void CopyFrom(ConfigElementBase source);

        /// <summary>
        /// Создаёт копию элемента.
        /// </summary>
        public abstract ConfigElementBase CreateCopy();

        protected ConfigElementBase()
        {
        }

        /// <summary>
        /// Признак блокировки элемента.
        /// </summary>
        [Browsable(false)]
        public bool IsItemLocked
        {
            get
            {
                return LockItem;
            }
            set
            {
                // This passes straight through to ConfigurationElement.LockItem.
                LockItem = value;
            }
        }

        /// <summary>
        /// Заблокированные дочерние элементы.
        /// </summary>
        [Browsable(false)]
        public ConfigurationLockCollection ElementLocks
        {
            get
            {
                return LockElements;
            }
        }

        /// <summary>
        /// Заблокированные атрибуты.
        /// </summary>
        [Browsable(false)]
        public ConfigurationLockCollection AttributeLocks
        {
            get
            {
                return LockAttributes;
            }
        }

        /// <summary>
        /// Дочерние элементы, заблокированные кроме указанных.
        /// </summary>
        [Browsable(false)]
        public ConfigurationLockCollection ElementExceptLocks
        {
            get
            {
                return LockAllElementsExcept;
            }
        }

        /// <summary>
        /// Атрибуты, заблокированные кроме указанных.
        /// </summary>
        [Browsable(false)]
        public ConfigurationLockCollection AttributeExceptLocks
        {
            get
            {
                return LockAllAttributesExcept;
            }
        }

        /// <summary>
        /// Сведения об элементе конфигурации.
        /// </summary>
        [Browsable(false)]
        public ElementInformation ElementDetails
        {
            get
            {
                return ElementInformation;
            }
        }

        /// <summary>
        /// Clone is the same as CreateCopy, so subclasses define both deep and shallow copying in
        /// CreateCopy.
        /// </summary>
        public virtual object Clone()
        {
            return this.CreateCopy();
        }

        public override bool IsReadOnly()
        {
            // Always false, so the configuration system lets these elements be changed even where
            // it would otherwise lock them as read-only.
            return false;
        }
    }
}
