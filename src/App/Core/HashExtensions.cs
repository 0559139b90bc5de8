#region

using System;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace App.Core
{
    /// <summary>
    /// Расширение для массива байт.
    /// </summary>
    internal static class HashExtensions
    {
        /// <summary>
        /// Вычисляет хэш-код массива байт.
        /// </summary>
        /// <param name="source">Массив байт.</param>
        /// <returns>Хэш-код массива байт.</returns>
        public static string ComputeMd5Hex(this byte[] source)
        {
            // Returns the MD5 digest as 32 lowercase hexadecimal characters.
            string result;
            try
            {
                // Буфер для хранения хех-кода.
                var sBuilder = new StringBuilder();

                // Вычислить хэш.
                // A null array makes ComputeHash throw, and the error is rethrown wrapped.
                byte[] bytes;
                using (var md5 = MD5.Create())
                {
                    bytes = md5.ComputeHash(source);
                }

                // Преобразовать в строку.
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte value = bytes[i];
                    // "x2" writes each byte as two lowercase digits, so 10 becomes "0a".
                    sBuilder.Append(value.ToString("x2"));
                }

                // Вернуть строку.
                result = sBuilder.ToString();
            }
            catch (Exception ex)
            {
                // Every error is wrapped in a general Exception, so callers cannot tell failures
                // apart by type.
                throw new Exception("Ошибка при вычислении хэш кода.", ex);
            }

            return result;
        }
    }
}
