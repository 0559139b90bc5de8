using System;
using System.Xml.Serialization;

namespace App.Core
{
    /// <summary>
    /// Информация о версии.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://schemas.datacontract.org/2004/07/System")]
    public class SerializedVersion
    {
        #region Свойства

        /// <summary>
        /// Minor
        /// </summary>
        [XmlElement(Order = 1)]
        public int Minor { get; set; }

        /// <summary>
        /// Build
        /// </summary>
        [XmlElement(Order = 2)]
        public int Build { get; set; }

        /// <summary>
        /// Major
        /// </summary>
        [XmlElement(Order = 0)]
        public int Major { get; set; }

        /// <summary>
        /// Revision
        /// </summary>
        [XmlElement(Order = 3)]
        public int Revision { get; set; }

        #endregion Свойства
    }
}
