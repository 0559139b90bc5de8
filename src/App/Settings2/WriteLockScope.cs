/*
 * Takes the write lock in its constructor and releases it in Dispose, so a using block holds write
 * access for its whole body.
 */
using System.Threading;
using App.Core;

namespace App.Settings2
{
	internal class WriteLockScope : LockHolder
	{
		public WriteLockScope(ReaderWriterLockSlim userLock) : base(userLock)
		{
			LockHelper.AcquireWrite(this.lockSlim);
		}

		public override void Dispose()
		{
			LockHelper.ReleaseWrite(this.lockSlim);
		}
	}
}
