/*
 * Exposes a configuration element collection through the non-generic IList interface by forwarding
 * each list member to the protected Base methods of ConfigurationElementCollection. It also makes
 * the protected lock and element-information members public. Add, Insert, Contains and Remove
 * check that the argument is a ConfigurationElement, while IndexOf and the indexer setter cast
 * directly. Remove relies on the key that each subclass derives for an element.
 */
using System;
using System.Collections;
using System.ComponentModel;
using App.Core;
using App.Settings2;

namespace App.Core
{
	/// <summary>
	/// Представляет коллекцию конфигурационных элементов каждый из которых можно получить при помощи индекса.
	/// </summary>
	internal abstract class ConfigElementCollection : System.Configuration.ConfigurationElementCollection, System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
	{
		#region "						системный код					"
		public bool IsFixedSize
		{
			get
			{
				// The list can grow and shrink, so callers may use Add, Insert and Remove.
				return false;
			}

		}

		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				// Calls the IsReadOnly method inherited from ConfigurationElement, so the list
				// reports read-only exactly when the configuration element does.
				return base.IsReadOnly();
			}
		}

		public object this[int index]
		{
			get
			{
				return this.BaseGet(index);
			}
			set
			{
				// The element at the index is replaced.
				this.BaseRemoveAt(index);
				// The replacement removes first and then inserts at the same index; for example,
				// setting index 2 of a five-element list with a new element leaves five elements
				// with the new one at position 2.
				this.BaseAdd(index, (System.Configuration.ConfigurationElement)value);
			}
		}

		public virtual int Add(object value)
		{
			if (!(value is System.Configuration.ConfigurationElement))
			{
				throw new System.ArgumentException("Объект не является элементом конфигурации.", "element");
			}
			else
			{
				base.BaseAdd((System.Configuration.ConfigurationElement)value);
				// The position is read back with BaseIndexOf instead of being taken as Count minus
				// one.
				return this.BaseIndexOf((System.Configuration.ConfigurationElement)value);
			}
		}

		public virtual void Clear()
		{
			this.BaseClear();
		}

		public virtual bool Contains(object value)
		{
			if (!(value is System.Configuration.ConfigurationElement))
			{
				throw new System.ArgumentException("Объект не является элементом конфигурации.", "element");
			}
			else
			{
				// Anything that is not a configuration element throws instead of returning false;
				// any non-negative index counts as a match.
				return this.BaseIndexOf((System.Configuration.ConfigurationElement)value) >= 0;
			}
		}

		public virtual int IndexOf(object value)
		{
			// There is no type check here, so a value of another type fails in the cast with
			// InvalidCastException rather than ArgumentException.
			return this.BaseIndexOf((System.Configuration.ConfigurationElement)value);
		}

		public virtual void Insert(int index, object value)
		{
			if (!(value is System.Configuration.ConfigurationElement))
			{
				throw new System.ArgumentException("Объект не является элементом конфигурации.", "element");
			}
			else
			{
				base.BaseAdd(index, (System.Configuration.ConfigurationElement)value);
			}
		}

		public virtual void Remove(object value)
		{
			if (!(value is System.Configuration.ConfigurationElement))
			{
				throw new System.ArgumentException("Объект не является элементом конфигурации.", "element");
			}
			else
			{
				// Removal goes by the key that the subclass derives from the element, so a
				// different instance with the same key is removed as well.
				this.BaseRemove(this.GetElementKey((System.Configuration.ConfigurationElement)value));
			}
		}

		public virtual void RemoveAt(int index)
		{
			this.BaseRemoveAt(index);
		}
		#endregion

		#region Настройки
		/// <summary>
		/// Указывает что может быть заблокирован конфигурационный элемент.
		/// </summary>
		[Browsable(false)]
		public bool ItemLocked
		{
			get
			{
				// These properties make the protected lock members of ConfigurationElement public,
				// and Browsable(false) keeps them out of a property grid.
				return this.LockItem;
			}
			set
			{
				this.LockItem = value;
			}
		}
		/// <summary>
		/// Заблокированные элементы.
		/// </summary>
		[Browsable(false)]
		public System.Configuration.ConfigurationLockCollection LockedElements
		{
			get
			{
				return this.LockElements;
			}
		}
		/// <summary>
		/// Заблокированные атрибуты.
		/// </summary>
		[Browsable(false)]
		public System.Configuration.ConfigurationLockCollection LockedAttributes
		{
			get
			{
				return this.LockAttributes;
			}
		}
		/// <summary>
		/// Указывает список элементов которые запрещены к дополнительной конфигурации.
		/// </summary>
		[Browsable(false)]
		public System.Configuration.ConfigurationLockCollection ExceptLockedElements
		{
			get
			{
				return this.LockAllElementsExcept;
			}
		}
		/// <summary>
		/// Указывает список атрибутов которые запрещены к дополнительной конфигурации.
		/// </summary>
		[Browsable(false)]
		public System.Configuration.ConfigurationLockCollection ExceptLockedAttributes
		{
			get
			{
				return this.LockAllAttributesExcept;
			}
		}
		/// <summary>
		/// Указывает мета информацию конфигурационного элемента.
		/// </summary>
		[Browsable(false)]
		public System.Configuration.ElementInformation ConfigInfo
		{
			get
			{
				return this.ElementInformation;
			}
		}
		#endregion
	}
}
