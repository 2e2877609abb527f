/*
 * Request types the engine hands to a supplier adapter, shaped for XmlSerializer: each public
 * settable property becomes an element of the same name. HotelSearchRQ serves both search and room
 * pricing. CheckRatesRQ adds nothing to HotelBookRQ, so a rate check carries the same data as a
 * booking. Each request carries the agent's supplier mappings, which Credentials.getCredentials
 * searches by supplier code.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public Request Request { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public Agent Agent { get; set; }
    }

    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Miscellaneous { get; set; }
    }

    public class GeneralInfo
    {
        public string RequestedCurrency { get; set; }
    }

    public class CurrencyConversion
    {
        public string FromCurrency { get; set; }
        /// <summary>
        /// A decimal, so it is read from the element's invariant text, for example 1.25.
        /// </summary>
        public decimal CurrentConversionFactor { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }
        /// <summary>
        /// CancelPolicy.getCancelPolicyDeadLine starts a penalty this many days before the
        /// supplier's deadline. getCnxPolicy counts a deadline as refundable only if it lies beyond
        /// this many days from now.
        /// </summary>
        public int PrePaymentDeadline { get; set; }
    }

    public class Request
    {
        public string MealType { get; set; }
        public HotelRef HotelRef { get; set; }
        public HotelCity HotelCity { get; set; }
        /// <summary>
        /// Holds one entry per room group. Each guest line inside it also carries its own Rooms
        /// count.
        /// </summary>
        public RoomStayCandidatesType[] Rooms { get; set; }
        public StayDateRange StayDateRange { get; set; }
    }

    public class HotelRef
    {
        public string HotelId { get; set; }
    }

    public class HotelCity
    {
        public string VeturisCode { get; set; }
        public string VeturisHC { get; set; }
        public string CityName { get; set; }
        public string GTCityId { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
    }

    public class StayDateRange
    {
        /// <summary>
        /// Read as xs:dateTime text. A missing element leaves DateTime.MinValue.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCountType[] GuestCounts { get; set; }
    }

    public class GuestCountType
    {
        /// <summary>"10" adults, "8" children.</summary>
        public string PaxCode { get; set; }
        /// <summary>
        /// Kept as text, so a reader that sums guests must parse it.
        /// </summary>
        public string Count { get; set; }
        /// <summary>The children's ages, comma-separated.</summary>
        public string Age { get; set; }
        /// <summary>
        /// An int, so a missing element reads as 0.
        /// </summary>
        public int Rooms { get; set; }
    }

    public class HotelBookRQ
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string FileBookingId { get; set; }
        public Accommodation Accommodation { get; set; }
        public RoomInfo[] Rooms { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public Agent Agent { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
    }

    /// <summary>
    /// Adds no members, but XmlSerializer still expects the root element CheckRatesRQ, not
    /// HotelBookRQ.
    /// </summary>
    public class CheckRatesRQ : HotelBookRQ
    {
    }

    public class Accommodation
    {
        public string RoomTypeCode { get; set; }
    }

    public class RoomInfo
    {
        public GuestInfo[] Adults { get; set; }
        /// <summary>
        /// The XML element keeps this spelling, Childs.
        /// </summary>
        public GuestInfo[] Childs { get; set; }
    }

    public class GuestInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>yyyyMMdd</summary>
        public string DOB { get; set; }
    }

    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string FileBookingId { get; set; }
        public string SupplierRef { get; set; }
        public string CancelId { get; set; }
        public string CancelStatus { get; set; }
    }
}
