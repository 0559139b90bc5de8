#region

using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace App.Core
{
    /// <summary>
    /// Методы расширения.
    /// </summary>
    internal static class StringExtensions
    {
        #region Методы

        #region Расширения типа String

        /// <summary>
        /// Осуществляет вывод строки в блокнот.
        /// </summary>
        /// <param name="text">Строка.</param>
        /// <returns>Путь к временному файлу, открытому в блокноте.</returns>
        public static string OpenInNotepad(this string text)
        {
            string result;
            try
            {
                // Получить временный файл для сохранения строки.
                string tempFile = Path.GetTempFileName();
                // The temporary file is never deleted here; its path is returned so the caller can
                // deal with it.
                File.WriteAllText(tempFile, text);

                // Сформировать имя файла во временной папке.
                string tempFileString = string.Format("\"{0}\"", tempFile);

                // Открыть текст в блокноте.
                var processStartInfo = new ProcessStartInfo("notepad.exe", tempFileString);
                // Does not wait for Notepad to close; the file may be read after this method
                // returns.
                Process.Start(processStartInfo);

                // Returns right after starting the editor.
                result = tempFile;
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при открытии текста в блокноте.", ex);
            }

            return result;
        }

        /// <summary>
        /// Осуществляет вывод строки в указанный текстовый редактор.
        /// </summary>
        /// <param name="text">Строка.</param>
        /// <param name="editor">Путь к исполняемому файлу текстового редактора.</param>
        /// <returns>Путь к временному файлу, открытому в редакторе.</returns>
        public static string OpenInEditor(this string text, string editor)
        {
            string result;
            try
            {
                // Получить временный файл для сохранения строки.
                string tempFile = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
                // GetTempFileName already returns a full path, so Combine returns it as is and the
                // file is created and then written.
                File.WriteAllText(tempFile, text);

                // Сформировать имя файла во временной папке.
                string tempFileString = string.Format("\"{0}\"", tempFile);

                // Открыть текст в редакторе.
                var processStartInfo = new ProcessStartInfo(editor, tempFileString);
                // A bad editor path makes Start throw, and the error is rethrown wrapped.
                Process.Start(processStartInfo);

                result = tempFile;
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при открытии текста в редакторе.", ex);
            }

            return result;
        }

        /// <summary>
        /// Вычисляет хэшкод строки.
        /// </summary>
        /// <param name="text">Строка.</param>
        /// <returns>Хэш-код строки.</returns>
        public static string ComputeMd5Hash(this string text)
        {
            // Буфер для хранения хех-кода.
            var sBuilder = new StringBuilder();

            // Вычислить хэш.
            // The text is hashed as UTF-8, which gives ASCII text the same bytes as ASCII does;
            // a null text throws.
            Encoding enc = new UTF8Encoding();
            byte[] bytes;
            using (var md5 = MD5.Create())
            {
                bytes = md5.ComputeHash(enc.GetBytes(text));
            }

            // Преобразовать в строку.
            for (int i = 0; i < bytes.Length; i++)
            {
                byte value = bytes[i];
                // "x2" gives two lowercase digits per byte, 32 characters in total.
                sBuilder.Append(value.ToString("x2"));
            }

            // Вернуть строку.
            return sBuilder.ToString();
        }

        #endregion

        #region String

        /// <summary>
        /// <para>Выполняет форматирование строки, аналогично <see cref="string.Format(string, object[])"/>,
        /// но в случае если строка null, пуста или состоит из пробелов, вернет string.Empty.</para>
        /// </summary>
        /// <param name="format">Строка для форматирования.</param>
        /// <param name="args">Параметры для вывода.</param>
        /// <returns>Форматированная строка или string.Empty в случае пустой строки.</returns>
        public static string FormatIfNotEmpty(this string format, params object[] args)
        {
            string result;

            // Blank format strings skip formatting, so "   " gives an empty string instead of the
            // spaces; a format that does not match args still throws.
            if (format.IsBlank())
                result = string.Empty;
            else
                result = string.Format(format, args);

            return result;
        }

        /// <summary>
        /// Проверяет пуста строка или нет с учетом null строки.
        /// </summary>
        /// <param name="value">Строка.</param>
        /// <returns>true, если строка пуста. Иначе false.</returns>
        public static bool IsEmptyString(this string value)
        {
            // Spaces do not count as empty here; IsBlank treats them as empty.
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Проверяет пуста строка или нет с учетом null.
        /// </summary>
        /// <param name="value">Строка.</param>
        /// <returns>true, если строка пуста. Иначе false.</returns>
        public static bool IsBlank(this string value)
        {
            bool result;

            // Строка пуста.
            if (string.IsNullOrEmpty(value))
            {
                result = true;
            } // Строка содержит только символы пробелов или является пустой строкой.
            else
            {
                // Whitespace alone counts as blank, for example "  \t" gives true.
                result = string.IsNullOrEmpty(value.Trim());
            }

            return result;
        }

        #endregion

        #endregion
    }
}
