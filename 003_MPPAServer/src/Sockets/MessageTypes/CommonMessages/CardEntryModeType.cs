using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

// 
// Dieser Quellcode wurde automatisch generiert von xsd, Version=4.0.30319.33440.
// 

namespace com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages
{
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public enum CardEntryModeType {

    MPPA,

    Mobile,

    WEAT,
}
}
