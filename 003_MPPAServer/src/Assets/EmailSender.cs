/*
 * Sends a disconnection notice for a terminal to the support addresses of the station's mandator.
 * SendEmail looks up the station by CardAcceptorID, then its mandator, and returns after a debug
 * log when support addresses or the SMTP host are missing. It builds the message with the
 * mandator's SMTP settings and catches every exception into the error log, so callers never see a
 * failure.
 */
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace com.selvenex.services.mppa.core.Assets
{
    /// <summary>
    /// Informs the support of the station's mandator by e-mail that a site was disconnected
    /// </summary>
    public class EmailSender
    {
        /// <summary>
        /// Eager singleton created when the type initializes; the class has no other fields, so
        /// each call works only on its own locals.
        /// </summary>
        private static readonly EmailSender _instance = new EmailSender();

        public static EmailSender Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Sends the e-mail to the mandator's SupportEmails through the mandator's SMTP server
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="workstationID"></param>
        public void SendEmail(string cardAcceptorID, string workstationID)
        {
            try
            {
                using (var db = new MPPAEntities())
                {
                    Station station = db.Stations.FirstOrDefault(s => s.CardAcceptorID == cardAcceptorID);
                    // A missing station yields a null mandator, which the check below turns into
                    // an early return.
                    Mandator mandator = station != null ? db.Mandators.Find(station.MandatorGuid) : null;

                    if (mandator == null || string.IsNullOrEmpty(mandator.SupportEmails) || string.IsNullOrEmpty(mandator.SmtpHost))
                    {
                        Log.Socket.Debug(string.Format("No support e-mail configured for the station with CardAcceptorID = {0}.", cardAcceptorID));
                        return;
                    }

                    using (MailMessage mail = new MailMessage())
                    using (SmtpClient smtpClient = new SmtpClient(mandator.SmtpHost, mandator.SmtpPort))
                    {
                        mail.From = new MailAddress(mandator.SmtpSender);
                        // Addresses may be separated by ';' or ','; empty pieces are dropped and
                        // spaces trimmed, e.g. "a@x; b@y," gives two recipients.
                        foreach (string address in mandator.SupportEmails.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mail.To.Add(address.Trim());
                        }
                        mail.Subject = GeneralSettings.SupportEmailSubject;
                        // The {3:u} format writes the UTC time as sortable "yyyy-MM-dd HH:mm:ssZ".
                        mail.Body = string.Format("The terminal with WorkstationID = {0} of the station {1} (CardAcceptorID = {2}) was disconnected at {3:u}.",
                                                  workstationID, station.Name, cardAcceptorID, DateTime.UtcNow);

                        // Credentials are set only when a user name exists; otherwise the client
                        // sends without them.
                        if (!string.IsNullOrEmpty(mandator.SmtpUsername))
                        {
                            smtpClient.Credentials = new NetworkCredential(mandator.SmtpUsername, mandator.SmtpPassword);
                        }

                        smtpClient.Send(mail);
                    }

                    Log.Socket.Debug(string.Format("Support e-mail sent for the station with CardAcceptorID = {0} and WorkstationID = {1}.", cardAcceptorID, workstationID));
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("Error while sending the support e-mail: " + ex);
            }
        }
    }
}
