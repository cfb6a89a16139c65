/*
 * Handles a nozzle-lift request exactly like a generic event, since it adds nothing to
 * EventMessage: Result is only reset, and the reply echoes the request's identifiers.
 */
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity.Validation;
using System.Net.Sockets;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public class NozzleLiftMessage : EventMessage
    {
        public NozzleLiftMessage(DeviceRequest deviceRequest) : base(deviceRequest)
        {
        }
    }
}
