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
#pragma warning restore 1591
