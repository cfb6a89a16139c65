namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// This class represent a SMA and holds cardAcceptorID and workstationID
    /// </summary>
    public class HuthSma
    {
        private string _cardAcceptorID;
        private string _workstationID;

        /// <summary>
        /// Creates the SMA for the card acceptor
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        public HuthSma(string cardAcceptorID)
        {
            _cardAcceptorID = cardAcceptorID;
        }

        /// <summary>
        /// Read-only, so an instance stays tied to the card acceptor it was created with.
        /// </summary>
        public string CardAcceptorID
        {
            get { return _cardAcceptorID; }
        }
    }
}
