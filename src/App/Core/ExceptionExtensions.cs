using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Serialization;

namespace App.Core
{
	internal static class ExceptionExtensions
	{
		/// <summary>
		/// Joins each message with the full message of its inner chain, recursing until
		/// InnerException is null, which adds an empty string. An AggregateConfigException adds
		/// only the messages of its listed exceptions, not its own.
		/// </summary>
		public static string GetFullMessage(this Exception exception)
		{
			string messages;

			Exception current;
			string result;

			if (exception == null)
			{
				result = string.Empty;
			}
			else
			{
				if (exception is AggregateConfigException)
				{
					messages = "";

					foreach (Exception item in (exception as AggregateConfigException).GetExceptions())
					{
						current = item;
						messages += current.Message + Environment.NewLine + current.InnerException.GetFullMessage();
					}
					result = messages;
				}
				else
				{
					result = exception.Message + Environment.NewLine + exception.InnerException.GetFullMessage();
				}
			}
			return result;
		}

		/// <summary>
		/// Расширенное сообщение 
		/// </summary>
		/// <param name="exception">Исключение. </param>
		public static string GetReport(this Exception exception)
		{
			string result;

			if (exception == null)
			{
				result = string.Empty;
			}
			else
			{
				string report = "Сообщение:" + Environment.NewLine + exception.GetFullMessage() +
					(StringExtensions.IsEmptyString(exception.Source) ? "" : Environment.NewLine + "Источник:" + Environment.NewLine + exception.Source) +
					(StringExtensions.IsEmptyString(exception.GetStackTraceChain()) ? "" : Environment.NewLine + "Стек:" + Environment.NewLine + exception.GetStackTraceChain());

				// Trimming drops the trailing newlines left by the empty end of each recursive
				// chain.
				result = report.Trim('\r', '\n');
			}
			return result;
		}

		/// <summary>
		/// Возвращает строковое представление вызовов цепочки методов, в которых возникло исключение. 
		/// </summary>
		/// <param name="exception"> Исключение. </param>
		private static string GetStackTraceChain(this Exception exception)
		{
			string result;

			if (exception == null)
			{
				result = string.Empty;
			}
			else
			{
				// Stack traces run outermost first. The trim removes the separator left when the
				// inner exception is null or has no trace.
				result = (exception.StackTrace + Environment.NewLine +
					exception.InnerException.GetStackTraceChain()).Trim('\r', '\n');
			}
			return result;
		}

		/// <summary>
		/// Определяет, есть ли в цепочке инициаторов исключение заданного типа или его наследник. 
		/// </summary>
		/// <param name="exception"> Исключение. </param>
		/// <param name="type"> Тип исключения. </param>
		public static bool IsOfType(this Exception exception, Type type)
		{
			bool result;

			if (exception == null || type == null)
			{
				result = false;
			}
			else
			{
				// Matches the exact type or any subclass. Otherwise the search goes on down the
				// inner chain, and reaching its null end yields false.
				if (exception.GetType().Equals(type) ||
						exception.GetType().BaseType.Equals(type) ||
						exception.GetType().IsSubclassOf(type))
				{
					result = true;
				}
				else
				{
					result = exception.InnerException.IsOfType(type);
				}
			}
			return result;
		}

		/// <summary>
		/// Возвращает признак, сигнализирующий о том - имеет ли данное исключение в своей
		/// цепочке инициаторов какой-либо из типов: 
		/// ProxyException, CommunicationException или SocketException.
		/// </summary>
		/// <param name="exception"> Исключение. </param>
		public static bool IsTransient(this Exception exception)
		{
			// A null exception yields false, because IsOfType returns false for null.
			bool result = exception.IsOfType(typeof(ProxyException)) ||
				exception.IsOfType(typeof(System.ServiceModel.CommunicationException)) ||
				exception.IsOfType(typeof(System.Net.Sockets.SocketException));

			return result;
		}

		/// <summary>
		/// Данный метод позволяет получить инициатор исключения, обладающий необходимым типом. 
		/// </summary>
		/// <param name="exception"> Исключение. </param>
		/// <param name="type"> Необходимый тип исключения. </param>
		public static Exception FindInnerException(this Exception exception, Type type)
		{
			Exception result;

			if (exception == null || type == null)
			{
				result = null;
			}
			else
			{
				// Only an exact type match counts here, unlike IsOfType, so subclasses are passed
				// over. Returns null when nothing in the chain matches.
				if (exception.GetType().Equals(type))
				{
					result = exception;
				}
				else
				{
					result = exception.InnerException.FindInnerException(type);
				}
			}
			return result;
		}

		/// <summary>
		/// Any failure returns false instead of throwing.
		/// </summary>
		public static bool SaveToFile(this Exception exception, string path)
		{
			bool saved;

			try
			{
				using (FileStream stream = File.Create(path))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(stream, exception);
				}
				saved = true;
			}
			catch (Exception)
			{
				saved = false;
			}

			return saved;
		}

		/// <summary>
		/// Unlike SaveToFile, errors propagate. A file whose root object is not an Exception fails
		/// the cast with InvalidCastException.
		/// </summary>
		public static Exception LoadFromFile(string path)
		{
			Exception loaded = null;

			using (FileStream stream = File.OpenRead(path))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				loaded = (Exception)formatter.Deserialize(stream);
			}
			return loaded;
		}

		/// <summary>
		/// Данный метод позволяет определить цепочку инициаторов исключений. 
		/// </summary>
		/// <param name="exception"> Исключение. </param>
		/// <returns> Список исключений. </returns>
		public static List<Exception> GetExceptionChain(this Exception exception)
		{
			// Outermost exception first. A null exception gives an empty list.
			List<Exception> chain = new List<Exception>();

			List<Exception> result;

			if (exception == null)
			{
				result = chain;
			}
			else
			{
				chain.Add(exception);
				chain.AddRange(exception.InnerException.GetExceptionChain());
				result = chain;
			}

			return result;
		}
	}
}
