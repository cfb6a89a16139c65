using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    /// <summary>
    /// Everything in this interface is the published WCF contract. Operation names come from method
    /// names and message element names come from parameter names. Renaming a method or parameter,
    /// or changing a parameter type, breaks existing clients unless Name is pinned on the
    /// attribute. Operation names must be unique within the contract, so overloads need an explicit
    /// Name.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IMPPAServices
    {
        /// <summary>
        /// WCF dispatches Task-returning operations asynchronously, but clients still see an
        /// ordinary request-reply operation returning ResponseStatus. Switching between Task and a
        /// plain return type does not change the wire shape.
        /// </summary>
        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> ReservePump(string userGuid, string cardAcceptorID, string workstationID, int pumpID, string preAuthAmount, string cewTransactionID, string cewVehicleID, string cewFuelType);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> ReservePumpAcq(string cardAcceptorID, string workstationID, int pumpID, string Correlation_ID, string ThirdParty);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizCard(string userGuid, string PIN, int mileage, string productGuid);

        /// <summary>
        /// Reference and nullable parameters arrive as null when the client omits them or sends
        /// nil. The list, the PaymentModel and the bool? all need a null path in the
        /// implementation.
        /// </summary>
        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizCardAcq(string cardAcceptorID, string workstationID, int pumpID, string PIN, int mileage, string ThirdParty, string TransactionGuid, PaymentModel payment, List<AllowedProducts> allowedProducts, string correlationId, string ThirdPartyTransactionID, bool? AuthorizCardAcq);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizeMileageCard(string userID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AbortTransaction(string userID, string cardAcceptorID, string workstationID, int pumpID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AbortTransactionAcq(string cardAcceptorID, string workstationID, int pumpID, string TransactionGuid, string thirdParty, string ThirdPartyTransactionID);

        /// <summary>
        /// These two operations are synchronous, so a service thread is held for the whole call.
        /// </summary>
        [System.ServiceModel.OperationContract]
        ResponseStatus RenewCertificate();

        [System.ServiceModel.OperationContract]
        GetCertificateResponse GetCertificateInfo();

        [System.ServiceModel.OperationContract]
        Task<IndoorResponseStatus> ReserveIndoor(string userID, string cardAcceptorID, string stationGuid, string thirdParty);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizeIndoor(string userID, string PIN, int mileage);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizeIndoorThirdParty(string CardAcceptorId, string MobileApplicationId, string TransactionGuid);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AcquirePump(string popID, int pumpID, string Correlation_ID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> IxdeVikAuth(string CardAcceptorId, string workstationId, Guid cardGuid);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> StartHuthSession(string TSNumber, string AuthToken, string userId, int pumpNumber, string preAuthAmount);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> StartHuthSessionForThirdParty(string TSNumber, string AuthToken, int PumpNumber, string ThirdParty);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> SendHuthPayment(int PumpNo, string userId, string PIN);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> SendHuthPaymentForThirdParty(int PumpNo, string TSNumber, string ThirdParty);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AliasDelete(Guid UserId, string CardAlias);

        /// <summary>
        /// The return type lives in the business layer but travels over the wire, so its members
        /// must stay serializable and any change to them is a contract change.
        /// </summary>
        [System.ServiceModel.OperationContract]
        Task<businessLayer.Models.SaferPay.SecureCardData.AliasInsertResponseStatus> AliasInsert(string UserId);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AliasAssertInsert(string UserId, string Token, bool isDefault);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AliasUpdate(string UserId, string AliasId, int ExpMonth, int ExpYear);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AboveSiteAuth(string userID, string PIN, int mileage, string ProductGuid);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AboveSiteAuthIndoor(string userID, string PIN, int mileage);

        /// <summary>
        /// Like the business-layer response above, this return type is part of the contract and
        /// must remain serializable by WCF.
        /// </summary>
        [System.ServiceModel.OperationContract]
        Task<core.FleetNetHandler.ConnectionResponse> ConnectToHost(Guid HostGuid, string track, string amount, string FleetNetTID);


        #region eWallet Car
        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> StartCarEWalletTransaction(string provider_id, string ppoi_id, string vehicle_id, string pump_nr);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> CarEWalletAuthCard(string userId);
        #endregion

        /// <summary>
        /// IsOneWay is not set, so this is still request-reply: the caller waits until the method
        /// finishes and receives any fault.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void ExportStations(Guid mandatorGuid);

        #region CardsAndWallets
        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> CeWAuthorizCard(string userID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> CeWWaitingToStartAuthorization(string userID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> CeWAbortTransactionMobile(string userID);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> EnrollCashRegister(string MerchantId, string CashRegisterId);


        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> CreateCardServiceRequest(string userID);

        /// <summary>
        /// Amount travels as a decimal here, while preAuthAmount in other operations of this
        /// contract is passed as a string.
        /// </summary>
        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> StratOrder(string MerchantId, string CashRegisterId,  decimal Amount, string PairingUuid, Guid TransationGuid, string OrderURL, bool? StationQR);

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> RequestCheckin(string MerchantId, string CashRegisterId, string CustomerRelationId, string LoyaltyProgram, string LoyaltyReference, string LoyaltyExtendedReference);
        #endregion

        [System.ServiceModel.OperationContract]
        Task<ResponseStatus> AuthorizePostPayment(string userGuid, string PIN, int mileage);

        #region WirelessEAT

        /// <summary>
        /// Logs off all wireless EAT stations.
        /// </summary>
        /// <param name="mandatorGuid">
        /// The guid of the mandator for which the stations should be logged off.
        /// All stations are logged off if this parameter is not specified.
        /// </param>
        [System.ServiceModel.OperationContract]
        void WEATLogOffAllStations(Guid mandatorGuid);

        /// <summary>
        /// Logs in all wireless EAT stations.
        /// </summary>
        /// <param name="mandatorGuid">
        /// The guid of the mandator for which the stations should be logged in.
        /// All stations are logged in if this parameter is not specified.
        /// </param>
        [System.ServiceModel.OperationContract]
        void WEATLogInAllStations(Guid mandatorGuid);

        /// <summary>
        /// Reconnects the stations to the sites after a station mapping.
        /// </summary>
        /// <param name="oldSiteIds">The sites that have been removed from the registry.</param>
        /// <param name="siteIds">The sites that have been added to the registry.</param>
        [System.ServiceModel.OperationContract]
        void WEATReconnectStationsAfterMapping(List<string> oldSiteIds, List<string> siteIds);

        /// <summary>
        /// Resends the site information to all relevant stations. (If siteIds contains no siteId
        /// site information is send to all stations. When site ids are specified site information
        /// is only send to stations associated with the respective site ids.)
        /// </summary>
        /// <param name="siteIds">List or site ids. Can be empty or contain one or more elements.</param>
        [System.ServiceModel.OperationContract]
        void WEATResendSiteInformation(List<string> siteIds);

        /// <summary>
        /// Like the other WEAT operations, this returns nothing but is still request-reply, so a
        /// failure reaches the caller as a fault.
        /// </summary>
        [System.ServiceModel.OperationContract]
        void WEATResetReconnectionTimer();

        [System.ServiceModel.OperationContract]
        void LoginWeatStation(string CardAcceptorId, string WEATCardAcceptorId);

        [System.ServiceModel.OperationContract]
        Task<bool> CheckWeatStationStatus(string CardAcceptorId, string WEATCardAcceptorId);
        #endregion
    }
}
