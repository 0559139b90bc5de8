#region

using System.Threading;
using App.Core;

#endregion

namespace App.Settings2
{
    /// <summary>
    /// Обеспечивает блокировку на чтение.
    /// </summary>
    internal class ReadLockScope : LockHolder
    {
        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр.
        /// </summary>
        /// <param name="rws">Объект блокировки.</param>
        public ReadLockScope(ReaderWriterLockSlim rws) : base(rws)
        {
            // Получить блокировку на чтение.
            LockHelper.AcquireRead(lockSlim);
        }

        #endregion

        #region Методы

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public override void Dispose()
        {
            // Освободить блокировку на чтение.
            LockHelper.ReleaseRead(lockSlim);
        }

        #endregion
    }
}
