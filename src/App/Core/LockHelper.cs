/*
 * Wraps ReaderWriterLockSlim so that each acquire spins on one-millisecond tries until the lock is
 * taken. Each release first checks that the current thread holds that mode, so releasing an unheld
 * lock does nothing.
 */
using System.Threading;

namespace App.Core
{
	internal static class LockHelper
	{
		public static void AcquireUpgradeableRead(ReaderWriterLockSlim value)
		{
			// The loop ends only on success, so the caller blocks for as long as the lock is
			// refused.
			while (!value.TryEnterUpgradeableReadLock(1))
			{
			}
		}

		public static void AcquireRead(ReaderWriterLockSlim value)
		{
			while (!value.TryEnterReadLock(1))
			{
			}
		}

		public static void AcquireWrite(ReaderWriterLockSlim value)
		{
			while (!value.TryEnterWriteLock(1))
			{
			}
		}

		public static void ReleaseRead(ReaderWriterLockSlim value)
		{
			if (value.IsReadLockHeld)
			{
				value.ExitReadLock();
			}
		}

		public static void ReleaseUpgradeableRead(ReaderWriterLockSlim value)
		{
			if (value.IsUpgradeableReadLockHeld)
			{
				value.ExitUpgradeableReadLock();
			}
		}

		public static void ReleaseWrite(ReaderWriterLockSlim value)
		{
			if (value.IsWriteLockHeld)
			{
				value.ExitWriteLock();
			}
		}

		public static void ReleaseAll(ReaderWriterLockSlim value)
		{
			// Write is released before upgradeable read and read, the reverse of the order in
			// which a thread upgrades; each release exits only one recursion level.
			LockHelper.ReleaseWrite(value);
			LockHelper.ReleaseUpgradeableRead(value);
			LockHelper.ReleaseRead(value);
		}

		public static ReaderWriterLockSlim CreateLock()
		{
			return LockHelper.CreateLock(LockRecursionPolicy.SupportsRecursion);
		}

		public static ReaderWriterLockSlim CreateLock(LockRecursionPolicy value)
		{
			return new ReaderWriterLockSlim(value);
		}
	}
}
