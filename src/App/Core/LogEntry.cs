/*
 * Holds one timestamped log record: the parameterless constructor stamps local time, the payload
 * can only be set through the constructor, and ToString and Format both render "[time]  payload",
 * ToString using a fixed day.month time pattern.
 */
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
			return timestamp;
		}

		public void SetTimestamp(DateTime value)
		{
			timestamp = value;
		}

		public object GetPayload()
		{
			return payload;
		}

		private void SetPayload(object value)
		{
			payload = value;
		}

		public override string ToString()
		{
			return string.Format("[{0}]  {1}", GetTimestamp().ToString("dd.MM HH:mm:ss"), GetPayload());
		}

		public string Format(string format)
		{
			return string.Format("[{0}]  {1}", GetTimestamp().ToString(format), GetPayload());
		}
	}
}
