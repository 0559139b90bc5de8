using System;
using System.IO;
using System.Linq;
using App.Core;
using App.Settings2;

namespace App.Core
{
	/// <summary>
	/// Класс описывает путь к файлу или каталогу.
	/// </summary>
	[Serializable]
	internal class PathInfo
	{
		/// <summary>Поле для хранения "полного пути".</summary>
		private string path;
		/// <summary>Поле для хранения информации о существовании пути.</summary>
		private bool exists = false;
		/// <summary>Поле для хранения информации о существовании файла.</summary>
		private bool isFile = false;
		/// <summary>Поле для хранения информации о существовании каталога.</summary>
		private bool isDirectory = false;
		/// <summary>Поле для хранения информации о файле, доступен только на чтение.</summary>
		private FileInfo fileInfo = null;
		/// <summary>Поле для хранения информации о каталоге, доступен только на чтение.</summary>
		private DirectoryInfo directoryInfo = null;
		/// <summary>
		/// Size in bytes as of the last Refresh: the file length for a file, the total of all
		/// nested files for a directory, and 0 when the path does not exist.
		/// </summary>
		private long size = 0;

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		protected internal PathInfo()
		{
		}

		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="sPath">Полный путь.</param>
		public PathInfo(string sPath)
		{
			// Сохраняем переданный путь.
			this.SetPath (Path.Combine("", sPath));

			// Обновляем информацию о пути.
			this.Refresh ();
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="oFileInfo">Файл.</param>
		public PathInfo(FileInfo oFileInfo)
			: this(oFileInfo.FullName)
		{
		}
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="oDirInfo">Каталог.</param>
		public PathInfo(DirectoryInfo oDirInfo)
			: this(oDirInfo.FullName)
		{
		}


		/// <summary>
		/// Полный путь к файлу или каталогу.
		/// </summary>
		public string GetPath()
		{
			return this.path;
		}
		/// <summary>
		/// Полный путь к файлу или каталогу.
		/// </summary>
		protected internal void SetPath(string value)
		{
			this.path = value;
		}

		/// <summary>
		/// Имя файла/каталога.
		/// </summary>
		public string GetName()
		{
			// Path.GetFileName returns the last path segment, e.g. "C:\data\report.txt" gives
			// "report.txt". A path that ends with a separator gives an empty string.
			return Path.GetFileName(this.GetPath());
		}
		/// <summary>
		/// Существует ли файл или каталог.
		/// </summary>
		public bool GetExists()
		{
			return this.exists;
		}
		/// <summary>
		/// Существует ли файл или каталог.
		/// </summary>
		protected internal void SetExists(bool value)
		{
			this.exists = value;
		}
		/// <summary>
		/// Существует ли файл.
		/// </summary>
		public bool GetIsFile()
		{
			return this.isFile;
		}
		/// <summary>
		/// Существует ли файл.
		/// </summary>
		protected internal void SetIsFile(bool value)
		{
			this.isFile = value;
		}
		/// <summary>
		/// Существует ли каталог.
		/// </summary>
		public bool GetIsDirectory()
		{
			return this.isDirectory;
		}
		/// <summary>
		/// Существует ли каталог.
		/// </summary>
		protected internal void SetIsDirectory(bool value)
		{
			this.isDirectory = value;
		}
		/// <summary>
		/// Файл.
		/// </summary>
		public FileInfo GetFileInfo()
		{
			return this.fileInfo;
		}
		/// <summary>
		/// Файл.
		/// </summary>
		protected internal void SetFileInfo(FileInfo value)
		{
			this.fileInfo = value;
		}
		/// <summary>
		/// Каталог.
		/// </summary>
		public DirectoryInfo GetDirectoryInfo()
		{
			return this.directoryInfo;
		}
		/// <summary>
		/// Каталог.
		/// </summary>
		protected internal void SetDirectoryInfo(DirectoryInfo value)
		{
			this.directoryInfo = value;
		}
		/// <summary>
		/// Атрибуты.
		/// </summary>
		public System.IO.FileAttributes GetAttributes()
		{
			// This reads the FileInfo and DirectoryInfo cached by Refresh and does not query the
			// disk again. The file is checked before the directory because both are built from the
			// same path and only one of them can exist.
			if (this.GetFileInfo().Exists == true)
			{
				return this.GetFileInfo().Attributes;
			}
			else if (this.GetDirectoryInfo().Exists == true)
			{
				return this.GetDirectoryInfo().Attributes;
			}
			else
			{
				// When neither a file nor a directory exists, the result is FileAttributes with
				// value 0.
				return new FileAttributes();
			}
		}
		/// <summary>
		/// Атрибуты.
		/// </summary>
		public void SetAttributes(System.IO.FileAttributes value)
		{
			#region Проверка параметров
			// The guard uses the existence flag cached by Refresh. Changes on disk since then are
			// not seen here.
			if (this.GetExists() == false)
			{
				throw new Exception(String.Format(
					"Path not exist: \"{0}\".",
					this.GetPath()));
			}
			#endregion

			// The file is tried before the directory, in the same order as the getter.
			if (this.GetFileInfo().Exists == true)
			{
				this.GetFileInfo().Attributes = value;
			}
			else if (this.GetDirectoryInfo().Exists == true)
			{
				this.GetDirectoryInfo().Attributes = value;
			}
		}

		/// <summary>
		/// Время создания ("Creation Time") файла или каталога.
		/// </summary>
		public DateTime GetCreationTime()
		{
			// When nothing exists, DateTime.MinValue is returned instead of throwing. Callers can
			// test for that value to detect a missing path.
			if (this.GetFileInfo().Exists == true)
			{
				return this.GetFileInfo().CreationTime;
			}
			else if (this.GetDirectoryInfo().Exists == true)
			{
				return this.GetDirectoryInfo().CreationTime;
			}
			else
			{
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// Время создания ("Creation Time") файла или каталога.
		/// </summary>
		public void SetCreationTime(DateTime value)
		{
			#region Проверка параметров
			// The guard uses the cached existence flag, the same as SetAttributes.
			if (this.GetExists() == false)
			{
				throw new Exception(String.Format(
					"Path not exist: \"{0}\".",
					this.GetPath()));
			}
			#endregion

			if (this.GetFileInfo().Exists == true)
			{
				this.GetFileInfo().CreationTime = value;
			}
			else if (this.GetDirectoryInfo().Exists == true)
			{
				this.GetDirectoryInfo().CreationTime = value;
			}
		}
		/// <summary>
		/// Размер файла (в байтах).
		/// </summary>
		public long GetSize()
		{
			// This value is not recomputed here. Call Refresh to update it.
			return this.size;
		}
		/// <summary>
		/// Размер файла (в байтах).
		/// </summary>
		protected internal void SetSize(long value)
		{
			this.size = value;
		}

		/// <summary>
		/// Обновляет информацию о пути.
		/// </summary>
		public void Refresh()
		{
			#region Обновление информации
			// Информация о файле.
			this.SetFileInfo(new FileInfo(this.GetPath()));

			// Информация о каталоге.
			this.SetDirectoryInfo(new DirectoryInfo(this.GetPath()));

			// Определим, существует ли файл или каталог.
			// A path counts as existing if either a file or a directory is found there; the
			// values of an earlier refresh are cleared first.
			this.SetExists(this.GetFileInfo().Exists == true || this.GetDirectoryInfo().Exists == true);
			this.SetIsFile(false);
			this.SetIsDirectory(false);
			this.SetSize(0);

			// Определим, существует ли файл?
			if (this.GetFileInfo().Exists == true)
			{
				#region Значения свойств
				// For a file, the size is FileInfo.Length.
				this.SetIsFile(true);
				// Размер файла (в байтах).
				this.SetSize(this.GetFileInfo().Length);
				#endregion
			}
			// Определим, существует ли каталог?
			else if (this.GetDirectoryInfo().Exists == true)
			{
				#region Значения свойств
				this.SetIsDirectory(true);
				// For a directory, the size is the sum of all files in every subdirectory. For
				// example, files of 100 and 250 bytes in a subfolder give 350. The enumeration
				// throws if any subfolder cannot be read.
				this.SetSize(this.GetDirectoryInfo().GetFiles("*.*", SearchOption.AllDirectories).Sum(f => f.Length));
				#endregion
			}
			#endregion
		}
		/// <summary>
		/// Удаляет файл или каталог, на который ссылается текущий объект.
		/// </summary>
		public void Delete()
		{
			#region Проверка параметров
			// The cached flag gates the call. After that, both info objects are refreshed so the
			// delete decision uses the current disk state. A directory is deleted recursively with
			// all of its contents.
			if (this.GetExists() == false)
			{
				throw new Exception(String.Format(
					"Path not exist: \"{0}\".",
					this.GetPath()));
			}
			#endregion

			#region Удаление файла или каталога

			// Информация о файле.
			this.GetFileInfo().Refresh();
			// Информация о каталоге.
			this.GetDirectoryInfo().Refresh();

			// Проверим, существует ли указанный файл.
			if (this.GetFileInfo().Exists == true)
			{
				// Удаляем файл.
				this.GetFileInfo().Delete();
			}
			// Проверим, существует ли указанный каталог.
			else if (this.GetDirectoryInfo().Exists == true)
			{
				// Удаляем каталог.
				this.GetDirectoryInfo().Delete(true);
			}
			#endregion
		}

		/// <summary>
		/// Returns the same stored string as GetPath. The path is not normalized again.
		/// </summary>
		public string GetFullPath()
		{
			return this.GetPath();
		}

		/// <summary>
		/// The hash comes from the stored path string, ignoring case as Equals does.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.GetPath());
		}

		public override bool Equals(object obj)
		{
			// object.Equals here only short-circuits on the same reference.
			if (base.Equals(obj) == true)
			{
				return true;
			}
			else if (obj == null)
			{
				return false;
			}
			else if ((obj is PathInfo) == false)
			{
				return false;
			}

			PathInfo value = (PathInfo)obj;

			// Paths are compared as strings, ignoring case under the current culture. They are not
			// normalized, so "C:\a" and "C:\a\" are not equal.
			return this.GetPath().Equals(value.GetPath(), StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return this.GetPath();
		}
	}
	/// <summary>
	/// Property grid editor that lets the user pick a folder through FolderBrowserDialog.
	/// </summary>
	internal class FolderPathEditor : System.Drawing.Design.UITypeEditor
	{
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
										  System.IServiceProvider provider,
										   object value)
		{
			// Without a context or service provider, the value is passed through unchanged.
			if ((context != null
				) && (provider != null
				))
			{
				// Access the Property Browser's UI display service.
				System.Windows.Forms.Design.IWindowsFormsEditorService uiService =
					(System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(
					   typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));

				// The dialog is shown only when the host provides the Windows Forms editor
				// service.
				if (uiService != null
					)
				{
					System.Windows.Forms.FolderBrowserDialog
						  dlg = new System.Windows.Forms.FolderBrowserDialog();

					dlg.Description = "Выберите каталог:";
					// A value that is not a string throws InvalidCastException here.
					dlg.SelectedPath = ((string)value);

					// On Cancel, the original value is kept.
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK
						)
					{
						value = dlg.SelectedPath;
					}
					dlg.Dispose();
				}
			}
			// The base editor returns the value it receives, so this returns either the chosen
			// path or the original value.
			return base.EditValue(context, provider, value);
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
												   System.ComponentModel.ITypeDescriptorContext context)
		{
			if (context != null
				)
			{
				// Modal style makes the property grid show an ellipsis button that opens this
				// editor.
				return System.Drawing.Design.UITypeEditorEditStyle.Modal;
			}
			return base.GetEditStyle(context);
		}
	}
}
