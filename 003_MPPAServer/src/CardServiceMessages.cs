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
public partial class CardServiceRequest {

    private CardServiceRequestPOSData pOSDataField;

    private CardServiceRequestOriginalTransaction originalTransactionField;

    private CardServiceRequestTotalAmount totalAmountField;

    private SaleItemType[] saleItemField;

    private CardValueType[] cardValuesField;

    private CardServiceRequestTender tenderField;

    private CardRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private string referenceNumberField;

    public CardServiceRequestPOSData POSData {
        get {
            return this.pOSDataField;
        }
        set {
            this.pOSDataField = value;
        }
    }

    public CardServiceRequestOriginalTransaction OriginalTransaction {
        get {
            return this.originalTransactionField;
        }
        set {
            this.originalTransactionField = value;
        }
    }

    public CardServiceRequestTotalAmount TotalAmount {
        get {
            return this.totalAmountField;
        }
        set {
            this.totalAmountField = value;
        }
    }

    [XmlElement("SaleItem")]
    public SaleItemType[] SaleItem {
        get {
            return this.saleItemField;
        }
        set {
            this.saleItemField = value;
        }
    }

    [XmlArrayItem("CardValue", IsNullable = false)]
    public CardValueType[] CardValues {
        get {
            return this.cardValuesField;
        }
        set {
            this.cardValuesField = value;
        }
    }

    public CardServiceRequestTender Tender {
        get {
            return this.tenderField;
        }
        set {
            this.tenderField = value;
        }
    }

    [XmlAttribute()]
    public CardRequestType RequestType {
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
public partial class CardServiceRequestPOSData {

    private DateTime pOSTimeStampField;

    private string pumpNumberField;

    private string transactionMatchCodeField;

    public DateTime POSTimeStamp {
        get {
            return this.pOSTimeStampField;
        }
        set {
            this.pOSTimeStampField = value;
        }
    }

    public string PumpNumber {
        get {
            return this.pumpNumberField;
        }
        set {
            this.pumpNumberField = value;
        }
    }

    public string TransactionMatchCode {
        get {
            return this.transactionMatchCodeField;
        }
        set {
            this.transactionMatchCodeField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceRequestOriginalTransaction {

    private DateTime timeStampField;

    [XmlAttribute()]
    public DateTime TimeStamp {
        get {
            return this.timeStampField;
        }
        set {
            this.timeStampField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceRequestTotalAmount {

    private CurrencyCode currencyField;

    private decimal valueField;

    [XmlAttribute()]
    public CurrencyCode Currency {
        get {
            return this.currencyField;
        }
        set {
            this.currencyField = value;
        }
    }

    [XmlText()]
    public decimal Value {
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
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceRequestTender {

    private CardServiceRequestTenderAuthorization authorizationField;

    public CardServiceRequestTender() {
        this.authorizationField = new CardServiceRequestTenderAuthorization();
    }

    public CardServiceRequestTenderAuthorization Authorization {
        get {
            return this.authorizationField;
        }
        set {
            this.authorizationField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceRequestTenderAuthorization {

    private string actionCodeField;

    [XmlAttribute()]
    public string ActionCode {
        get {
            return this.actionCodeField;
        }
        set {
            this.actionCodeField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[XmlRoot(Namespace = "http://www.nrf-arts.org/IXRetail/namespace", IsNullable = false)]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceResponse {

    private CardServiceResponseTerminal terminalField;

    private CardServiceResponseTender tenderField;

    private CardServiceResponseCardValues cardValuesField;

    private CardRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private RequestResultType overallResultField;

    public CardServiceResponseTerminal Terminal {
        get {
            return this.terminalField;
        }
        set {
            this.terminalField = value;
        }
    }

    public CardServiceResponseTender Tender {
        get {
            return this.tenderField;
        }
        set {
            this.tenderField = value;
        }
    }

    public CardServiceResponseCardValues CardValues {
        get {
            return this.cardValuesField;
        }
        set {
            this.cardValuesField = value;
        }
    }

    [XmlAttribute()]
    public CardRequestType RequestType {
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
public partial class CardServiceResponseTerminal {

    private string terminalIDField;

    private string terminalBatchField;

    private string sTANField;

    [XmlAttribute()]
    public string TerminalID {
        get {
            return this.terminalIDField;
        }
        set {
            this.terminalIDField = value;
        }
    }

    [XmlAttribute()]
    public string TerminalBatch {
        get {
            return this.terminalBatchField;
        }
        set {
            this.terminalBatchField = value;
        }
    }

    [XmlAttribute()]
    public string STAN {
        get {
            return this.sTANField;
        }
        set {
            this.sTANField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceResponseTender {

    private CardServiceResponseTenderAuthorization authorizationField;

    public CardServiceResponseTenderAuthorization Authorization {
        get {
            return this.authorizationField;
        }
        set {
            this.authorizationField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceResponseTenderAuthorization {

    private DateTime timeStampField;

    private string actionCodeField;

    private string actionCodeTextField;

    [XmlAttribute()]
    public DateTime TimeStamp {
        get {
            return this.timeStampField;
        }
        set {
            this.timeStampField = value;
        }
    }

    [XmlAttribute()]
    public string ActionCode {
        get {
            return this.actionCodeField;
        }
        set {
            this.actionCodeField = value;
        }
    }

    [XmlAttribute()]
    public string ActionCodeText {
        get {
            return this.actionCodeTextField;
        }
        set {
            this.actionCodeTextField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardServiceResponseCardValues {

    private string cardIDField;

    private string inStringField;

    private string cardCircuitField;

    private string cardEntryModeField;

    public string CardID {
        get {
            return this.cardIDField;
        }
        set {
            this.cardIDField = value;
        }
    }

    public string InString {
        get {
            return this.inStringField;
        }
        set {
            this.inStringField = value;
        }
    }

    [XmlAttribute()]
    public string CardCircuit {
        get {
            return this.cardCircuitField;
        }
        set {
            this.cardCircuitField = value;
        }
    }

    [XmlAttribute()]
    public string CardEntryMode {
        get {
            return this.cardEntryModeField;
        }
        set {
            this.cardEntryModeField = value;
        }
    }
}
