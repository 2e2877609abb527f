/*
 * Maps the supplier's XML answers to classes for XmlSerializer, one namespace per job: search
 * results, additional information for rate checks, booking confirmation and cancellation. Element
 * names follow the property names, except hotels, which is lower-case. A list or array marked
 * [XmlElement] reads repeated child elements directly without a wrapper, so several Hotel children
 * sit inside hotels. Prices, dates and flags stay text for callers to parse.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

// Veturis's answers as XmlSerializer reads them. An empty search answer holds <hotels total="0"/>; an error answer's root is ErrorRS.
namespace HotelSources.HotelSearch
{
    /// <summary>
    /// Deserializing an ErrorRS answer as this type throws InvalidOperationException, because the
    /// root name differs.
    /// </summary>
    public class ResultadosRS
    {
        public string Currency { get; set; }
        public Response Response { get; set; }
    }

    public class Response
    {
        public string Obj { get; set; }
        /// <summary>
        /// The total attribute of an empty answer has no property here, so it is ignored.
        /// </summary>
        [XmlElement("hotels")]
        public Hotels Hotels { get; set; }
    }

    public class Hotels
    {
        [XmlElement]
        public List<Hotel> Hotel { get; set; }
    }

    public class Hotel
    {
        public HotelDetails HotelDetails { get; set; }
        public Accommodations Accommodations { get; set; }
    }

    public class HotelDetails
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class Accommodations
    {
        /// <summary>
        /// Each Room child of Accommodations becomes one list entry, in document order.
        /// </summary>
        [XmlElement]
        public List<Room> Room { get; set; }
    }

    public class Room
    {
        public RoomType RoomType { get; set; }
        /// <summary>
        /// A room may carry several Board elements, read straight into this list.
        /// </summary>
        [XmlElement]
        public List<Board> Board { get; set; }
    }

    public class RoomType
    {
        public string Name { get; set; }
    }

    public class Board
    {
        public string DATOS { get; set; }
        public string Currency { get; set; }
        public string PriceAgency { get; set; }
        public Board_type Board_type { get; set; }
        public string Refundable { get; set; }
        public Cancellation Cancellation { get; set; }
    }

    public class Board_type
    {
        public string ID { get; set; }
    }

    public class Cancellation
    {
        public string From { get; set; }
        public string Price { get; set; }
    }
}

namespace HotelSources.CheckRates
{
    public class AdditionalInformationRS
    {
        public string PriceAgency { get; set; }
        public AdditionalInformation AdditionalInformation { get; set; }
    }

    public class AdditionalInformation
    {
        public Rooms Rooms { get; set; }
        public Cancellation Cancellation { get; set; }
    }

    public class Rooms
    {
        /// <summary>
        /// Each Room child becomes one string, in order.
        /// </summary>
        [XmlElement]
        public string[] Room { get; set; }
    }

    public class Cancellation
    {
        /// <summary>
        /// Each Period child becomes one entry, in order.
        /// </summary>
        [XmlElement]
        public Period[] Period { get; set; }
    }

    public class Period
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Amount { get; set; }
    }
}

namespace HotelSources.Booking
{
    public class BookingConfirmationRS
    {
        public string BookingID { get; set; }
        public string SecurityCode { get; set; }
        public string ConfirmationStatus { get; set; }
    }
}

namespace HotelSources.BookingCancel
{
    public class BookingCancellationRS
    {
        public string BookingStatus { get; set; }
    }
}
