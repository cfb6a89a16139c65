using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;

// 
// Nachgebildet im Stil des von xsd, Version=4.0.30319.33440, generierten Quellcodes
// (IFSF / NRF-ARTS Nachrichten); enthält nur die vom Programm verwendeten Mitglieder.
// 

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[XmlRoot(Namespace = "http://www.nrf-arts.org/IXRetail/namespace", IsNullable = false)]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceRequest {

    private DeviceRequestEvent eventField;

    private DeviceRequestOutput[] outputField;

    private DeviceRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private string referenceNumberField;

    public DeviceRequestEvent Event {
        get {
            return this.eventField;
        }
        set {
            this.eventField = value;
        }
    }

    [XmlElement("Output")]
    public DeviceRequestOutput[] Output {
        get {
            return this.outputField;
        }
        set {
            this.outputField = value;
        }
    }

    [XmlAttribute()]
    public DeviceRequestType RequestType {
        get {
            return this.requestTypeField;
        }
        set {
            this.requestTypeField = value;
        }
    }

    [XmlAttribute()]
    public string WorkstationID {
        get {
            return this.workstationIDField;
        }
        set {
            this.workstationIDField = value;
        }
    }

    [XmlAttribute()]
    public string RequestID {
        get {
            return this.requestIDField;
        }
        set {
            this.requestIDField = value;
        }
    }

    [XmlAttribute()]
    public string CardAcceptorID {
        get {
            return this.cardAcceptorIDField;
        }
        set {
            this.cardAcceptorIDField = value;
        }
    }

    [XmlAttribute()]
    public string ReferenceNumber {
        get {
            return this.referenceNumberField;
        }
        set {
            this.referenceNumberField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceRequestEvent {

    private EventTypes eventTypeField;

    [XmlAttribute()]
    public EventTypes EventType {
        get {
            return this.eventTypeField;
        }
        set {
            this.eventTypeField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceRequestOutput {

    private DeviceRequestOutputTextLine[] textLineField;

    private string outDeviceTargetField;

    [XmlElement("TextLine")]
    public DeviceRequestOutputTextLine[] TextLine {
        get {
            return this.textLineField;
        }
        set {
            this.textLineField = value;
        }
    }

    [XmlAttribute()]
    public string OutDeviceTarget {
        get {
            return this.outDeviceTargetField;
        }
        set {
            this.outDeviceTargetField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceRequestOutputTextLine {

    private string valueField;

    [XmlText()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[XmlRoot(Namespace = "http://www.nrf-arts.org/IXRetail/namespace", IsNullable = false)]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceResponse {

    private DeviceResponseEvent eventField;

    private DeviceResponseOutput[] outputField;

    private DeviceRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private RequestResultType overallResultField;

    public DeviceResponseEvent Event {
        get {
            return this.eventField;
        }
        set {
            this.eventField = value;
        }
    }

    [XmlElement("Output")]
    public DeviceResponseOutput[] Output {
        get {
            return this.outputField;
        }
        set {
            this.outputField = value;
        }
    }

    [XmlAttribute()]
    public DeviceRequestType RequestType {
        get {
            return this.requestTypeField;
        }
        set {
            this.requestTypeField = value;
        }
    }

    [XmlAttribute()]
    public string WorkstationID {
        get {
            return this.workstationIDField;
        }
        set {
            this.workstationIDField = value;
        }
    }

    [XmlAttribute()]
    public string RequestID {
        get {
            return this.requestIDField;
        }
        set {
            this.requestIDField = value;
        }
    }

    [XmlAttribute()]
    public string CardAcceptorID {
        get {
            return this.cardAcceptorIDField;
        }
        set {
            this.cardAcceptorIDField = value;
        }
    }

    [XmlAttribute()]
    public RequestResultType OverallResult {
        get {
            return this.overallResultField;
        }
        set {
            this.overallResultField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceResponseEvent {

    private string eventActionCodeField;

    private string eventActionCodeTextField;

    [XmlAttribute()]
    public string EventActionCode {
        get {
            return this.eventActionCodeField;
        }
        set {
            this.eventActionCodeField = value;
        }
    }

    [XmlAttribute()]
    public string EventActionCodeText {
        get {
            return this.eventActionCodeTextField;
        }
        set {
            this.eventActionCodeTextField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class DeviceResponseOutput {

    private string outDeviceTargetField;

    private string outActionCodeField;

    private string outActionCodeTextField;

    [XmlAttribute()]
    public string OutDeviceTarget {
        get {
            return this.outDeviceTargetField;
        }
        set {
            this.outDeviceTargetField = value;
        }
    }

    [XmlAttribute()]
    public string OutActionCode {
        get {
            return this.outActionCodeField;
        }
        set {
            this.outActionCodeField = value;
        }
    }

    [XmlAttribute()]
    public string OutActionCodeText {
        get {
            return this.outActionCodeTextField;
        }
        set {
            this.outActionCodeTextField = value;
        }
    }
}
