/*
 * Names a service and its version as two nullable strings, serialized as XML elements in a fixed
 * namespace with ServiceName first.
 */
namespace App.Settings2
{
  using System;

  [global::System.Serializable]
  [global::System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common")]
  public class ServiceInfo
  {
    private String _ServiceName;

    /// <summary>
    /// The element name is this literal string, not the property name, so the XML contract does not
    /// change if the property is renamed.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<ServiceName>k__BackingField", Order = 0, IsNullable = true)]
    public String ServiceName
    {
      get
      {
        return _ServiceName;
      }
      set
      {
        _ServiceName = value;
      }
    }

    private String _ServiceVersion;

    [global::System.Xml.Serialization.XmlElement("<ServiceVersion>k__BackingField", Order = 1, IsNullable = true)]
    public String ServiceVersion
    {
      get
      {
        return _ServiceVersion;
      }
      set
      {
        _ServiceVersion = value;
      }
    }
  }
}
