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
public partial class UnsolicitedRequest {

    private UnsolicitedRequestPOSData pOSDataField;

    private UnsolicitedRequestTerminal terminalField;

    private CardValueType[] cardValuesField;

    private SaleItemType[] saleItemField;

    private UnsolicitedRequestTender tenderField;

    private UnsolicitedRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private string referenceNumberField;

    public UnsolicitedRequestPOSData POSData {
        get {
            return this.pOSDataField;
        }
        set {
            this.pOSDataField = value;
        }
    }

    public UnsolicitedRequestTerminal Terminal {
        get {
            return this.terminalField;
        }
        set {
            this.terminalField = value;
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

    [XmlElement("SaleItem")]
    public SaleItemType[] SaleItem {
        get {
            return this.saleItemField;
        }
        set {
            this.saleItemField = value;
        }
    }

    public UnsolicitedRequestTender Tender {
        get {
            return this.tenderField;
        }
        set {
            this.tenderField = value;
        }
    }

    [XmlAttribute()]
    public UnsolicitedRequestType RequestType {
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
public partial class UnsolicitedRequestPOSData {

    private DateTime pOSTimeStampField;

    private string pumpNumberField;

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
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class UnsolicitedRequestTerminal {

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
public partial class UnsolicitedRequestTender {

    private UnsolicitedRequestTenderTotalAmount totalAmountField;

    private UnsolicitedRequestTenderAuthorization authorizationField;

    private ProductRestrictionType[] productRestrictionsField;

    private bool loyaltyXactReqdField;

    public UnsolicitedRequestTenderTotalAmount TotalAmount {
        get {
            return this.totalAmountField;
        }
        set {
            this.totalAmountField = value;
        }
    }

    public UnsolicitedRequestTenderAuthorization Authorization {
        get {
            return this.authorizationField;
        }
        set {
            this.authorizationField = value;
        }
    }

    [XmlArrayItem("ProductRestriction", IsNullable = false)]
    public ProductRestrictionType[] ProductRestrictions {
        get {
            return this.productRestrictionsField;
        }
        set {
            this.productRestrictionsField = value;
        }
    }

    [XmlAttribute()]
    public bool LoyaltyXactReqd {
        get {
            return this.loyaltyXactReqdField;
        }
        set {
            this.loyaltyXactReqdField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class UnsolicitedRequestTenderTotalAmount {

    private CurrencyCode currencyField;

    private bool currencyFieldSpecified;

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

    [XmlIgnore()]
    public bool CurrencySpecified {
        get {
            return this.currencyFieldSpecified;
        }
        set {
            this.currencyFieldSpecified = value;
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
public partial class UnsolicitedRequestTenderAuthorization {

    private string acquirerIDField;

    private DateTime timeStampField;

    private string approvalCodeField;

    private string thirdPartyTransactionIDField;

    [XmlAttribute()]
    public string AcquirerID {
        get {
            return this.acquirerIDField;
        }
        set {
            this.acquirerIDField = value;
        }
    }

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
    public string ApprovalCode {
        get {
            return this.approvalCodeField;
        }
        set {
            this.approvalCodeField = value;
        }
    }

    [XmlAttribute()]
    public string ThirdPartyTransactionID {
        get {
            return this.thirdPartyTransactionIDField;
        }
        set {
            this.thirdPartyTransactionIDField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType = true, Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[XmlRoot(Namespace = "http://www.nrf-arts.org/IXRetail/namespace", IsNullable = false)]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class UnsolicitedResponse {

    private UnsolicitedResponsePOSData pOSDataField;

    private UnsolicitedRequestType requestTypeField;

    private string workstationIDField;

    private string requestIDField;

    private string cardAcceptorIDField;

    private RequestResultType overallResultField;

    public UnsolicitedResponsePOSData POSData {
        get {
            return this.pOSDataField;
        }
        set {
            this.pOSDataField = value;
        }
    }

    [XmlAttribute()]
    public UnsolicitedRequestType RequestType {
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
public partial class UnsolicitedResponsePOSData {

    private DateTime pOSTimeStampField;

    private string unsolicitedActionCodeField;

    private string actionCodeField;

    public DateTime POSTimeStamp {
        get {
            return this.pOSTimeStampField;
        }
        set {
            this.pOSTimeStampField = value;
        }
    }

    public string UnsolicitedActionCode {
        get {
            return this.unsolicitedActionCodeField;
        }
        set {
            this.unsolicitedActionCodeField = value;
        }
    }

    public string ActionCode {
        get {
            return this.actionCodeField;
        }
        set {
            this.actionCodeField = value;
        }
    }
}
