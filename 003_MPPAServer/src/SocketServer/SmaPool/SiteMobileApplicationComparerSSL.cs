using System.Collections.Generic;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Defines how the HASH method will work
    /// </summary>
    class SiteMobileApplicationComparerSSL : EqualityComparer<SiteMobileApplicationSSL>
    {
        /// <summary>
        /// Check if Workstation Id and Card Acceptor Id are the same
        /// </summary>
        /// <param name="sma1"></param>
        /// <param name="sma2"></param>
        /// <returns></returns>
        public override bool Equals(SiteMobileApplicationSSL sma1, SiteMobileApplicationSSL sma2)
        {
            return
                System.StringComparer.InvariantCulture.Equals(sma1.WorkstationID, sma2.WorkstationID) &&
                System.StringComparer.InvariantCulture.Equals(sma1.CardAcceptorID, sma2.CardAcceptorID);
        }

        /// <summary>
        /// Compute the hashcode with the specified strings
        /// </summary>
        /// <param name="sma"></param>
        /// <returns></returns>
        public override int GetHashCode(SiteMobileApplicationSSL sma)
        {
            return
                System.StringComparer.InvariantCulture.GetHashCode(sma.WorkstationID) +
                System.StringComparer.InvariantCulture.GetHashCode(sma.WorkstationID);
        }
    }
}
