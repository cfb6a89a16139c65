/*
 * Keeps one contact message with sender names, email, message text, receivers in a single string
 * and a nullable sending date.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class ContactUsEmail
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string EmailMessage { get; set; }
        public string Receivers { get; set; }
        public Nullable<System.DateTime> SendingDate { get; set; }
    }
}
