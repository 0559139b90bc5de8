using System;
using System.Xml.Serialization;

namespace App.Core
{
    /// <summary>
    /// Сведения о файле обновления.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common")]
    public class FileDescriptor
    {
        #region Свойства

        /// <summary>
        /// Атрибуты
        /// </summary>
        [XmlElement("<Attributes>k__BackingField", Order = 0)]
        public FileAttributeFlags Attributes { get; set; }

        /// <summary>
        /// Контрольная сумма
        /// </summary>
        [XmlElement("<Checksum>k__BackingField", Order = 1, IsNullable = true)]
        public string Checksum { get; set; }

        /// <summary>
        /// Существует
        /// </summary>
        [XmlElement("<Exists>k__BackingField", Order = 2)]
        public bool Exists { get; set; }

        /// <summary>
        /// Каталог
        /// </summary>
        [XmlElement("<IsDirectory>k__BackingField", Order = 3)]
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Внешний
        /// </summary>
        [XmlElement("<IsExternal>k__BackingField", Order = 4)]
        public bool IsExternal { get; set; }

        /// <summary>
        /// Файл
        /// </summary>
        [XmlElement("<IsFile>k__BackingField", Order = 5)]
        public bool IsFile { get; set; }

        /// <summary>
        /// Последняя запись
        /// </summary>
        [XmlElement("<LastWriteTime>k__BackingField", Order = 6)]
        public DateTime LastWriteTime { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [XmlElement("<RelativeName>k__BackingField", Order = 7, IsNullable = true)]
        public string RelativeName { get; set; }

        /// <summary>
        /// Размер
        /// </summary>
        [XmlElement("<Size>k__BackingField", Order = 8)]
        public long Size { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        [XmlElement("<Version>k__BackingField", Order = 9, IsNullable = true)]
        public SerializedVersion Version { get; set; }

        #endregion Свойства
    }
}
