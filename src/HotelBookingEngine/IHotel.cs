/*
 * Declares the jobs a supplier adapter offers. Search fills a response the caller creates, and the
 * other jobs return text.
 */
namespace HotelBookingEngine
{
    public interface IHotel
    {
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        string CheckRates(CheckRatesRQ CheckRatesRequest);
        string Book(HotelBookRQ BookRequest);
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }

    public enum HotelSource
    {
        Veturis = 1
    }
}
