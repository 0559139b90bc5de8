/*
 * Serializable record of one cached file: its name, version text, checksum, attribute text, byte
 * size and the time it was cached. The values sit in plain fields behind get/set properties that
 * do no checking.
 */
using System;

namespace App.Settings2
{
    [System.Serializable]
    internal class CacheEntry
    {
        private string fileName;
        /// <summary>
        /// Kept as text. Mapping to an update entity turns null or empty into no version and parses
        /// anything else with System.Version, which throws on malformed text.
        /// </summary>
        private string version;
        private string checksum;
        /// <summary>
        /// Holds FileAttributes member names as text, which mapping parses with Enum.Parse, so null
        /// or an unknown name makes that mapping throw.
        /// </summary>
        private string attributes;
        private long size;
        /// <summary>
        /// Becomes the entity's last-modified time when mapped.
        /// </summary>
        private DateTime cachedAt;

        public string FileName
        {
            get
            {
                return fileName;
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
                return version;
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
                return checksum;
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
                return attributes;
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
                return size;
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
                return cachedAt;
            }
            set
            {
                cachedAt = value;
            }
        }
    }
}
