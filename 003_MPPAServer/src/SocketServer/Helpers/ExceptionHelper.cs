/*
 * Writes the details of an Entity Framework validation failure to the socket log at debug level:
 * for each failed entity, one line with its type name and tracking state, followed by one line per
 * failing property with its message.
 */
using com.selvenex.services.mppa.core.Assets;
using System.Data.Entity.Validation;

namespace com.selvenex.services.mppa.core.SocketServer.Helpers
{
    class ExceptionHelper
    {
        public static void LogDbEntityValidationException(DbEntityValidationException e)
        {
            foreach (var eve in e.EntityValidationErrors)
            {
                Log.Socket.Debug(string.Format("Entity of type {0} in state {1} has the following validation errors:",
                    eve.Entry.Entity.GetType().Name, eve.Entry.State));
                foreach (var ve in eve.ValidationErrors)
                {
                    Log.Socket.Debug(string.Format("Property: {0}, Error: {1}",
                        ve.PropertyName, ve.ErrorMessage));
                }
            }
        }
    }
}
