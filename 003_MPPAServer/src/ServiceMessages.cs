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
public partial class ServiceRequest {

    private ServiceRequestPOSData pOSDataField;

    private ServiceRequestSiteInformation siteInformationField;

    private ServiceRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    public ServiceRequestPOSData POSData {
        get {
            return this.pOSDataField;
        }
        set {
            this.pOSDataField = value;
        }
    }

    public ServiceRequestSiteInformation SiteInformation {
        get {
            return this.siteInformationField;
        }
        set {
            this.siteInformationField = value;
        }
    }

    [XmlAttribute()]
    public ServiceRequestType RequestType {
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
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceRequestPOSData {

    private DateTime pOSTimeStampField;

    private ServiceRequestPOSDataDiagnosisMethod diagnosisMethodField;

    public DateTime POSTimeStamp {
        get {
            return this.pOSTimeStampField;
        }
        set {
            this.pOSTimeStampField = value;
        }
    }

    public ServiceRequestPOSDataDiagnosisMethod DiagnosisMethod {
        get {
            return this.diagnosisMethodField;
        }
        set {
            this.diagnosisMethodField = value;
        }
    }
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum ServiceRequestPOSDataDiagnosisMethod {

    OnLine,
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceRequestSiteInformation {

    private string nameField;

    private string vatNumberField;

    private ServiceRequestSiteInformationEnviroment enviromentField;

    private ServiceRequestSiteInformationLocation locationField;

    private SiteProductType[] pumpProductsField;

    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }

    public string VatNumber {
        get {
            return this.vatNumberField;
        }
        set {
            this.vatNumberField = value;
        }
    }

    public ServiceRequestSiteInformationEnviroment Enviroment {
        get {
            return this.enviromentField;
        }
        set {
            this.enviromentField = value;
        }
    }

    public ServiceRequestSiteInformationLocation Location {
        get {
            return this.locationField;
        }
        set {
            this.locationField = value;
        }
    }

    [XmlArrayItem("PumpProduct", IsNullable = false)]
    public SiteProductType[] PumpProducts {
        get {
            return this.pumpProductsField;
        }
        set {
            this.pumpProductsField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceRequestSiteInformationEnviroment {

    private string enviromentInUseField;

    [XmlAttribute()]
    public string EnviromentInUse {
        get {
            return this.enviromentInUseField;
        }
        set {
            this.enviromentInUseField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceRequestSiteInformationLocation {

    private ServiceRequestSiteInformationLocationAddress addressField;

    public ServiceRequestSiteInformationLocationAddress Address {
        get {
            return this.addressField;
        }
        set {
            this.addressField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceRequestSiteInformationLocationAddress {

    private string street1Field;

    private string street2Field;

    private string townField;

    private string postCodeField;

    private string countryField;

    private string phoneField;

    private string faxField;

    private string emailField;

    private string gPSLatField;

    private string gPSLongField;

    public string Street1 {
        get {
            return this.street1Field;
        }
        set {
            this.street1Field = value;
        }
    }

    public string Street2 {
        get {
            return this.street2Field;
        }
        set {
            this.street2Field = value;
        }
    }

    public string Town {
        get {
            return this.townField;
        }
        set {
            this.townField = value;
        }
    }

    public string PostCode {
        get {
            return this.postCodeField;
        }
        set {
            this.postCodeField = value;
        }
    }

    public string Country {
        get {
            return this.countryField;
        }
        set {
            this.countryField = value;
        }
    }

    public string Phone {
        get {
            return this.phoneField;
        }
        set {
            this.phoneField = value;
        }
    }

    public string Fax {
        get {
            return this.faxField;
        }
        set {
            this.faxField = value;
        }
    }

    public string Email {
        get {
            return this.emailField;
        }
        set {
            this.emailField = value;
        }
    }

    public string GPSLat {
        get {
            return this.gPSLatField;
        }
        set {
            this.gPSLatField = value;
        }
    }

    public string GPSLong {
        get {
            return this.gPSLongField;
        }
        set {
            this.gPSLongField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[XmlRoot(Namespace = "http://www.nrf-arts.org/IXRetail/namespace", IsNullable = false)]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceResponse {

    private ServiceResponseTerminal terminalField;

    private ServiceResponseDiagnosisResult diagnosisResultField;

    private ServiceRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private RequestResultType overallResultField;

    public ServiceResponseTerminal Terminal {
        get {
            return this.terminalField;
        }
        set {
            this.terminalField = value;
        }
    }

    public ServiceResponseDiagnosisResult DiagnosisResult {
        get {
            return this.diagnosisResultField;
        }
        set {
            this.diagnosisResultField = value;
        }
    }

    [XmlAttribute()]
    public ServiceRequestType RequestType {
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
public partial class ServiceResponseTerminal {
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ServiceResponseDiagnosisResult {

    private string diagnosisActionCodeField;

    private string diagnosisActionCodeTextField;

    [XmlAttribute()]
    public string DiagnosisActionCode {
        get {
            return this.diagnosisActionCodeField;
        }
        set {
            this.diagnosisActionCodeField = value;
        }
    }

    [XmlAttribute()]
    public string DiagnosisActionCodeText {
        get {
            return this.diagnosisActionCodeTextField;
        }
        set {
            this.diagnosisActionCodeTextField = value;
        }
    }
}
