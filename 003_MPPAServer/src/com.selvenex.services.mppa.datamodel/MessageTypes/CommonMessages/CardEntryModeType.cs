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
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public class CardEntryModeType {

    private string inStringField;

    private string cardCircuitField;
  
    private CardEntryModeEnum valueField;

    public string InString {
        get {
            return this.inStringField;
        }
        set {
            this.inStringField = value;
        }
    }

    [XmlIgnore()]
    public string CardCircuit {
        get {
            return this.cardCircuitField;
        }
        set {
            this.cardCircuitField = value;
        }
    }

    [XmlIgnore()]
    public CardEntryModeEnum Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}
}
