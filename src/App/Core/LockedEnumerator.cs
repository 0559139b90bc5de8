using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace App.Core
{
	/// <summary>
	/// Enters the monitor in the constructor and exits only in Dispose; the creating thread must
	/// dispose it, because Monitor.Exit from another thread throws.
	/// </summary>
	[Serializable]
	internal sealed class LockedEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator where T : class
	{
		private readonly IEnumerator<T> enumerator;

		private readonly object syncRoot;

		public LockedEnumerator(IEnumerable<T> source, object syncRoot)
		{
			this.syncRoot = syncRoot;
			Monitor.Enter(this.syncRoot);
			this.enumerator = source.GetEnumerator();
		}

		public T Current
		{
			get
			{
				return this.enumerator.Current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.enumerator.Current;
			}
		}

		public bool MoveNext()
		{
			return this.enumerator.MoveNext();
		}

		public void Reset()
		{
			this.enumerator.Reset();
		}

		/// <summary>
		/// Disposes the wrapped enumerator and releases the lock. Not guarded, so a second Dispose
		/// calls Exit again and can throw SynchronizationLockException.
		/// </summary>
		public void Dispose()
		{
			try
			{
				this.enumerator.Dispose();
			}
			finally
			{
				Monitor.Exit(this.syncRoot);
			}
		}
	}
}
