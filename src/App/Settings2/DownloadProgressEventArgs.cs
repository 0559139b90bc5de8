/*
 * Serializable event data that reports how far a package download has got: the package name,
 * percent, bytes received, total and remaining bytes, and a completion flag, all stored as given
 * with no checks.
 */
using System;

namespace App.Settings2
{
    [Serializable()]
    public class DownloadProgressEventArgs : EventArgs
    {
        #region Fields
        private string packageName;
        private int percent;
        private long bytesReceived;
        private long totalBytes;
        private long bytesRemaining;
        private bool isCompleted;
        #endregion

        #region Constructors
        public DownloadProgressEventArgs()
        {
        }

        /// <summary>
        /// Sets every value except IsCompleted, which stays false. Percent and remaining bytes are
        /// taken as passed, not computed from the byte counts, so nothing ties them together: 250
        /// of 1000 bytes reads consistently only if the caller also passes 25 and 750.
        /// </summary>
        public DownloadProgressEventArgs(
            string packageName,
            long bytesReceived,
            long totalBytes,
            int percent,
            long bytesRemaining
            )
        {
            this.PackageName = packageName;
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
            this.Percent = percent;
            this.BytesRemaining = bytesRemaining;
        }
        #endregion

        #region Properties
        public string PackageName
        {
            get
            {
                return packageName;
            }
            set
            {
                packageName = value;
            }
        }

        public int Percent
        {
            get
            {
                return percent;
            }
            set
            {
                percent = value;
            }
        }

        public long BytesReceived
        {
            get
            {
                return bytesReceived;
            }
            set
            {
                bytesReceived = value;
            }
        }

        public long TotalBytes
        {
            get
            {
                return totalBytes;
            }
            set
            {
                totalBytes = value;
            }
        }

        public long BytesRemaining
        {
            get
            {
                return bytesRemaining;
            }
            set
            {
                bytesRemaining = value;
            }
        }

        /// <summary>
        /// Only this setter changes the flag; no constructor sets it.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return isCompleted;
            }
            set
            {
                isCompleted = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns only the inherited text, the type's full name, so none of the progress values
        /// appear in it.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
        #endregion
    }
}
