using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

#pragma warning disable 1591
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum BodyProcessing {
    
    /// <remarks/>
    New,
    
    /// <remarks/>
    Update,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum CardSystemTypeEnumType {
    
    /// <remarks/>
    SingleWashCard,
    
    /// <remarks/>
    VehicleCardA,
    
    /// <remarks/>
    DriverCardB,
    
    /// <remarks/>
    VehicleCardC,
    
    /// <remarks/>
    DriverCardC,
    
    /// <remarks/>
    ManagementCard,
    
    /// <remarks/>
    ManualInput,
    
    /// <remarks/>
    IxdeVik,
    
    /// <remarks/>
    TechnicianCard,
    
    /// <remarks/>
    LoyaltyCard,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum CardSystemXMLTypeCardSystemType {
    
    /// <remarks/>
    VehicleCardA,
    
    /// <remarks/>
    DriverCardB,
    
    /// <remarks/>
    VehicleCardC,
    
    /// <remarks/>
    DriverCardC,
    
    /// <remarks/>
    ManagementCard,
    
    /// <remarks/>
    ManualInput,
    
    /// <remarks/>
    TechnicianCard,
    
    /// <remarks/>
    LoyaltyCard,
    
    /// <remarks/>
    SingleWashCard,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum CustomerPriceType {
    
    /// <remarks/>
    AbsoluteUnitPriceDiscount,
    
    /// <remarks/>
    PercentageUnitPriceDiscount,
    
    /// <remarks/>
    RelativeValueUnitPriceDiscount,
    
    /// <remarks/>
    RelativeValueUnitPriceSurcharge,
    
    /// <remarks/>
    PercentageUnitPriceSurcharge,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
public enum TransferType {
    
    /// <remarks/>
    ATG,
    
    /// <remarks/>
    IDMasterdata,
    
    /// <remarks/>
    Transactions,
    
    /// <remarks/>
    WISHPIN,
    
    /// <remarks/>
    PricesTaxes,
    
    /// <remarks/>
    IDConfig,
    
    /// <remarks/>
    TotalizerCounters,
    
    /// <remarks/>
    PricesActivations,
    
    /// <remarks/>
    Cards,
    
    /// <remarks/>
    Stations,
    
    /// <remarks/>
    Products,
    
    /// <remarks/>
    TankDeliveries,
    
    /// <remarks/>
    OrderNumber,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryLimitType {
    
    /// <remarks/>
    Filling,
    
    /// <remarks/>
    Prepay,
    
    /// <remarks/>
    SingleFill,
    
    /// <remarks/>
    Hours,
    
    /// <remarks/>
    Days,
    
    /// <remarks/>
    Weeks,
    
    /// <remarks/>
    Months,
    
    /// <remarks/>
    Quarters,
    
    /// <remarks/>
    HalfYears,
    
    /// <remarks/>
    Years,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryMediaType {
    
    /// <remarks/>
    A,
    
    /// <remarks/>
    B,
    
    /// <remarks/>
    C,
    
    /// <remarks/>
    D,
    
    /// <remarks/>
    E,
    
    /// <remarks/>
    F,
    
    /// <remarks/>
    I,
    
    /// <remarks/>
    J,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryPinMethodID {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("0")]
    Item0,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("136")]
    Item136,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("137")]
    Item137,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("144")]
    Item144,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryProcessing {
    
    /// <remarks/>
    Set,
    
    /// <remarks/>
    set,
    
    /// <remarks/>
    SET,
    
    /// <remarks/>
    Delete,
    
    /// <remarks/>
    delete,
    
    /// <remarks/>
    DELETE,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestAdditional {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestCarNumber {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestDriverNumber {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestLicencePlate {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestMileage {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryRequestPin {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryVirtualMediaReqd {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WhitelistEntryWithdrawMedia {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}
#pragma warning restore 1591
