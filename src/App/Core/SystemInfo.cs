/*
 * Holds a snapshot of the server's runtime environment (framework version, machine and OS,
 * process, and user identity) as plain get/set fields for XML serialization. Each property maps to
 * one element in a fixed namespace, and the Order values 0 to 6 fix the sequence in which elements
 * are written and expected on read.
 */
namespace App.Core
{
  using System;

  /// <summary>
  /// Umgebungsinformation des Servers.
  /// </summary> 
  [global::System.Serializable]
  [global::System.Xml.Serialization.XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Allabex.WCF.Common")]
  public class SystemInfo
  {
    private SerializedVersion _FrameworkVersion;

    /// <summary>
    /// The element name is the literal string given here, not the property name, so renaming a
    /// property leaves the XML unchanged; IsNullable true writes a null value as an explicit nil
    /// element instead of omitting it.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<FrameworkVersion>k__BackingField", Order = 0, IsNullable = true)]
    public SerializedVersion FrameworkVersion
    {
      get
      {
        return _FrameworkVersion;
      }
      set
      {
        _FrameworkVersion = value;
      }
    }

    private String _MachineName;

    [global::System.Xml.Serialization.XmlElement("<MachineName>k__BackingField", Order = 1, IsNullable = true)]
    public String MachineName
    {
      get
      {
        return _MachineName;
      }
      set
      {
        _MachineName = value;
      }
    }

    private String _OSVersion;

    /// <summary>
    /// The property is called OsVersion, but the field and the element use OSVersion; the XML must
    /// match the attribute string.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<OSVersion>k__BackingField", Order = 2, IsNullable = true)]
    public String OsVersion
    {
      get
      {
        return _OSVersion;
      }
      set
      {
        _OSVersion = value;
      }
    }

    private Int32 _ProcessId;

    /// <summary>
    /// There is no IsNullable here because an Int32 can't be null, so the element is always
    /// written, with 0 for an unset id.
    /// </summary>
    [global::System.Xml.Serialization.XmlElement("<ProcessId>k__BackingField", Order = 3)]
    public Int32 ProcessId
    {
      get
      {
        return _ProcessId;
      }
      set
      {
        _ProcessId = value;
      }
    }

    private String _ProcessName;

    [global::System.Xml.Serialization.XmlElement("<ProcessName>k__BackingField", Order = 4, IsNullable = true)]
    public String ProcessName
    {
      get
      {
        return _ProcessName;
      }
      set
      {
        _ProcessName = value;
      }
    }

    private String _UserDomainName;

    [global::System.Xml.Serialization.XmlElement("<UserDomainName>k__BackingField", Order = 5, IsNullable = true)]
    public String UserDomainName
    {
      get
      {
        return _UserDomainName;
      }
      set
      {
        _UserDomainName = value;
      }
    }

    private String _UserName;

    [global::System.Xml.Serialization.XmlElement("<UserName>k__BackingField", Order = 6, IsNullable = true)]
    public String UserName
    {
      get
      {
        return _UserName;
      }
      set
      {
        _UserName = value;
      }
    }
  }
}
