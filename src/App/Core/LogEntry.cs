using System;

namespace App.Core
{
	internal class LogEntry
	{

		private DateTime timestamp;

		private object payload = null;

		public LogEntry()
		{
			this.SetTimestamp(DateTime.Now);
		}

		public LogEntry(object payload) : this()
		{
			this.SetPayload(payload);
		}

		public DateTime GetTimestamp()
		{
			DateTime result = timestamp;
			return result;
		}

		public void SetTimestamp(DateTime value)
		{
			timestamp = value;
		}

		public object GetPayload()
		{
			object result = payload;
			return result;
		}

		private void SetPayload(object value)
		{
			payload = value;
		}

		public override string ToString()
		{
			string text = string.Format("[{0}]  {1}", GetTimestamp().ToString("dd.MM HH:mm:ss"), GetPayload());
			return text;
		}

		public string Format(string format)
		{
			string text = string.Format("[{0}]  {1}", GetTimestamp().ToString(format), GetPayload());
			return text;
		}
	}
}
