using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace App.Core
{
    /// <summary>
    /// Расширяющий класс для работы с делегатами .NET Framework.
    /// </summary>
    static class DelegateExtensions
    {
        /// <summary>
        /// Метод безопасного вызова событий в многопоточных окружениях.
        /// </summary>
        public static void InvokeSafely(this Delegate func, object sender, EventArgs args)
        {
            // With no sync control, the delegate is invoked on the calling thread.
            func.InvokeSafely(null, sender, args);
        }
        /// <summary>
        /// Метод безопасного вызова событий в многопоточных окружениях с
        /// возможностью указания синхронизирующего контрола.
        /// </summary>
        public static void InvokeSafely(this Delegate func, Control sync, object sender, EventArgs args)
        {
            if (func == null) { return; }
            if (sync != null)
            {
                if (sync.InvokeRequired)
                {
                    // Control.Invoke blocks until the UI thread has run the delegate, so a UI
                    // thread that is itself waiting on this caller deadlocks.
                    sync.Invoke(func, new object[] { sender, args });
                }
                else
                {
                    // Every subscriber runs, and an exception comes back as it was thrown.
                    InvokeAll(func, sender, args);
                }
            }
            else
            {
                // без синхронизирующего контрола вызываем делегат напрямую
                InvokeAll(func, sender, args);
            }
        }

        static void InvokeAll(Delegate func, object sender, EventArgs args)
        {
            try
            {
                func.DynamicInvoke(sender, args);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }

    /// <summary>
    /// Класс-конвертер для отображения в свойствах количества элементов
    /// в списке.
    /// </summary>
    class CountTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(System.String);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Throws InvalidCastException if value is not a ConfigElementCollection, and ignores
            // destinationType and culture.
            return string.Format("( Всего: {0} )", ((ConfigElementCollection)value).Count);
        }
    }

    /// <summary>
    /// Расширения для работы с файлами и каталогами.
    /// </summary>
    static class FileExtensions
    {
        /// <summary>
        /// Безопасное создание файла, включая создание необходимого
        /// количества каталогов.
        /// </summary>
        public static void CreateFileWithDirectory(this FileInfo fileInfo)
        {
            // ищем каталог, в который должен быть помещен файл
            // если его нет, создаём его
            if (!fileInfo.Directory.Exists) { fileInfo.Directory.Create(); }
            // создаём файл
            using (FileStream fs = fileInfo.Create()) { }
        }
        /// <summary>
        /// Безопасное перемещение файла, включая создание необходимого
        /// количества каталогов.
        /// </summary>
        public static void MoveFileWithDirectory(this FileInfo fileInfo, string destFileName)
        {
            // The do/while(false) runs the body exactly once.
            do
            {
                FileInfo newFileInfo = new FileInfo(destFileName);
                // ищем каталог, в который должен быть помещен файл
                // если его нет, создаём его
                if (!newFileInfo.Directory.Exists) { newFileInfo.Directory.Create(); }
                // перемещаем файл
                fileInfo.MoveTo(destFileName);
            }
            while(false);
        }
        /// <summary>
        /// Возвращает контрольную сумму файла.
        /// </summary>
        public static string ComputeMd5Hex(this FileInfo fileInfo)
        {
            string reval;
            using (FileStream fsSource = fileInfo.OpenRead())
            {
                StringBuilder sb = new StringBuilder();

                // Create an MD5 instance to compute the value from the file's bytes.
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(fsSource);

                    // Append everything computed together into the stringbuilder
                    foreach (byte b in hash)
                    {
                        // "x2" writes each byte as two lowercase hex digits, so the result is
                        // always 32 characters.
                        sb.Append(b.ToString("x2"));
                    }
                }
                reval = sb.ToString();
            }

            return reval;
        }
        /// <summary>
        /// Возвращает контрольную сумму потока.
        /// </summary>
        public static string ComputeStreamMd5Hex(this Stream stream, bool closeStream)
        {
            string reval;
            try
            {
                StringBuilder sb = new StringBuilder();

                // Create an MD5 instance to compute the value from the file's bytes.
                using (MD5 md5 = MD5.Create())
                {
                    // The hash starts at the stream's current position, not at its start.
                    byte[] hash = md5.ComputeHash(stream);

                    // Append everything computed together into the stringbuilder
                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                }
                reval = sb.ToString();
            }
            finally
            {
                // The stream is closed even when hashing throws, but only if the caller asked for
                // it.
                if (closeStream) { stream.Close(); }
            }

            return reval;
        }
        /// <summary>
        /// Открывает файл в редакторе notepad.
        /// </summary>
        public static void OpenInNotepad(this System.IO.FileInfo fileInfo)
        {
            try
            {
                // Quotes keep paths with spaces as a single argument.
                string fileArgs = string.Format("\"{0}\"", fileInfo.FullName);
                ProcessStartInfo notepad = new ProcessStartInfo("notepad.exe", fileArgs);
                Process.Start(notepad);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при открытии файла в редакторе.", ex);
            }
        }
    }
}
