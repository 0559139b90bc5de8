/*
 * Event arguments for one step of a file transfer. The constructor fixes the name, sizes, bytes
 * read and position, which are read-only afterwards, while a cancel flag remains settable by
 * handlers.
 */
namespace App.Settings2
{
  using System;

  [global::System.Serializable]
  internal class FileTransferEventArgs : EventArgs
  {
    /// <summary>
    /// This constructor is private, so every instance made outside this class goes through the full
    /// constructor.
    /// </summary>
    private FileTransferEventArgs()
      : base()
    {
    }

    public FileTransferEventArgs(String filePathName, Int64 fileSize, Int64 sourceSize, Int32 bytesRead, Int64 position)
    : base()
    {
      this.SetFileName(filePathName);
      this.SetFileSize(fileSize);
      // The sourceSize argument is stored as the total size, kept separate from the file size.
      this.SetTotalSize(sourceSize);
      this.SetBytesRead(bytesRead);
      this.SetPosition(position);
    }

    private String _PathName;

    public String GetFileName()
    {
      return _PathName;
    }

    private void SetFileName(String value)
    {
      _PathName = value;
    }

    private Int32 _BytesRead;

    public Int32 GetBytesRead()
    {
      return _BytesRead;
    }

    private void SetBytesRead(Int32 value)
    {
      _BytesRead = value;
    }

    private Int64 _Size;

    public Int64 GetFileSize()
    {
      return _Size;
    }

    private void SetFileSize(Int64 value)
    {
      _Size = value;
    }

    private Int64 _SourceSize;

    public Int64 GetTotalSize()
    {
      return _SourceSize;
    }

    private void SetTotalSize(Int64 value)
    {
      _SourceSize = value;
    }

    private Int64 _Position;

    public Int64 GetPosition()
    {
      return _Position;
    }

    private void SetPosition(Int64 value)
    {
      _Position = value;
    }

    private Boolean _Cancel;

    public Boolean IsCancelRequested()
    {
      return _Cancel;
    }

    /// <summary>
    /// This is the only public setter; the raiser can read the value through IsCancelRequested
    /// after its handlers have run.
    /// </summary>
    public void SetCancelRequested(Boolean value)
    {
      _Cancel = value;
    }

    public override String ToString()
    {
      return base.ToString();
    }
  }
}
