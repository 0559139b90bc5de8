using System;
using App.Core;

namespace App.Settings2
{
    /// <summary>
    /// Extension methods turning server records into application objects; each returns null for
    /// null input instead of throwing.
    /// </summary>
    internal static class PackageMappings
    {
        public static AppVersionEntry ToUpdateInfo(this ServiceInfo d)
        {
            AppVersionEntry e;

            if (d == null)
            {
                return (null);
            }

            e = new AppVersionEntry();

            e.Name = d.ServiceName;
            e.Version = d.ServiceVersion;

            return (e);
        }

        /// <summary>
        /// Plain numeric cast, so the flag values must match System.IO.FileAttributes bit for bit.
        /// </summary>
        public static System.IO.FileAttributes ToFileAttributes(this FileAttributeFlags d)
        {
            System.IO.FileAttributes e = ((System.IO.FileAttributes)d);
            return (e);
        }

        /// <summary>
        /// Fields are rotated: Minor becomes Major, Build becomes Minor, Major becomes Build,
        /// Revision stays. Example: Major 3, Minor 1, Build 2, Revision 4 gives 1.2.3.4. A negative
        /// Major gives a two-part version and drops the revision.
        /// </summary>
        public static System.Version ToVersion(this SerializedVersion d)
        {
            System.Version e;

            if (d == null)
            {
                return (null);
            }

            if (d.Revision < 0)
            {
                if (d.Major < 0)
                {
                    e = new System.Version(d.Minor, d.Build);
                }
                else
                {
                    e = new System.Version(d.Minor, d.Build, d.Major);
                }
            }
            else
            {
                if (d.Major < 0)
                {
                    e = new System.Version(d.Minor, d.Build);
                }
                else
                {
                    e = new System.Version(d.Minor, d.Build, d.Major, d.Revision);
                }
            }

            return (e);
        }

        public static SerializedVersion ToVersionInfo(this System.Version d)
        {
            if (d == null)
            {
                return (null);
            }

            return (new SerializedVersion()
            {
                Major = d.Build,
                Minor = d.Major,
                Build = d.Minor,
                Revision = d.Revision
            });
        }

        public static UpdateEntity ToPackageInfo(this App.Core.FileDescriptor d)
        {
            UpdateEntity e;

            if (d == null)
            {
                return (null);
            }

            e = new UpdateEntity();

            e.SetAttributes(d.Attributes.ToFileAttributes());
            e.SetChecksum(d.Checksum);
            e.SetIsLoaded(d.Exists);
            e.SetIsDirectory(d.IsDirectory);
            e.SetIsExternal(d.IsExternal);
            e.SetIsFile(d.IsFile);
            e.SetLastModified(d.LastWriteTime);
            e.SetDisplayName(d.RelativeName);
            e.SetSize(d.Size);
            e.SetVersion(d.Version.ToVersion());

            return (e);
        }

        public static UpdateEntity ToPackageInfo(this CacheEntry d)
        {
            UpdateEntity e;

            if (d == null)
            {
                return (null);
            }

            e = new UpdateEntity();

            // Enum.Parse throws on null or unknown names; comma-separated names such as "ReadOnly,
            // Hidden" combine flags.
            e.SetAttributes(((System.IO.FileAttributes)(System.Enum.Parse(typeof(System.IO.FileAttributes), d.Attributes))));
            e.SetChecksum(d.Checksum);
            // Cache entries are always treated as present, external, plain files.
            e.SetIsLoaded(true);
            e.SetIsDirectory(false);
            e.SetIsExternal(true);
            e.SetIsFile(true);
            e.SetLastModified(d.CachedAt);
            e.SetDisplayName(d.FileName);
            e.SetSize(d.Size);
            // Empty or null gives no version; a malformed string throws from the Version
            // constructor.
            e.SetVersion(string.IsNullOrEmpty(d.Version) ? null : new Version(d.Version));

            return (e);
        }

        public static UpdateHistory ToPackageFile(this FileDataPayload d)
        {
            UpdateHistory e;

            if (d == null)
            {
                return (null);
            }

            e = new UpdateHistory();

            e.SetContentBytes(d.FileContent);
            e.SetPath(d.FileName);
            e.SetDisplayName(d.Text);

            return (e);
        }

        public static UpdatePackage ToFileData(this PackedFileContent d)
        {
            UpdatePackage e;

            if (d == null)
            {
                return (null);
            }

            e = new UpdatePackage();

            e.SetData(d.Content);
            e.SetEntity(d.Info.ToPackageInfo());
            e.SetIsZipped(d.Zipped);

            return (e);
        }

        public static SystemInfo ToPackageSummary(this ClientInfo d)
        {
            SystemInfo f;

            if (d == null)
            {
                return (null);
            }

            f = new SystemInfo()
            {
                FrameworkVersion = d.GetVersion().ToVersionInfo(),
                MachineName = d.GetMachineName(),
                OsVersion = d.GetOsVersion(),
                ProcessId = d.GetProcessId(),
                ProcessName = d.GetModuleName(),
                UserDomainName = d.GetUserDomain(),
                UserName = d.GetUserName()
            };

            return f;
        }
    }
}
