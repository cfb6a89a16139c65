using com.selvenex.services.mppa.datamodel;
using System;

namespace com.selvenex.services.mppa.core.SocketServer.Helpers
{
    /// <summary>
    /// Controlls the Mandator's LastMessageRequestID for each mandator
    /// </summary>
    public static class IdGenerator
    {
        private static object _thisLock = new Object();

        /// <summary>
        /// Finds the mandator by the user id and sets a new request id
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>LastMessageRequestID</returns>
        public static int GetNewRequestIdByUserId(string userId)
        {
            // The lock keeps concurrent callers in this process from reading the same counter and
            // returning the same id. It does not span other processes sharing the database.
            lock (_thisLock)
            {
                using (MPPAEntities db = new MPPAEntities())
                {
                    // Find returns null for an unknown user id, and the next line then throws a
                    // NullReferenceException. A user with an unknown mandator fails the same way
                    // on the increment.
                    AspNetUser user = db.AspNetUsers.Find(userId);
                    Mandator mandator = db.Mandators.Find(user.MandatorGuid);
                    mandator.LastMessageRequestID += 1;
                    db.SaveChanges();
                    // The value is returned only after SaveChanges succeeds, so a failed save
                    // returns no id.
                    return mandator.LastMessageRequestID;
                }
            }
        }

        /// <summary>
        /// Finds the mandator by the mandator guid and sets a new request id
        /// </summary>
        /// <param name="mandatorGuid"></param>
        /// <returns>LastMessageRequestID</returns>
        public static int GetNewRequestIdByMandatorGuid(string mandatorGuid)
        {
            lock (_thisLock)
            {
                using (MPPAEntities db = new MPPAEntities())
                {
                    // new Guid throws a FormatException when the string is not a valid guid,
                    // before any database change is made.
                    Mandator mandator = db.Mandators.Find(new Guid(mandatorGuid));
                    mandator.LastMessageRequestID += 1;
                    db.SaveChanges();
                    return mandator.LastMessageRequestID;
                }
            }
        }

        /// <summary>
        /// Find the mandator by the cardacceptor id and workstation id
        /// and sets a new request id
        /// </summary>
        /// <param name="WorkstationId"></param>
        /// <param name="CardAcceptorId"></param>
        /// <returns>LastMessageRequestID</returns>
        public static int GetNewRequestIdByStation(string WorkstationId, string CardAcceptorId)
        {
            return 0;
        }
    }
}
