using System;
using App.Core;
using App.Settings2;

namespace App.Core
{
	/// <summary>
	/// Позволяет блокировать объект для чтения.
	/// </summary>
	internal abstract class LockHolder : IDisposable
	{
		/// <summary>
		/// Объект блокировки.
		/// </summary>
		protected System.Threading.ReaderWriterLockSlim lockSlim;

		/// <summary>
		/// Освобождает ресурсы захваченные при блокировки объекта для чтения.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="value">Объект блокировки.</param>
		protected LockHolder(System.Threading.ReaderWriterLockSlim value)
		{
			// This base class only stores the lock. Subclasses acquire it in their constructor and
			// release it in Dispose.
			lockSlim = value;
		}
	}
}
