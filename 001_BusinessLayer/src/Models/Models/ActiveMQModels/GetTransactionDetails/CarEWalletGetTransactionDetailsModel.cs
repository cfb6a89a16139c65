/*
 * Describes one car e-wallet transaction as a tree of plain settable classes rooted at
 * CarEWalletTransactionDetails, which holds site data and a record for each step. Each step under
 * CarEWalletActions (start, confirm_start, stop, confirm_stop, telemetry_update and match) pairs
 * executed_by and execution_time with a payload, except stop. No type here checks its fields or
 * links them to each other. The snake_case names match wire keys only if the serializer reads
 * property names as written. Times are kept as strings, so callers must parse them.
 */
using System.Collections.Generic;

namespace com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.GetTransactionDetails
{
    public class Address
    {
        public string city { get; set; }

        public string street { get; set; }

        public string postal_code { get; set; }

        public string country_code_alpha2 { get; set; }
    }

    /// <summary>
    /// Holds one slot per step. A step that is unset stays null, so a reader must check each slot
    /// before using its payload.
    /// </summary>
    public class CarEWalletActions
    {
        public CarEWalletStartAction start { get; set; }

        public CarEWalletConfirmStartAction confirm_start { get; set; }

        public CarEWalletStopAction stop { get; set; }

        public CarEWalletConfirmStopAction confirm_stop { get; set; }

        public CarEWalletTelemetryUpdate telemetry_update { get; set; }

        public CarEWalletMatch match { get; set; }
    }

    public class CarEWalletConfirmStartAction
    {
        public CarEWalletConfirmStartPayload payload { get; set; }

        public string executed_by { get; set; }

        public string execution_time { get; set; }
    }

    public class CarEWalletConfirmStartPayload
    {
        public string status { get; set; }

        /// <summary>
        /// additional_data is a separate object holding error codes and texts. It is null unless
        /// something sets it, so a reader must check it before reading the error fields.
        /// </summary>
        public CarEWalletConfirmStartPayloadAdditionalData additional_data { get; set; }
    }

    public class CarEWalletConfirmStartPayloadAdditionalData
    {
        public string error_code { get; set; }

        public string error_long_description { get; set; }

        public string error_short_description { get; set; }
    }

    public class CarEWalletConfirmStopAction
    {
        public CarEWalletConfirmStopPayload payload { get; set; }

        public string executed_by { get; set; }

        public string execution_time { get; set; }
    }

    /// <summary>
    /// Holds the priced result of the fueling: the price, the amount dispensed and the fuel type
    /// actually refuelled. That fuel type can be compared with the fuel_type asked for in the start
    /// payload.
    /// </summary>
    public class CarEWalletConfirmStopPayload
    {
        public CarEWalletPayloadPrice price { get; set; }

        public CarEWalletPayloadFuelAmount fuel_amount { get; set; }

        public string fuel_type_refuelled { get; set; }
    }

    public class CarEWalletMatch
    {
        public string execution_time { get; set; }

        public string executed_by { get; set; }

        public CareWalletMatchPayload payload { get; set; }
    }

    public class CareWalletMatchPayload
    {
        public CarEWalletMatchPayloadDifference difference { get; set; }
    }

    /// <summary>
    /// value is a non-nullable decimal, so a missing difference reads as 0, which looks the same as
    /// a real zero gap.
    /// </summary>
    public class CarEWalletMatchPayloadDifference
    {
        public string unit { get; set; }

        public decimal value { get; set; }
    }

    public class CarEWalletPayloadFuelAmount
    {
        public string unit { get; set; }

        public decimal value { get; set; }
    }

    /// <summary>
    /// All the amounts share one unit string. Nothing here checks that subtotal, price_factors and
    /// total add up.
    /// </summary>
    public class CarEWalletPayloadPrice
    {
        public string unit { get; set; }

        public decimal total { get; set; }

        public decimal unit_price { get; set; }

        public decimal subtotal { get; set; }

        public List<CarEWalletPriceFactors> price_factors { get; set; }
    }

    /// <summary>
    /// One named entry in the price breakdown. name, type and value are kept as given and are not
    /// interpreted here.
    /// </summary>
    public class CarEWalletPriceFactors
    {
        public string name { get; set; }

        public string type { get; set; }

        public decimal value { get; set; }
    }

    public class CarEWalletStartAction
    {
        public CarEWalletStartPayload payload { get; set; }

        public string executed_by { get; set; }

        public string execution_time { get; set; }
    }

    public class CarEWalletStartPayload
    {
        public string pump_nr { get; set; }

        public string fuel_type { get; set; }

        public CarEWalletVehicleState vehicle_state { get; set; }
    }

    /// <summary>
    /// Has no payload, unlike the other steps, so a stop records only who ran it and when.
    /// </summary>
    public class CarEWalletStopAction
    {
        public string executed_by { get; set; }

        public string execution_time { get; set; }
    }

    public class CarEWalletTelemetryUpdate
    {
        public string execution_time { get; set; }

        public string executed_by { get; set; }

        public CarEWalletTelemetryUpdatePayload payload { get; set; }
    }

    public class CarEWalletTelemetryUpdatePayload
    {
        public CarEWalletTelemetryUpdateVehicleState vehicle_state { get; set; }
    }

    /// <summary>
    /// Has the same shape as CarEWalletVehicleFuelLevel but is a separate type. One cannot be
    /// assigned to the other without copying the fields across.
    /// </summary>
    public class CarEWalletTelemetryUpdateVehicleFuelLevel
    {
        public string unit { get; set; }

        public decimal value { get; set; }

        public string event_time { get; set; }
    }

    public class CarEWalletTelemetryUpdateVehicleState
    {
        public CarEWalletTelemetryUpdateVehicleFuelLevel fuel_level { get; set; }
    }

    /// <summary>
    /// threshold and the decimal values in the steps default to 0 when unset, which cannot be told
    /// apart from a real zero. status and service_type are free strings, and no set of allowed
    /// values is defined here.
    /// </summary>
    public class CarEWalletTransactionDetails
    {
        public string business_transaction_id { get; set; }

        public string provider_id { get; set; }

        public string fleet_id { get; set; }

        public string site_id { get; set; }

        public Site site { get; set; }

        public string vehicle_id { get; set; }

        public decimal threshold { get; set; }

        public string status { get; set; }

        public CarEWalletActions actions { get; set; }

        public string service_type { get; set; }
    }

    public class CarEWalletVehicleFuelLevel
    {
        public string unit { get; set; }

        public decimal value { get; set; }

        public string event_time { get; set; }
    }

    /// <summary>
    /// value is decimal? unlike the other readings, so an unknown mileage stays null instead of
    /// becoming 0.
    /// </summary>
    public class CarEWalletVehicleMileage
    {
        public string unit { get; set; }

        public decimal? value { get; set; }

        public string event_time { get; set; }
    }

    public class CarEWalletVehiclePosition
    {
        public string unit { get; set; }

        public CarEWalletVehiclePositionValue value { get; set; }

        public string event_time { get; set; }
    }

    /// <summary>
    /// Has the same shape as Position: a type string plus a list of decimals. Nothing here fixes
    /// how many coordinates there are or in what order.
    /// </summary>
    public class CarEWalletVehiclePositionValue
    {
        public string type { get; set; }

        public List<decimal> coordinates { get; set; }
    }

    public class CarEWalletVehicleState
    {
        public CarEWalletVehicleMileage mileage { get; set; }

        public CarEWalletVehiclePosition position { get; set; }

        public CarEWalletVehicleFuelLevel fuel_level { get; set; }
    }

    public class Position
    {
        public string type { get; set; }

        public List<decimal> coordinates { get; set; }
    }

    /// <summary>
    /// site_id repeats the site_id on CarEWalletTransactionDetails, and nothing here keeps the two
    /// equal.
    /// </summary>
    public class Site
    {
        public string name { get; set; }

        public Address address { get; set; }

        public string ppoi_id { get; set; }

        public string site_id { get; set; }

        public Position position { get; set; }
    }
}
