/*
 * Captures one file or directory of an update from disk: its kind, size, attributes, last write
 * time, file version and, for files, a checksum. Setting BaseDir rewrites the display name as a
 * path relative to that base, except for external entities. Equals and GetHashCode match entities
 * by name with checksum, or by time and size, and ToString shows the display name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace App.Core
{
	[Serializable]
	public class UpdateEntity
	{
		private string fileName;

		/// <summary>
		/// Excluded from both binary and XML serialization, so it is null after deserialization,
		/// and the BaseDir getter then reports an empty string.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		private string baseDir = null;

		[NonSerialized]
		[XmlIgnore]
		private string fullPath = null;

		/// <summary>
		/// When true, BaseDir refuses a non-empty value, and Equals matches this entity against a
		/// non-external one by display name instead of by file name or full path.
		/// </summary>
		private bool isExternal = false;

		private string displayName = null;

		private bool isFile = false;

		private bool isDirectory = false;

		private Version version = null;

		private string checksum = null;

		private FileAttributes attributes;

		private long size = 0;

		/// <summary>
		/// Set only by the path constructor; Equals treats any entity where this is false as
		/// different from everything but itself.
		/// </summary>
		private bool isLoaded = false;

		private DateTime lastModified;

		public UpdateEntity()
		{
			this.baseDir = string.Empty;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public UpdateEntity(string path) : this(path, true)
		{
		}

		/// <summary>
		/// Throws when the path names neither an existing file nor an existing directory. Passing
		/// false for computeChecksum skips reading the whole file, and Equals then falls back on
		/// size and last write time.
		/// </summary>
		public UpdateEntity(string path, bool computeChecksum) : this()
		{
			if (File.Exists(path) || Directory.Exists(path))
			{
				FileSystemInfo info;

				if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					info = new DirectoryInfo(path);
					this.SetIsDirectory(true);

					// A directory's size is the total length of every file beneath it, in all
					// subdirectories.
					this.SetSize(((DirectoryInfo)info).GetFiles("*.*", SearchOption.AllDirectories).Sum(x => GetFileLength(x)));
				}
				else
				{
					info = new FileInfo(path);
					this.SetIsFile(true);

					this.SetSize(((FileInfo)info).Length);
					// A file with no version resource, or with a version string that Version
					// cannot parse, leaves the version null instead of failing construction.
					try
					{
						FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(path);
						this.SetVersion(new Version(versionInfo.FileVersion));
					}
					catch
					{
					}
				}
				// FullPath must be set before ComputeChecksum, which opens the file by that path.
				this.FullPath = info.FullName;
				this.SetIsLoaded(true);

				this.fileName = info.Name;
				this.SetAttributes(info.Attributes);
				// Starts as the bare name; assigning BaseDir later replaces it with the relative
				// path.
				this.SetDisplayName(info.Name);
				this.SetLastModified(info.LastWriteTime);

				if (this.GetIsFile() && computeChecksum)
				{
					this.ComputeChecksum();
				}
			}
			else
			{
				throw new Exception("Сущность (файл или каталог) не существует.");
			}
		}

		/// <summary>
		/// IsExternal Property. 
		/// </summary>
		public bool GetIsExternal()
		{
			return isExternal;
		}

		/// <summary>
		/// IsExternal Property. 
		/// </summary>
		public void SetIsExternal(bool value)
		{
			isExternal = value;
		}

		public string GetDisplayName()
		{
			return displayName;
		}

		public void SetDisplayName(string value)
		{
			displayName = value;
		}

		public bool GetIsFile()
		{
			return isFile;
		}

		public void SetIsFile(bool value)
		{
			isFile = value;
		}

		public bool GetIsDirectory()
		{
			return isDirectory;
		}

		public void SetIsDirectory(bool value)
		{
			isDirectory = value;
		}

		[XmlIgnore]
		public string BaseDir
		{
			get 
			{
				return baseDir ?? "";
			}
			set 
			{
				// Assigning a value equal to the current one, ignoring case, changes nothing, so
				// the display name is not recomputed.
				if (!string.Equals(baseDir, value, StringComparison.CurrentCultureIgnoreCase))
				{
					if (this.GetIsExternal() && !string.IsNullOrEmpty(value))
					{
						throw new Exception("Установка свойства BaseDir для сущности обновления, у которой IsExternal = true, невозможно.");
					}

					baseDir = value;

					if (!string.IsNullOrEmpty(baseDir))
					{
						if (this.GetIsFile())
						{
							// For example, FullPath C:\App\bin\x.dll with BaseDir C:\App leaves
							// \bin\x.dll, shown as bin\x.dll. This prefix test is case-sensitive,
							// so a base that differs only in case keeps the old display name.
							if (FullPath.StartsWith(value))
							{
								string relativeFile = FullPath.Remove(0, value.Length);
								this.SetDisplayName(relativeFile.TrimStart('\\'));
							}
						}
						else if (this.GetIsDirectory())
						{
							// A directory that is the base itself keeps its own name as its
							// display name.
							if (!FullPath.Equals(value, StringComparison.CurrentCultureIgnoreCase))
							{
								if (FullPath.StartsWith(value))
								{
									string relativeDir = FullPath.Remove(0, value.Length);
									this.SetDisplayName(relativeDir.TrimStart('\\'));
								}
							}
						}
					}
				}
			}
		}

		public Version GetVersion()
		{
			return version;
		}

		public void SetVersion(Version value)
		{
			version = value;
		}

		public string GetChecksum()
		{
			return checksum;
		}

		public void SetChecksum(string value)
		{
			checksum = value;
		}

		[XmlIgnore]
		public string FullPath
		{
			get 
			{
				return fullPath ?? "";
			}
			set 
			{
				fullPath = value;
			}
		}

		public FileAttributes GetAttributes()
		{
			return attributes;
		}

		public void SetAttributes(FileAttributes value)
		{
			attributes = value;
		}

		public long GetSize()
		{
			return size;
		}

		public void SetSize(long value)
		{
			size = value;
		}

		public bool GetIsLoaded()
		{
			return isLoaded;
		}

		public void SetIsLoaded(bool value)
		{
			isLoaded = value;
		}

		public DateTime GetLastModified()
		{
			return lastModified;
		}

		public void SetLastModified(DateTime value)
		{
			lastModified = value;
		}

		public void ComputeChecksum()
		{
			try
			{
				// The checksum is the hex string that FileExtensions.ComputeMd5Hex returns for the
				// file at FullPath; any failure is rethrown with the path in the message.
				this.SetChecksum(FileExtensions.ComputeMd5Hex(new FileInfo(FullPath)));
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Ошибка при вычислении контрольной суммы файла \"{0}\".", FullPath), ex);
			}
		}

		/// <summary>
		/// Equals Method. 
		/// </summary>
		public override bool Equals(object obj)
		{
			UpdateEntity other;
			string message;
			bool result;

			if (obj == null)
			{
				result = false;
			}
			else
			{
				if (!(obj is UpdateEntity))
				{
					result = false;
				}
				else
				{
					// Object.Equals here is reference equality, so an entity always equals itself,
					// even when unloaded.
					if (base.Equals(obj))
					{
						result = true;
					}
					else
					{
						other = (UpdateEntity)obj;

						if (this.GetIsLoaded())
						{
							if (other.GetIsLoaded())
							{
								try
								{
									if (this.GetIsFile())
									{
										if (other.GetIsFile())
										{
											// When both sides are external, or neither is, files
											// match by bare file name; otherwise they match by
											// display name, which after BaseDir is the relative
											// path. In both cases matching checksums decide when
											// both sides have one; otherwise equal last write time
											// and size decide.
											if ((this.GetIsExternal() && other.GetIsExternal()) ||
												(!this.GetIsExternal() && !other.GetIsExternal()))
											{
												if (fileName.Equals(other.fileName, StringComparison.CurrentCultureIgnoreCase))
												{
													if (!string.IsNullOrEmpty(this.GetChecksum()) && !string.IsNullOrEmpty(other.GetChecksum()))
													{
														result = this.GetChecksum().Equals(other.GetChecksum(), StringComparison.InvariantCultureIgnoreCase);
													}
													else
													{
														result = this.GetLastModified() == other.GetLastModified() && this.GetSize() == other.GetSize();
													}
												}
												else
												{
													result = false;
												}
											}
											else
											{
												if (this.GetDisplayName().Equals(other.GetDisplayName(), StringComparison.CurrentCultureIgnoreCase))
												{
													if (!string.IsNullOrEmpty(this.GetChecksum()) && !string.IsNullOrEmpty(other.GetChecksum()))
													{
														result = this.GetChecksum().Equals(other.GetChecksum(), StringComparison.InvariantCultureIgnoreCase);
													}
													else
													{
														result = this.GetLastModified() == other.GetLastModified() && this.GetSize() == other.GetSize();
													}
												}
												else
												{
													result = false;
												}
											}
										}
										else
										{
											result = false;
										}
									}
									else if (this.GetIsDirectory())
									{
										if (other.GetIsDirectory())
										{
											if ((this.GetIsExternal() && other.GetIsExternal()) ||
												(!this.GetIsExternal() && !other.GetIsExternal()))
											{
												// Directories of the same kind match by full path,
												// ignoring case; mixed kinds match by display name.
												result = FullPath.Equals(other.FullPath, StringComparison.CurrentCultureIgnoreCase);
											}
											else
											{
												result = this.GetDisplayName().Equals(other.GetDisplayName(), StringComparison.CurrentCultureIgnoreCase);
											}
										}
										else
										{
											result = false;
										}
									}
									else
									{
										result = false;
									}
								}
								catch (Exception ex)
								{
									// Any exception while comparing is rethrown as
									// InvalidOperationException naming both entities through
									// ToString.
									message = string.Format("Ошибка сравнения сущностей обновления: \"{0}\" и \"{1}\"", this, other);
									throw new InvalidOperationException(message, ex);
								}
							}
							else
							{
								result = false;
							}
						}
						else
						{
							result = false;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// GetHashCode Method. 
		/// </summary>
		public override int GetHashCode()
		{
			int hash;

			try
			{
				if (this.GetIsFile())
				{
					if (!string.IsNullOrEmpty(this.GetChecksum()))
					{
						// Files hash the lower-cased display name with the checksum, or with the
						// last write ticks and size when there is no checksum; directories hash
						// only the display name.
						hash = (this.GetDisplayName() + "_" + this.GetChecksum()).ToLower().GetHashCode();
					}
					else
					{
						hash = (this.GetDisplayName() + "_" + this.GetLastModified().Ticks + "_" + this.GetSize()).ToLower().GetHashCode();
					}
				}
				else
				{
					hash = (this.GetDisplayName() ?? "").ToLower().GetHashCode();
				}
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(string.Format("Ошибка при выполнении GetHashCode() для \"{0}\".", this), ex);
			}
			return hash;
		}

		/// <summary>
		/// ToString Method. 
		/// </summary>
		public override string ToString()
		{
			return this.GetDisplayName();
		}

		/// <summary>
		/// Used by the directory size sum in the constructor.
		/// </summary>
		private static long GetFileLength(FileInfo file)
		{
			return file.Length;
		}
	}
}
