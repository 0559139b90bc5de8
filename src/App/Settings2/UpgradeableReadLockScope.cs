using App.Core;
using App.Settings2;

namespace App.Settings2
{
	/// <summary>
	/// Позволяет блокировать объект для чтения.
	/// </summary>
	internal class UpgradeableReadLockScope : LockHolder
	{
		#region Конструкторы и деструкторы
		/// <summary>
		/// Блокирует объект адаптера для чтения.
		/// </summary>
		public UpgradeableReadLockScope(System.Threading.ReaderWriterLockSlim value) : base(value)
		{
			// Блокируем для чтения.
			LockHelper.AcquireUpgradeableRead(this.lockSlim);
		}

		/// <summary>
		/// Releases the upgradeable read lock taken in the constructor. Call this exactly once per
		/// instance, for example through a using block.
		/// </summary>
		public override void Dispose()
		{
			// Разблокируем для чтения.
			LockHelper.ReleaseUpgradeableRead(this.lockSlim);
		}
		#endregion
	}
}
