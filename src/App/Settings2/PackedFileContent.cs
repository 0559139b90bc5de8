/*
 * Carries a file's bytes together with its descriptor and a Zipped flag, as XML elements in a
 * fixed namespace and order, with the content written as base64.
 */
namespace App.Settings2
{
  using System;

  [global::System.Serializable]
  [global::System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common")]
  public class PackedFileContent
  {
    private Byte[] _Content;

    /// <summary>
    /// Unlike Info, this element has no IsNullable, so a null array is left out of the XML rather
    /// than written as nil.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<Content>k__BackingField", Order = 0, DataType = "base64Binary")]
    public Byte[] Content
    {
      get
      {
        return _Content;
      }
      set
      {
        _Content = value;
      }
    }

    private App.Core.FileDescriptor _Info;

    [global::System.Xml.Serialization.XmlElement("<Info>k__BackingField", Order = 1, IsNullable = true)]
    public App.Core.FileDescriptor Info
    {
      get
      {
        return _Info;
      }
      set
      {
        _Info = value;
      }
    }

    private Boolean _Zipped;

    [global::System.Xml.Serialization.XmlElement("<Zipped>k__BackingField", Order = 2)]
    public Boolean Zipped
    {
      get
      {
        return _Zipped;
      }
      set
      {
        _Zipped = value;
      }
    }
  }
}
