/*
 * Abstract serializable base for event arguments that carry an owner, a name and a numeric
 * timestamp. The protected constructor leaves all three unset, so senders fill them through the
 * setters.
 */
using System;

namespace App.Core
{
	[Serializable]
	internal abstract class RecordEventArgs : EventArgs
	{
		private ClientInfo owner;

		private string name;

		private long timestamp;

		protected RecordEventArgs()
		{
		}

		public ClientInfo GetOwner()
		{
			return this.owner;
		}

		public void SetOwner(ClientInfo value)
		{
			this.owner = value;
		}

		public string GetName()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		public long GetTimestamp()
		{
			return this.timestamp;
		}

		public void SetTimestamp(long value)
		{
			this.timestamp = value;
		}
	}
}
