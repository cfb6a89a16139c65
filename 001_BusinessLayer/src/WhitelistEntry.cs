#pragma warning disable 0612, 0618
#pragma warning disable 1591

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class WhitelistEntry {
    
    private string iDGroupCodeField;
    
    private string pANMaskField;
    
    private string mediaSequenceNumberField;
    
    private string dateCreatedField;
    
    private string cardHolderNameField;
    
    private string cardHolderStreetField;
    
    private string cardHolderCityCodeField;
    
    private string cardHolderCityField;
    
    private string iDRestrictionClassField;
    
    private string iDDiscountField;
    
    private string iDLanguageField;
    
    private string additionalInputStringField;
    
    private string encryptedPinField;
    
    private string dateOfActivateField;
    
    private string expiryDateField;
    
    private WhitelistEntryProcessing processingField;
    
    private decimal quantityLimitField;

    private bool quantityLimitFieldSpecified;

    private decimal amountLimitField;

    private bool amountLimitFieldSpecified;

    private string weekdayBlackingField;

    private WhitelistEntryRequestPin requestPinField;

    private WhitelistEntryRequestMileage requestMileageField;

    private WhitelistEntryRequestCarNumber requestCarNumberField;

    private WhitelistEntryRequestDriverNumber requestDriverNumberField;

    private WhitelistEntryRequestLicencePlate requestLicencePlateField;

    private WhitelistEntryRequestAdditional requestAdditionalField;

    private WhitelistEntryMediaType mediaTypeField;

    private WhitelistEntryPinMethodID pinMethodIDField;

    private WhitelistEntryVirtualMediaReqd virtualMediaReqdField;

    private WhitelistEntryWithdrawMedia withdrawMediaField;

    private WhitelistEntryLimitType limitTypeField;

    private string limitPeriodField;
    
    public WhitelistEntry() {
        this.mediaSequenceNumberField = "0";
        this.processingField = WhitelistEntryProcessing.Set;
        this.weekdayBlackingField = "YYYYYYY";
        this.requestPinField = WhitelistEntryRequestPin.N;
        this.requestMileageField = WhitelistEntryRequestMileage.N;
        this.requestCarNumberField = WhitelistEntryRequestCarNumber.N;
        this.requestDriverNumberField = WhitelistEntryRequestDriverNumber.N;
        this.requestLicencePlateField = WhitelistEntryRequestLicencePlate.N;
        this.requestAdditionalField = WhitelistEntryRequestAdditional.N;
        this.mediaTypeField = WhitelistEntryMediaType.C;
        this.pinMethodIDField = WhitelistEntryPinMethodID.Item136;
        this.virtualMediaReqdField = WhitelistEntryVirtualMediaReqd.N;
        this.withdrawMediaField = WhitelistEntryWithdrawMedia.N;
        this.limitTypeField = WhitelistEntryLimitType.Filling;
        this.limitPeriodField = "24";
    }
    
    /// <remarks/>
    public string IDGroupCode {
        get {
            return this.iDGroupCodeField;
        }
        set {
            this.iDGroupCodeField = value;
        }
    }
    
    /// <remarks/>
    public string PANMask {
        get {
            return this.pANMaskField;
        }
        set {
            this.pANMaskField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string MediaSequenceNumber {
        get {
            return this.mediaSequenceNumberField;
        }
        set {
            this.mediaSequenceNumberField = value;
        }
    }
    
    /// <remarks/>
    public string DateCreated {
        get {
            return this.dateCreatedField;
        }
        set {
            this.dateCreatedField = value;
        }
    }
    
    /// <remarks/>
    public string CardHolderName {
        get {
            return this.cardHolderNameField;
        }
        set {
            this.cardHolderNameField = value;
        }
    }
    
    /// <remarks/>
    public string CardHolderStreet {
        get {
            return this.cardHolderStreetField;
        }
        set {
            this.cardHolderStreetField = value;
        }
    }
    
    /// <remarks/>
    public string CardHolderCityCode {
        get {
            return this.cardHolderCityCodeField;
        }
        set {
            this.cardHolderCityCodeField = value;
        }
    }
    
    /// <remarks/>
    public string CardHolderCity {
        get {
            return this.cardHolderCityField;
        }
        set {
            this.cardHolderCityField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IDRestrictionClass {
        get {
            return this.iDRestrictionClassField;
        }
        set {
            this.iDRestrictionClassField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IDDiscount {
        get {
            return this.iDDiscountField;
        }
        set {
            this.iDDiscountField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IDLanguage {
        get {
            return this.iDLanguageField;
        }
        set {
            this.iDLanguageField = value;
        }
    }
    
    /// <remarks/>
    public string AdditionalInputString {
        get {
            return this.additionalInputStringField;
        }
        set {
            this.additionalInputStringField = value;
        }
    }
    
    /// <remarks/>
    public string EncryptedPin {
        get {
            return this.encryptedPinField;
        }
        set {
            this.encryptedPinField = value;
        }
    }
    
    /// <remarks/>
    public string DateOfActivate {
        get {
            return this.dateOfActivateField;
        }
        set {
            this.dateOfActivateField = value;
        }
    }
    
    /// <remarks/>
    public string ExpiryDate {
        get {
            return this.expiryDateField;
        }
        set {
            this.expiryDateField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryProcessing.Set)]
    public WhitelistEntryProcessing Processing {
        get {
            return this.processingField;
        }
        set {
            this.processingField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal QuantityLimit {
        get {
            return this.quantityLimitField;
        }
        set {
            this.quantityLimitField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool QuantityLimitSpecified {
        get {
            return this.quantityLimitFieldSpecified;
        }
        set {
            this.quantityLimitFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal AmountLimit {
        get {
            return this.amountLimitField;
        }
        set {
            this.amountLimitField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AmountLimitSpecified {
        get {
            return this.amountLimitFieldSpecified;
        }
        set {
            this.amountLimitFieldSpecified = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute("YYYYYYY")]
    public string WeekdayBlacking {
        get {
            return this.weekdayBlackingField;
        }
        set {
            this.weekdayBlackingField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestPin.N)]
    public WhitelistEntryRequestPin RequestPin {
        get {
            return this.requestPinField;
        }
        set {
            this.requestPinField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestMileage.N)]
    public WhitelistEntryRequestMileage RequestMileage {
        get {
            return this.requestMileageField;
        }
        set {
            this.requestMileageField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestCarNumber.N)]
    public WhitelistEntryRequestCarNumber RequestCarNumber {
        get {
            return this.requestCarNumberField;
        }
        set {
            this.requestCarNumberField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestDriverNumber.N)]
    public WhitelistEntryRequestDriverNumber RequestDriverNumber {
        get {
            return this.requestDriverNumberField;
        }
        set {
            this.requestDriverNumberField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestLicencePlate.N)]
    public WhitelistEntryRequestLicencePlate RequestLicencePlate {
        get {
            return this.requestLicencePlateField;
        }
        set {
            this.requestLicencePlateField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryRequestAdditional.N)]
    public WhitelistEntryRequestAdditional RequestAdditional {
        get {
            return this.requestAdditionalField;
        }
        set {
            this.requestAdditionalField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryMediaType.C)]
    public WhitelistEntryMediaType MediaType {
        get {
            return this.mediaTypeField;
        }
        set {
            this.mediaTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryPinMethodID.Item136)]
    public WhitelistEntryPinMethodID PinMethodID {
        get {
            return this.pinMethodIDField;
        }
        set {
            this.pinMethodIDField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryVirtualMediaReqd.N)]
    public WhitelistEntryVirtualMediaReqd VirtualMediaReqd {
        get {
            return this.virtualMediaReqdField;
        }
        set {
            this.virtualMediaReqdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryWithdrawMedia.N)]
    public WhitelistEntryWithdrawMedia WithdrawMedia {
        get {
            return this.withdrawMediaField;
        }
        set {
            this.withdrawMediaField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(WhitelistEntryLimitType.Filling)]
    public WhitelistEntryLimitType LimitType {
        get {
            return this.limitTypeField;
        }
        set {
            this.limitTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
    [System.ComponentModel.DefaultValueAttribute("24")]
    public string LimitPeriod {
        get {
            return this.limitPeriodField;
        }
        set {
            this.limitPeriodField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryProcessing {
    
    /// <remarks/>
    DEL,
    
    /// <remarks/>
    Set,

    /// <remarks/>
    SetOnlyLimits,
    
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
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestPin {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestMileage {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestCarNumber {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestDriverNumber {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestLicencePlate {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryRequestAdditional {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
    
    /// <remarks/>
    O,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryMediaType {
    
    /// <remarks/>
    C,
    
    /// <remarks/>
    A,
    
    /// <remarks/>
    B,
    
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
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryPinMethodID {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("0")]
    Item0,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("21")]
    Item21,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("22")]
    Item22,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("23")]
    Item23,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("24")]
    Item24,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("25")]
    Item25,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("26")]
    Item26,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("27")]
    Item27,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("28")]
    Item28,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("136")]
    Item136,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("137")]
    Item137,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("138")]
    Item138,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("141")]
    Item141,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("144")]
    Item144,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryVirtualMediaReqd {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryWithdrawMedia {
    
    /// <remarks/>
    N,
    
    /// <remarks/>
    Y,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
public enum WhitelistEntryLimitType {

    /// <remarks/>
    Filling,

    /// <remarks/>
    Card,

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

#pragma warning restore 1591
#pragma warning restore 0612, 0618
