/*
 * Carries one update's display name, path and raw content bytes through explicit getter and setter
 * methods, with a check for usable content and a readable label.
 */
namespace App.Core
{
  using System;

  [global::System.Serializable]
  internal class UpdateHistory
  {
    private String _DisplayName;

    private Byte[] _ContentBytes;

    private String _Path;

    public UpdateHistory()
    {
      // Both strings start as empty rather than null, so a fresh instance reports no content and
      // its ToString falls back to the type name.
      SetDisplayName(String.Empty);
      SetPath(String.Empty);
    }

    public String GetDisplayName()
    {
      return _DisplayName;
    }

    public void SetDisplayName(String value)
    {
      _DisplayName = value;
    }

    public Boolean HasContent()
    {
      // All three conditions must hold: a non-empty path, a non-null byte array, and at least one
      // byte; a path with an empty array still returns false.
      return !String.IsNullOrEmpty(GetPath()) && GetContentBytes() != null && GetContentBytes().Length > 0;
    }

    public Byte[] GetContentBytes()
    {
      return _ContentBytes;
    }

    public void SetContentBytes(Byte[] value)
    {
      _ContentBytes = value;
    }

    public String GetPath()
    {
      return _Path;
    }

    public void SetPath(String value)
    {
      _Path = value;
    }

    /// <summary>
    /// Returns the display name, else the path.
    /// </summary>
    public override String ToString()
    {
      String result;

      if (!String.IsNullOrEmpty(GetDisplayName()))
      {
        result = GetDisplayName();
      }
      else if (!String.IsNullOrEmpty(GetPath()))
      {
        result = GetPath();
      }
      else
      {
        result = base.ToString();
      }

      return result;
    }
  }
}
