/*
 * Wraps a device validation request as an event message, passing the DeviceRequest to the base
 * constructor and inheriting all request handling from EventMessage unchanged.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System.Data.Entity;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages
{
    public class ValidationMessage : EventMessage
    {
         public ValidationMessage(DeviceRequest deviceRequest)
                : base(deviceRequest)
            {
            }
        }
    }
