/*
 * Declares plain data-carrying classes with public get/set properties and no behaviour, used to
 * pass roles, coordinates, mandator identities and details, login requests with an address,
 * password changes and module permissions between layers. Nothing here validates or converts
 * values, so ranges, required fields and matching passwords are left to whatever fills or reads
 * these objects.
 */
using System;

namespace com.selvenex.services.mppa.businessLayer.Models
{
    public class AspNetRoleModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsGlobalAdmin { get; set; }
    }

    public class GeoLocation
    {
        /// <summary>
        /// Coordinates here are double, while AddressModel keeps GPSLat and GPSLong as decimal, so
        /// moving values between the two needs an explicit conversion.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    public class GuidModel
    {
        public Guid mandatorGuid { get; set; }
    }

    public class LoginModel
    {
        public string RequestType { get; set; }
        /// <summary>
        /// CardAcceptorID is numeric while the workstation, request and terminal IDs are strings,
        /// so callers must not assume one ID format.
        /// </summary>
        public long CardAcceptorID { get; set; }
        public string WorkStationID { get; set; }
        public string RequestID { get; set; }
        public string TerminalID { get; set; }
        public AddressModel Address { get; set; }
    }

    public class AddressModel
    {
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Town { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public decimal GPSLat { get; set; }
        public decimal GPSLong { get; set; }
    }

    public class MandatorGeoLocation
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public Guid mandatorGuid { get; set; }
    }

    public class MandatorModel
    {
        /// <summary>
        /// The Key attribute marks Guid as the identity for data-annotation consumers, such as
        /// Entity Framework or validation code.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// HBInterval is nullable, so a missing value must be kept apart from zero.
        /// NumberOfDecimals is held as text, not as a number.
        /// </summary>
        public Nullable<int> HBInterval { get; set; }
        public string NumberOfDecimals { get; set; }
        public string CardImportServerPath { get; set; }
        public Guid CountryGuid { get; set; }
        public string CountryName { get; set; }
        public Boolean IsActive { get; set; }
        public string ShortName { get; set; }
        public string APIurl { get; set; }
        public string CustomerId { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// The API user name and password pairs travel here as plain strings alongside the rest of
        /// the mandator data, so they reach whatever serialises this model.
        /// </summary>
        public string APIusername { get; set; }
        public string APIpassword { get; set; }
        public string CurrencyCode { get; set; }
        public string APIusernameBlik { get; set; }
        public string APIpasswordBlik { get; set; }
        public bool IsPaymentPage { get; set; }
    }

    public class MandatorPathModel
    {
        public Guid MandatorGuid { get; set; }
        public string Name { get; set; }
        public string CardImportServerPath { get; set; }
    }

    public class PasswordChangeModel
    {
        /// <summary>
        /// UserGuid is a string, not a Guid, so the caller must parse it. Password and
        /// ConfirmPassword are only carried, never compared here.
        /// </summary>
        public string UserGuid { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }

    public class PermissionsModelFrontEnd
    {
        public Guid ModuleGuid { get; set; }
        public string ModuleName { get; set; }
        public Guid PermissionGuid { get; set; }
        public string PermissionName { get; set; }
        public Boolean HasPermission { get; set; }
        public Guid ModulePermissionGuid { get; set; }
    }

    public class PermissionsModelGroupped
    {
        public Guid ModuleGuid { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// Holds one module with its permissions nested as a list, the grouped form of the flat
        /// rows in PermissionsModelFrontEnd. The list may be null until a caller sets it.
        /// </summary>
        public System.Collections.Generic.List<PermissionsGroupped> PermissionGrouped { get; set; }
    }
}
