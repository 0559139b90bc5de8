/*
 * Writes an exception to the Windows event log as an Error entry: the text from GetReport becomes
 * the message, and the exception serialized with BinaryFormatter becomes the entry's raw data.
 * LogError is a shortcut that uses event id 0 and the default category.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace App.Core
{
	internal static class EventLogWriter
	{
		public static void LogError(string source, Exception exception)
		{
			WriteEventLogEntry(source, exception, 0, EventCategory.Default);
		}

		public static void WriteEventLogEntry(string source, Exception exception, int eventId, EventCategory category)
		{
			string message;

			// With a null exception nothing is written and nothing is thrown.
			if (exception != null)
			{
				message = exception.GetReport();
				try
				{
					using (MemoryStream stream = new MemoryStream())
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(stream, exception);

						byte[] rawData = stream.ToArray();
						EventLog.WriteEntry(source, message, EventLogEntryType.Error, eventId, (short)category, rawData);
					}
				}
				catch (Exception ex)
				{
					message = "Ошибка записи в системный журнал событий." + Environment.NewLine +
						Environment.NewLine + ex.GetFullMessage() + Environment.NewLine + message;
					throw new Exception(message);
				}
			}
		}
	}

}
