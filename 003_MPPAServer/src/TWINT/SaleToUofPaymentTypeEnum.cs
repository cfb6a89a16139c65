using System;
using System.Xml.Serialization;

namespace com.selvenex.services.mppa.core.TWINT
{

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://service.twint.ch/base/types/v8_4")]
    public enum UofPaymentTypeEnum
    {
        CUSTOMER_INITIATED,

        RECURRING,

        UNSCHEDULED,

        INSTALLMENT,
    }

}
