namespace App.Settings2
{
  using System;
  using System.Runtime.CompilerServices;

  [global::System.Serializable]
  internal class FileTransferEventArgs : EventArgs
  {
    /// <summary>
    /// Private parameterless constructor leaves every value at zero or null; only the full
    /// constructor is usable outside.
    /// </summary>
    private FileTransferEventArgs()
      : base()
    {
    }

    /// <summary>
    /// sourceSize is stored as TotalSize and fileSize as FileSize; callers pass them in that order.
    /// </summary>
    public FileTransferEventArgs(String filePathName, Int64 fileSize, Int64 sourceSize, Int32 bytesRead, Int64 position)
    : base()
    {
      this.SetFileName(filePathName);
      this.SetFileSize(fileSize);
      this.SetTotalSize(sourceSize);
      this.SetBytesRead(bytesRead);
      this.SetPosition(position);
    }

    private String _PathName;

    [SpecialName]
    public String GetFileName()
    {
      String result = _PathName;
      return result;
    }

    [SpecialName]
    private void SetFileName(String value)
    {
      _PathName = value;
    }

    private Int32 _BytesRead;

    [SpecialName]
    public Int32 GetBytesRead()
    {
      Int32 result = _BytesRead;
      return result;
    }

    [SpecialName]
    private void SetBytesRead(Int32 value)
    {
      _BytesRead = value;
    }

    private Int64 _Size;

    [SpecialName]
    public Int64 GetFileSize()
    {
      Int64 result = _Size;
      return result;
    }

    [SpecialName]
    private void SetFileSize(Int64 value)
    {
      _Size = value;
    }

    private Int64 _SourceSize;

    [SpecialName]
    public Int64 GetTotalSize()
    {
      Int64 result = _SourceSize;
      return result;
    }

    [SpecialName]
    private void SetTotalSize(Int64 value)
    {
      _SourceSize = value;
    }

    private Int64 _Position;

    [SpecialName]
    public Int64 GetPosition()
    {
      Int64 result = _Position;
      return result;
    }

    [SpecialName]
    private void SetPosition(Int64 value)
    {
      _Position = value;
    }

    private Boolean _Cancel;

    [SpecialName]
    public Boolean IsCancelRequested()
    {
      Boolean result = _Cancel;
      return result;
    }

    /// <summary>
    /// Only stores the flag; nothing here reads it, so cancelling depends on the code that raised
    /// the event.
    /// </summary>
    [SpecialName]
    public void SetCancelRequested(Boolean value)
    {
      _Cancel = value;
    }

    public override String ToString()
    {
      String result = base.ToString();
      return result;
    }
  }
}
