/*
 * Wraps another stream as a read-only, non-seekable stream that reports download progress. Each
 * read that returns data advances its own position counter and raises a progress event built from
 * the update entity. A handler can end the stream early by marking that event completed. Handlers
 * are added and removed without locks, and disposing the wrapper also disposes the wrapped stream
 * and drops all handlers.
 */
namespace App.Settings2
{
  using System;
  using System.IO;
  using System.Threading;

  /// <summary>
  /// Ein Stream, der aus einem Dateistream und einen Data-Vertrag besteht.
  /// Der Data-Vertrag beschreibt die Gr&#246;sse der Quelldatei und dem jeweils zu lesenden Chunk.
  /// </summary>
  internal class ProgressStream : Stream
  {
    private App.Core.UpdateEntity _FileInfo;
    /// <summary>
    /// This wrapper owns the stream: Dispose closes it, so callers must not keep using it
    /// afterwards.
    /// </summary>
    private Stream _FileStream;
    private EventHandler<DownloadProgressEventArgs> m_DownloadProgressChanged;
    private Boolean _Disposed = false;
    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="fileInfo">Ein Informationsvertrag über die von der Quelldatei remote gelesene Datei.</param>
    /// <param name="fileStream">Ein Stream, der die Datei liest.</param>
    public ProgressStream(App.Core.UpdateEntity fileInfo, Stream fileStream)
    {
      if (fileInfo == null)
        throw new ArgumentNullException("fileInfo");

      if (fileStream == null)
        throw new ArgumentNullException("fileStream");

      _FileInfo = fileInfo;
      _FileStream = fileStream;
    }

    /// <summary>
    /// Registriert einen Handler, der auftritt wenn eine Datei gelesen wird.
    /// </summary>
    public void AddProgressHandler(EventHandler<DownloadProgressEventArgs> value)
    {
      // This is a compare-and-swap loop. It combines the new handler with the current list and
      // stores the result only if no other thread changed the field in between; otherwise it
      // retries with the fresh value, so two concurrent adds can't lose a handler.
      EventHandler<DownloadProgressEventArgs> handler = m_DownloadProgressChanged;
      EventHandler<DownloadProgressEventArgs> handler2;
      do
      {
        handler2 = handler;
        handler = Interlocked.CompareExchange(ref m_DownloadProgressChanged, (EventHandler<DownloadProgressEventArgs>)System.Delegate.Combine(handler2, value), handler2);
      }
      while (handler != handler2);
    }

    /// <summary>
    /// Entfernt einen Handler, der auftritt wenn eine Datei gelesen wird.
    /// </summary>
    public void RemoveProgressHandler(EventHandler<DownloadProgressEventArgs> value)
    {
      EventHandler<DownloadProgressEventArgs> handler = m_DownloadProgressChanged;
      EventHandler<DownloadProgressEventArgs> handler2;
      do
      {
        handler2 = handler;
        handler = Interlocked.CompareExchange(ref m_DownloadProgressChanged, (EventHandler<DownloadProgressEventArgs>)System.Delegate.Remove(handler2, value), handler2);
      }
      while (handler != handler2);
    }

    /// <summary>
    /// Deklanchiert das Ereignis DownloadProgressChanged.
    /// </summary>
    /// <param name="e">Event-Argument.</param>
    private void OnDownloadProgressChanged(DownloadProgressEventArgs e)
    {
      // Exceptions from handlers are written to the trace and not rethrown, so a failing
      // subscriber doesn't abort the read; handlers later in the invocation list are skipped for
      // that event.
      try
      {
        if (m_DownloadProgressChanged != null)
          m_DownloadProgressChanged(this, e);
      }
      catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex); } // Silent
    }

    #region Stream members

    public override bool CanRead
    {
      get
      {
        return true;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return false;
      }
    }

    public override Int64 Length
    {
      get
      {
        // The length comes from the entity's declared size, not from the wrapped stream.
        return _FileInfo.GetSize();
      }
    }

    private Int64 _Position;

    public override Int64 Position
    {
      get
      {
        return _Position;
      }
      // Only the counter changes here; the wrapped stream does not move.
      set
      {
        _Position = value;
      }
    }

    public override bool CanTimeout
    {
      get
      {
        return false;
      }
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      Int32 num = _FileStream.Read(buffer, offset, count);
      int result;

      // At the end of the wrapped stream, 0 is returned without raising an event.
      if (num == 0)
      {
        result = 0;
      }
      else
      {
        _Position += num;
        // Example: a read of 4096 bytes at position 8192 moves the counter to 12288, and the event
        // carries 4096 bytes read and position 12288.
        DownloadProgressEventArgs eventArg = new DownloadProgressEventArgs(_FileInfo.GetDisplayName(), _FileInfo.GetSize(), _FileInfo.GetSize(), num, Position);
        OnDownloadProgressChanged(eventArg);

        // If IsCompleted is true after the handlers run, 0 is returned even though the buffer
        // already holds the bytes, so a caller's copy loop stops as if at end of stream.
        if (!eventArg.IsCompleted)
        {
          result = num;
        }
        else
        {
          result = 0;
        }
      }

      return result;
    }

    public override Int64 Seek(Int64 offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(Int64 value)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    protected override void Dispose(Boolean disposing)
    {
      // The flag makes repeated Dispose calls do nothing.
      if (_Disposed)
        return;

      base.Dispose(disposing);

      _FileStream.Dispose();

      m_DownloadProgressChanged = null;

      _Disposed = true;
    }

    #endregion
  }
}
