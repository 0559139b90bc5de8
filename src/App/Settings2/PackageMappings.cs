/*
 * Extension methods that convert service-side data objects into the client's update types and
 * translate version numbers between System.Version and a serialized four-field form. Each
 * converter returns null for a null source. As a result, a null nested value, such as a
 * descriptor's Version, yields null rather than an exception.
 */
using System;
using App.Core;

namespace App.Settings2
{
    internal static class PackageMappings
    {
        /// <summary>
        /// Copies only the service name and version.
        /// </summary>
        public static AppVersionEntry ToAppVersionEntry(this ServiceInfo source)
        {
            AppVersionEntry result;

            if (source == null)
            {
                return (null);
            }

            result = new AppVersionEntry();

            result.Name = source.ServiceName;
            result.Version = source.ServiceVersion;

            return (result);
        }

        /// <summary>
        /// A plain cast that keeps the numeric flag value, so each flag bit carries over to the
        /// same bit of System.IO.FileAttributes.
        /// </summary>
        public static System.IO.FileAttributes ToFileAttributes(this FileAttributeFlags source)
        {
            return ((System.IO.FileAttributes)source);
        }

        /// <summary>
        /// The serialized fields sit shifted: Minor becomes System.Version's major, Build its
        /// minor, Major its build and Revision its revision. Example: Major 3, Minor 1, Build 2,
        /// Revision 4 gives 1.2.3.4.
        /// </summary>
        public static System.Version ToVersion(this SerializedVersion source)
        {
            System.Version result;

            if (source == null)
            {
                return (null);
            }

            // A negative serialized Major drops the result to two parts whatever the revision;
            // otherwise a negative Revision gives three parts. Minor and Build must be
            // non-negative, or the System.Version constructor throws.
            if (source.Revision < 0)
            {
                if (source.Major < 0)
                {
                    result = new System.Version(source.Minor, source.Build);
                }
                else
                {
                    result = new System.Version(source.Minor, source.Build, source.Major);
                }
            }
            else
            {
                if (source.Major < 0)
                {
                    result = new System.Version(source.Minor, source.Build);
                }
                else
                {
                    result = new System.Version(source.Minor, source.Build, source.Major, source.Revision);
                }
            }

            return (result);
        }

        public static SerializedVersion ToSerializedVersion(this System.Version source)
        {
            if (source == null)
            {
                return (null);
            }

            return (new SerializedVersion()
            {
                Major = source.Build,
                Minor = source.Major,
                Build = source.Minor,
                Revision = source.Revision
            });
        }

        public static UpdateEntity ToUpdateEntity(this App.Core.FileDescriptor source)
        {
            UpdateEntity result;

            if (source == null)
            {
                return (null);
            }

            result = new UpdateEntity();

            result.SetAttributes(source.Attributes.ToFileAttributes());
            result.SetChecksum(source.Checksum);
            result.SetIsLoaded(source.Exists);
            result.SetIsDirectory(source.IsDirectory);
            result.SetIsExternal(source.IsExternal);
            result.SetIsFile(source.IsFile);
            result.SetLastModified(source.LastWriteTime);
            result.SetDisplayName(source.RelativeName);
            result.SetSize(source.Size);
            result.SetVersion(source.Version.ToVersion());

            return (result);
        }

        /// <summary>
        /// A cache entry is always treated as a loaded, external, non-directory file, and its
        /// cached time stands in as the last-modified time.
        /// </summary>
        public static UpdateEntity ToUpdateEntity(this CacheEntry source)
        {
            UpdateEntity result;

            if (source == null)
            {
                return (null);
            }

            result = new UpdateEntity();

            // Enum.Parse accepts comma-separated names, so text such as "ReadOnly, Archive" yields
            // both flags; null or an unknown name throws.
            result.SetAttributes(((System.IO.FileAttributes)(System.Enum.Parse(typeof(System.IO.FileAttributes), source.Attributes))));
            result.SetChecksum(source.Checksum);
            result.SetIsLoaded(true);
            result.SetIsDirectory(false);
            result.SetIsExternal(true);
            result.SetIsFile(true);
            result.SetLastModified(source.CachedAt);
            result.SetDisplayName(source.FileName);
            result.SetSize(source.Size);
            // The Version constructor parses dotted text such as "2.0.1"; malformed text throws
            // rather than giving null.
            result.SetVersion(string.IsNullOrEmpty(source.Version) ? null : new Version(source.Version));

            return (result);
        }

        /// <summary>
        /// FileName becomes the history's path and Text its display name; the content bytes are set
        /// as given.
        /// </summary>
        public static UpdateHistory ToUpdateHistory(this FileDataPayload source)
        {
            UpdateHistory result;

            if (source == null)
            {
                return (null);
            }

            result = new UpdateHistory();

            result.SetContentBytes(source.FileContent);
            result.SetPath(source.FileName);
            result.SetDisplayName(source.Text);

            return (result);
        }

        public static UpdatePackage ToUpdatePackage(this PackedFileContent source)
        {
            UpdatePackage result;

            if (source == null)
            {
                return (null);
            }

            result = new UpdatePackage();

            result.SetData(source.Content);
            result.SetEntity(source.Info.ToUpdateEntity());
            result.SetIsZipped(source.Zipped);

            return (result);
        }

        /// <summary>
        /// Collects machine, OS, process and user details from the client info. The framework
        /// version is stored in the shifted serialized layout via ToSerializedVersion.
        /// </summary>
        public static SystemInfo ToSystemInfo(this ClientInfo source)
        {
            SystemInfo result;

            if (source == null)
            {
                return (null);
            }

            result = new SystemInfo()
            {
                FrameworkVersion = source.GetVersion().ToSerializedVersion(),
                MachineName = source.GetMachineName(),
                OsVersion = source.GetOsVersion(),
                ProcessId = source.GetProcessId(),
                ProcessName = source.GetModuleName(),
                UserDomainName = source.GetUserDomain(),
                UserName = source.GetUserName()
            };

            return result;
        }
    }
}
