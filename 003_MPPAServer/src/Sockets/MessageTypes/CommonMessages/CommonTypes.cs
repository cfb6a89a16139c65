using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

// 
// Nachgebildet im Stil des von xsd, Version=4.0.30319.33440, generierten Quellcodes
// (IFSF / NRF-ARTS Nachrichten); enthält nur die vom Programm verwendeten Mitglieder.
// 

namespace com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages
{
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class CardValueType {

    private string cardIDField;

    private string inStringField;

    private string cardCircuitField;

    private CardEntryModeType cardEntryModeField;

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
    public CardEntryModeType CardEntryMode {
        get {
            return this.cardEntryModeField;
        }
        set {
            this.cardEntryModeField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class SaleItemType {

    private string productCodeField;

    private decimal amountField;

    private string unitMeasureField;

    private decimal unitPriceField;

    private decimal quantityField;

    private decimal vATAmountField;

    private string additionalProductCodeField;

    private string additionalProductInfoField;

    private PriceAdjustmentType[] priceAdjustmentField;

    private string itemIDField;

    public string ProductCode {
        get {
            return this.productCodeField;
        }
        set {
            this.productCodeField = value;
        }
    }

    public decimal Amount {
        get {
            return this.amountField;
        }
        set {
            this.amountField = value;
        }
    }

    public string UnitMeasure {
        get {
            return this.unitMeasureField;
        }
        set {
            this.unitMeasureField = value;
        }
    }

    public decimal UnitPrice {
        get {
            return this.unitPriceField;
        }
        set {
            this.unitPriceField = value;
        }
    }

    public decimal Quantity {
        get {
            return this.quantityField;
        }
        set {
            this.quantityField = value;
        }
    }

    public decimal VATAmount {
        get {
            return this.vATAmountField;
        }
        set {
            this.vATAmountField = value;
        }
    }

    public string AdditionalProductCode {
        get {
            return this.additionalProductCodeField;
        }
        set {
            this.additionalProductCodeField = value;
        }
    }

    public string AdditionalProductInfo {
        get {
            return this.additionalProductInfoField;
        }
        set {
            this.additionalProductInfoField = value;
        }
    }

    [XmlElement("PriceAdjustment")]
    public PriceAdjustmentType[] PriceAdjustment {
        get {
            return this.priceAdjustmentField;
        }
        set {
            this.priceAdjustmentField = value;
        }
    }

    [XmlAttribute()]
    public string ItemID {
        get {
            return this.itemIDField;
        }
        set {
            this.itemIDField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class PriceAdjustmentType {

    private decimal unitPriceField;

    private bool unitPriceFieldSpecified;

    private string priceAdjustmentIDField;

    public decimal UnitPrice {
        get {
            return this.unitPriceField;
        }
        set {
            this.unitPriceField = value;
        }
    }

    [XmlIgnore()]
    public bool UnitPriceSpecified {
        get {
            return this.unitPriceFieldSpecified;
        }
        set {
            this.unitPriceFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public string PriceAdjustmentID {
        get {
            return this.priceAdjustmentIDField;
        }
        set {
            this.priceAdjustmentIDField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class ProductRestrictionType {

    private string restrictionCodesField;

    [XmlAttribute()]
    public string RestrictionCodes {
        get {
            return this.restrictionCodesField;
        }
        set {
            this.restrictionCodesField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
public partial class SiteProductType {

    private string productCodeField;

    private string additionalProductCodeField;

    private string additionalProductInfoField;

    private string unitMeasureField;

    private decimal unitPriceField;

    private string pumpNumberField;

    private string pumpIdentifierField;

    public string ProductCode {
        get {
            return this.productCodeField;
        }
        set {
            this.productCodeField = value;
        }
    }

    public string AdditionalProductCode {
        get {
            return this.additionalProductCodeField;
        }
        set {
            this.additionalProductCodeField = value;
        }
    }

    public string AdditionalProductInfo {
        get {
            return this.additionalProductInfoField;
        }
        set {
            this.additionalProductInfoField = value;
        }
    }

    public string UnitMeasure {
        get {
            return this.unitMeasureField;
        }
        set {
            this.unitMeasureField = value;
        }
    }

    public decimal UnitPrice {
        get {
            return this.unitPriceField;
        }
        set {
            this.unitPriceField = value;
        }
    }

    [XmlAttribute()]
    public string PumpNumber {
        get {
            return this.pumpNumberField;
        }
        set {
            this.pumpNumberField = value;
        }
    }

    [XmlAttribute()]
    public string PumpIdentifier {
        get {
            return this.pumpIdentifierField;
        }
        set {
            this.pumpIdentifierField = value;
        }
    }
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum ServiceRequestType {

    Login,

    SiteInformation,

    Diagnosis,

    Logoff,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum DeviceRequestType {

    Event,

    Output,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum CardRequestType {

    CardTransaction,

    CardFinancialAdvice,

    AbortRequest,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum UnsolicitedRequestType {

    ReservePump,

    MobileAuth,

    AbortRequest,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum RequestResultType {

    Success,

    Failure,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum EventTypes {

    TriggerPull,

    NozzleLift,

    Validation,
}

[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[Serializable()]
[XmlType(Namespace = "http://www.nrf-arts.org/IXRetail/namespace")]
public enum CurrencyCode {

    AED,

    AFN,

    ALL,

    AMD,

    ANG,

    AOA,

    ARS,

    AUD,

    AWG,

    AZN,

    BAM,

    BBD,

    BDT,

    BGN,

    BHD,

    BIF,

    BMD,

    BND,

    BOB,

    BOV,

    BRL,

    BSD,

    BTN,

    BWP,

    BYN,

    BZD,

    CAD,

    CDF,

    CHE,

    CHF,

    CHW,

    CLF,

    CLP,

    CNY,

    COP,

    COU,

    CRC,

    CUC,

    CUP,

    CVE,

    CZK,

    DJF,

    DKK,

    DOP,

    DZD,

    EGP,

    ERN,

    ETB,

    EUR,

    FJD,

    FKP,

    GBP,

    GEL,

    GHS,

    GIP,

    GMD,

    GNF,

    GTQ,

    GYD,

    HKD,

    HNL,

    HRK,

    HTG,

    HUF,

    IDR,

    ILS,

    INR,

    IQD,

    IRR,

    ISK,

    JMD,

    JOD,

    JPY,

    KES,

    KGS,

    KHR,

    KMF,

    KPW,

    KRW,

    KWD,

    KYD,

    KZT,

    LAK,

    LBP,

    LKR,

    LRD,

    LSL,

    LYD,

    MAD,

    MDL,

    MGA,

    MKD,

    MMK,

    MNT,

    MOP,

    MRU,

    MUR,

    MVR,

    MWK,

    MXN,

    MXV,

    MYR,

    MZN,

    NAD,

    NGN,

    NIO,

    NOK,

    NPR,

    NZD,

    OMR,

    PAB,

    PEN,

    PGK,

    PHP,

    PKR,

    PLN,

    PYG,

    QAR,

    RON,

    RSD,

    RUB,

    RWF,

    SAR,

    SBD,

    SCR,

    SDG,

    SEK,

    SGD,

    SHP,

    SLL,

    SOS,

    SRD,

    SSP,

    STN,

    SVC,

    SYP,

    SZL,

    THB,

    TJS,

    TMT,

    TND,

    TOP,

    TRY,

    TTD,

    TWD,

    TZS,

    UAH,

    UGX,

    USD,

    USN,

    UYI,

    UYU,

    UYW,

    UZS,

    VES,

    VND,

    VUV,

    WST,

    XAF,

    XAG,

    XAU,

    XBA,

    XBB,

    XBC,

    XBD,

    XCD,

    XDR,

    XOF,

    XPD,

    XPF,

    XPT,

    XSU,

    XTS,

    XUA,

    XXX,

    YER,

    ZAR,

    ZMW,

    ZWL,
}
}
