namespace App.Settings2
{
  using System;

  /// <summary>
  /// Represents a file, that exists in the update service.
  /// </summary>
  [global::System.Serializable]
  [global::System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common")]
  public class FileDataPayload
  {
    /// <summary>
    /// Unlike PackedFileContent.Content, this element may be nil, so FileContent can be null after
    /// deserialization.
    /// </summary>
    private Byte[] _FileContent;

    /// <summary>
    /// Binary content of the file.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<FileContent>k__BackingField", Order = 0, DataType = "base64Binary", IsNullable = true)]
    public Byte[] FileContent
    {
      get
      {
        return _FileContent;
      }
      set
      {
        _FileContent = value;
      }
    }

    private String _FileName;

    /// <summary>
    /// File name.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<FileName>k__BackingField", Order = 1, IsNullable = true)]
    public String FileName
    {
      get
      {
        return _FileName;
      }
      set
      {
        _FileName = value;
      }
    }

    /// <summary>
    /// Text and FileContent are separate elements; a reply may carry either one, both or neither.
    /// </summary>
    private String _Text;

    /// <summary>
    /// Text content of the file.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<Text>k__BackingField", Order = 2, IsNullable = true)]
    public String Text
    {
      get
      {
        return _Text;
      }
      set
      {
        _Text = value;
      }
    }
  }
}
