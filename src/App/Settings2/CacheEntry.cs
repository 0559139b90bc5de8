using System;

namespace App.Settings2
{
    /// <summary>
    /// Server record of a cached file; Attributes and Version are kept as strings and parsed when
    /// mapped to UpdateEntity.
    /// </summary>
    [System.Serializable]
    internal class CacheEntry
    {
        private string fileName;
        private string version;
        private string checksum;
        private string attributes;
        private long size;
        private DateTime cachedAt;

        public string FileName
        {
            get
            {
                string d = fileName;
                return (d);
            }
            set
            {
                fileName = value;
            }
        }

        public string Version
        {
            get
            {
                string d = version;
                return (d);
            }
            set
            {
                version = value;
            }
        }

        public string Checksum
        {
            get
            {
                string d = checksum;
                return (d);
            }
            set
            {
                checksum = value;
            }
        }

        public string Attributes
        {
            get
            {
                string d = attributes;
                return (d);
            }
            set
            {
                attributes = value;
            }
        }

        public long Size
        {
            get
            {
                long d = size;
                return (d);
            }
            set
            {
                size = value;
            }
        }

        public DateTime CachedAt
        {
            get
            {
                DateTime d = cachedAt;
                return (d);
            }
            set
            {
                cachedAt = value;
            }
        }
    }
}
