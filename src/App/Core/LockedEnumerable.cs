/*
 * Hands out one LockedEnumerator per GetEnumerator call. Each enumerator holds the monitor on the
 * shared syncRoot for the whole enumeration, so callers must dispose it to release the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Core
{
	[Serializable]
	internal sealed class LockedEnumerable<T> : IEnumerable<T>, IEnumerable where T : class
	{
		private readonly IEnumerable<T> source;

		private readonly object syncRoot;

		public LockedEnumerable(IEnumerable<T> source, object syncRoot)
		{
			this.source = source;
			this.syncRoot = syncRoot;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new LockedEnumerator<T>(this.source, this.syncRoot);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
