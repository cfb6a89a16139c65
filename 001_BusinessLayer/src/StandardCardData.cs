using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute]
[System.Diagnostics.DebuggerStepThroughAttribute]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class StandardCardDataType
{

    private int idCardsField;

    private string numberField;

    private string pANField;

    private string trackEncryptedField;

    private string trackEncryptionField;

    private string trackField;

    private string odometerInputField;

    private string hoursInputField;

    private string driverVehicleInputField;

    private string selfCheckDriverVehicleNumberField;

    private string virtualTwoCardSystemField;

    private string aVRTwoCardSystemField;

    private string additionalCardInformation1Field;

    private string addAlphaNumber1Field;

    private string additionalCardInformation2Field;

    private string addAlphaNumber2Field;

    private string useUserPINField;

    private string userPINField;

    private System.Nullable<System.DateTime> blockDateTimeField;

    private string cardIsValidField;

    private string cardInformation1Field;

    private string cardInformation2Field;

    private string cardInformation3Field;

    private System.Nullable<System.DateTime> releaseDateField;

    private System.Nullable<System.DateTime> expiryDateField;

    private string blockReasonField;

    private CardSystemXMLType cardSystemField;

    private CardCustomersXMLType cardCustomersField;

    private ContractXMLType contractField;

    private CardLayoutsXMLType cardLayoutsField;

    private CardVehiclesXMLType cardVehiclesField;

    private CardEmployeesXMLType cardEmployeesField;

    private CostCentersXMLType costCentersField;

    private AuthKeysXMLType authKeysField;

    public StandardCardDataType()
    {
        this.trackEncryptedField = "N";
        this.trackEncryptionField = "None";
        this.trackField = "";
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int IdCards
    {
        get
        {
            return this.idCardsField;
        }
        set
        {
            this.idCardsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Number
    {
        get
        {
            return this.numberField;
        }
        set
        {
            this.numberField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PAN
    {
        get
        {
            return this.pANField;
        }
        set
        {
            this.pANField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.ComponentModel.DefaultValueAttribute("N")]
    public string TrackEncrypted
    {
        get
        {
            return this.trackEncryptedField;
        }
        set
        {
            this.trackEncryptedField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.ComponentModel.DefaultValueAttribute("None")]
    public string TrackEncryption
    {
        get
        {
            return this.trackEncryptionField;
        }
        set
        {
            this.trackEncryptionField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.ComponentModel.DefaultValueAttribute("")]
    public string Track
    {
        get
        {
            return this.trackField;
        }
        set
        {
            this.trackField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string OdometerInput
    {
        get
        {
            return this.odometerInputField;
        }
        set
        {
            this.odometerInputField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string HoursInput
    {
        get
        {
            return this.hoursInputField;
        }
        set
        {
            this.hoursInputField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DriverVehicleInput
    {
        get
        {
            return this.driverVehicleInputField;
        }
        set
        {
            this.driverVehicleInputField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SelfCheckDriverVehicleNumber
    {
        get
        {
            return this.selfCheckDriverVehicleNumberField;
        }
        set
        {
            this.selfCheckDriverVehicleNumberField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string VirtualTwoCardSystem
    {
        get
        {
            return this.virtualTwoCardSystemField;
        }
        set
        {
            this.virtualTwoCardSystemField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AVRTwoCardSystem
    {
        get
        {
            return this.aVRTwoCardSystemField;
        }
        set
        {
            this.aVRTwoCardSystemField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AdditionalCardInformation1
    {
        get
        {
            return this.additionalCardInformation1Field;
        }
        set
        {
            this.additionalCardInformation1Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AddAlphaNumber1
    {
        get
        {
            return this.addAlphaNumber1Field;
        }
        set
        {
            this.addAlphaNumber1Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AdditionalCardInformation2
    {
        get
        {
            return this.additionalCardInformation2Field;
        }
        set
        {
            this.additionalCardInformation2Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string AddAlphaNumber2
    {
        get
        {
            return this.addAlphaNumber2Field;
        }
        set
        {
            this.addAlphaNumber2Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string UseUserPIN
    {
        get
        {
            return this.useUserPINField;
        }
        set
        {
            this.useUserPINField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string UserPIN
    {
        get
        {
            return this.userPINField;
        }
        set
        {
            this.userPINField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public System.Nullable<System.DateTime> BlockDateTime
    {
        get
        {
            return this.blockDateTimeField;
        }
        set
        {
            this.blockDateTimeField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CardIsValid
    {
        get
        {
            return this.cardIsValidField;
        }
        set
        {
            this.cardIsValidField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CardInformation1
    {
        get
        {
            return this.cardInformation1Field;
        }
        set
        {
            this.cardInformation1Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CardInformation2
    {
        get
        {
            return this.cardInformation2Field;
        }
        set
        {
            this.cardInformation2Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CardInformation3
    {
        get
        {
            return this.cardInformation3Field;
        }
        set
        {
            this.cardInformation3Field = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public System.Nullable<System.DateTime> ReleaseDate
    {
        get
        {
            return this.releaseDateField;
        }
        set
        {
            this.releaseDateField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public System.Nullable<System.DateTime> ExpiryDate
    {
        get
        {
            return this.expiryDateField;
        }
        set
        {
            this.expiryDateField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string BlockReason
    {
        get
        {
            return this.blockReasonField;
        }
        set
        {
            this.blockReasonField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CardSystemXMLType CardSystem
    {
        get
        {
            return this.cardSystemField;
        }
        set
        {
            this.cardSystemField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CardCustomersXMLType CardCustomers
    {
        get
        {
            return this.cardCustomersField;
        }
        set
        {
            this.cardCustomersField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ContractXMLType Contract
    {
        get
        {
            return this.contractField;
        }
        set
        {
            this.contractField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CardLayoutsXMLType CardLayouts
    {
        get
        {
            return this.cardLayoutsField;
        }
        set
        {
            this.cardLayoutsField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CardVehiclesXMLType CardVehicles
    {
        get
        {
            return this.cardVehiclesField;
        }
        set
        {
            this.cardVehiclesField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CardEmployeesXMLType CardEmployees
    {
        get
        {
            return this.cardEmployeesField;
        }
        set
        {
            this.cardEmployeesField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public CostCentersXMLType CostCenters
    {
        get
        {
            return this.costCentersField;
        }
        set
        {
            this.costCentersField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public AuthKeysXMLType AuthKeys
    {
        get
        {
            return this.authKeysField;
        }
        set
        {
            this.authKeysField = value;
        }
    }
}
