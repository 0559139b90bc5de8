namespace App.Core
{
    /// <summary>
    /// Константы.
    /// </summary>
    internal static class UpdateConstants
    {
        /// <summary>
        /// Длина буфера чтения/записи.
        /// </summary>
        public static readonly int DefaultBufferSize = 4194304;

        /// <summary>
        /// This field is not readonly, unlike the others here, so any code can change the value for
        /// the whole process.
        /// </summary>
        public static float DefaultScale = 1.1f;

        /// <summary>
        /// Файл истории обновлений.
        /// </summary>
        public static readonly string HistoryFileName = "~history.txt";
    }
}
