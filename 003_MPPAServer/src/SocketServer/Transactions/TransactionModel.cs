/*
 * Lets one thread block until another reports a response. WaitForResponse attaches a handler that
 * captures the event arguments and sets EventTriggered, waits, then detaches the handler.
 * OnResponseReceived, raised by another thread, wakes the waiter.
 */
using System;
using System.Threading;

namespace com.selvenex.services.mppa.core.SocketServer.Transactions
{
    public class ResponseReceivedEventArgs : EventArgs
    {
        public string Code { get; set; }
        public bool Status { get; set; }
    }
    public class TransactionModel
    {
        public AutoResetEvent EventTriggered = new AutoResetEvent(false);
        public delegate void ResponseReceivedEventHandler(object sender, ResponseReceivedEventArgs e);
        public event ResponseReceivedEventHandler ResponseReceived;

        public virtual void OnResponseReceived(ResponseReceivedEventArgs e)
        {
            // With no subscribers attached, the response is dropped.
            if (ResponseReceived != null)
            {
                ResponseReceived(this, e);
            }
        }

        public ResponseReceivedEventArgs WaitForResponse()
        {
            ResponseReceivedEventArgs response = new ResponseReceivedEventArgs();
            ResponseReceivedEventHandler handler = (obj, args) =>
            {
                response = args;
                EventTriggered.Set();
            };
            this.ResponseReceived += handler;
            // WaitOne has no timeout, so the caller blocks indefinitely if ResponseReceived is
            // never raised.
            EventTriggered.WaitOne();
            this.ResponseReceived -= handler;
            return response;
        }
    }
}
