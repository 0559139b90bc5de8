namespace App.Core
{
  using System;
  using System.Runtime.CompilerServices;

  [global::System.Serializable]
  internal class UpdatePackage2
  {
    private String _DisplayName;

    private Byte[] _ContentBytes;

    private String _Path;

    /// <summary>
    /// Starts with empty display name and path so ToString and HasContent never see null unless a
    /// setter assigns it.
    /// </summary>
    public UpdatePackage2()
    {
      SetDisplayName(String.Empty);
      SetPath(String.Empty);
    }

    [SpecialName]
    public String GetDisplayName()
    {
      String result = _DisplayName;
      return result;
    }

    [SpecialName]
    public void SetDisplayName(String value)
    {
      _DisplayName = value;
    }

    /// <summary>
    /// True only when a path is set and at least one content byte is present; an empty array counts
    /// as no content.
    /// </summary>
    [SpecialName]
    public Boolean HasContent()
    {
      Boolean result = !String.IsNullOrEmpty(GetPath()) && GetContentBytes() != null && GetContentBytes().Length > 0;
      return result;
    }

    [SpecialName]
    public Byte[] GetContentBytes()
    {
      Byte[] result = _ContentBytes;
      return result;
    }

    [SpecialName]
    public void SetContentBytes(Byte[] value)
    {
      _ContentBytes = value;
    }

    [SpecialName]
    public String GetPath()
    {
      String result = _Path;
      return result;
    }

    [SpecialName]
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
