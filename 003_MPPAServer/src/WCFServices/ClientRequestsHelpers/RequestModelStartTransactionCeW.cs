/*
 * Holds the four identifiers of a pending request, provider id, pPOI id, vehicle id and pump
 * number, all as unchecked strings, plus a TaskCompletionSource through which a waiting caller
 * receives its ResponseStatus.
 */
using System.Threading.Tasks;
using businesslayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers
{
	public class RequestModelStartTransactionCeW
	{
		public TaskCompletionSource<ResponseStatus> TaskCompletitionSource = new TaskCompletionSource<ResponseStatus>();
		private string _providerId { get; set; }
		private string _ppoiId { get; set; }
		private string _vehicleId { get; set; }
		private string _pumpNr { get; set; }

		public RequestModelStartTransactionCeW(string provider_id, string ppoi_id, string vehicle_id, string pump_nr)
		{
			_providerId = provider_id;
			_ppoiId = ppoi_id;
			_vehicleId = vehicle_id;
			_pumpNr = pump_nr;
		}

		public string ProviderId
		{
			get { return _providerId; }
		}

		public string pPOIId
		{
			get { return _ppoiId; }
		}

		public string VehicleId
		{
			get { return _vehicleId; }
		}

		/// <summary>
		/// Backed by the pump_nr constructor argument.
		/// </summary>
		public string PumpNumber
		{
			get { return _pumpNr; }
		}
	}
}
