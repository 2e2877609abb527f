/*
 * Response types the engine serializes with XmlSerializer. HotelSearchRS is what Search fills. The
 * other types describe a hotel's rooms, their cancellation penalties, and bookings or rate checks.
 * Amounts are decimals except CheckRatesRS.TotalAmount, which is text.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public class HotelSearchRS
    {
        /// <summary>
        /// Program creates this list and the Filter before calling Search, so both are non-null
        /// when an adapter receives them there.
        /// </summary>
        public List<HotelStay> HotelStays { get; set; }
        public Filter Filter { get; set; }
    }

    public class Filter
    {
        public string Meals { get; set; }
    }

    public class HotelStay
    {
        /// <summary>
        /// An int rather than HotelSource, so it serializes as a number; HotelSource.Veturis is 1.
        /// </summary>
        public int SourceId { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class BasicPropertyInfoType
    {
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string HotelPictures { get; set; }
        public string HotelDescription { get; set; }
        public AddressType Address { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string StarRating { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
        /// <summary>
        /// Text rather than an enum; CancelPolicy defines the values "Refundable" and
        /// "NonRefundable".
        /// </summary>
        public string CnxPolicy { get; set; }
    }

    public class AddressType
    {
        public string[] AddressLines { get; set; }
    }

    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        /// <summary>
        /// Serialized as xs:dateTime text.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        public int SourceId { get; set; }
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string HotelDescription { get; set; }
        public string Address { get; set; }
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public Image[] Images { get; set; }
        public List<HotelFacilities> Facilities { get; set; }
        /// <summary>
        /// An array, so its size is fixed once set; Facilities is a List that can grow.
        /// </summary>
        public RoomsType[] RoomTypes { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
    }

    public class HotelFacilities
    {
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Has no members, so a set value serializes as an empty element and null is left out.
    /// </summary>
    public class BasicAmenity
    {
    }

    public class RoomsType
    {
        public string RoomTypeCode { get; set; }
        public string[] RoomType { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A missing element reads as false.
        /// </summary>
        public bool CheckCNX { get; set; }
        public bool CheckRatesMandatory { get; set; }
        public string FilterMealType { get; set; }
        public string BoardBasis { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal OriginalAmount { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public string CnxPolicy { get; set; }
    }

    public class CancelPenaltiesType
    {
        /// <summary>
        /// CancelPolicy.getDefaultCancelPolicy sets this to a single penalty running from now to
        /// the end date, with an empty AmountPercent. getCnxPolicy on an array reads only the first
        /// entry.
        /// </summary>
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CancelPenaltyType
    {
        /// <summary>
        /// getCnxPolicy compares the first penalty's Start with the local time. A Start tomorrow
        /// gives Refundable, while one an hour ago, or a missing array, gives NonRefundable.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public AmountPercentType AmountPercent { get; set; }
    }

    public class AmountPercentType
    {
        /// <summary>
        /// FullStay is the only basis. As the enum's first member it is also the value a new
        /// AmountPercentType holds.
        /// </summary>
        public AmountPercentTypeBasisType BasisType { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
        public int NmbrOfNights { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        FullStay
    }

    public class HotelBookRS
    {
        public string FileBookingId { get; set; }
        public string Status { get; set; }
        public string SupplierRef { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    /// <summary>
    /// Inherits the booking fields and adds the trace and a total kept as text.
    /// </summary>
    public class CheckRatesRS : HotelBookRS
    {
        public string TraceId { get; set; }
        public string TotalAmount { get; set; }
    }
}
