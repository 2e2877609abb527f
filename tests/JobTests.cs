using Core;
using HotelBookingEngine;
using HotelSources;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Each job through Veturis as the example joins it, against the stand-in and the sample content that stubs/start.sh brings up.</summary>
    public class JobTests
    {
        private readonly IHotel Hotel = new Veturis();
        private readonly string TraceId = Guid.NewGuid().ToString("N");
        private static readonly string LogPath = ConfigurationManager.AppSettings["LogPath"];
        private const int Nights = 3;

        public JobTests()
        {
            Veturis.HotelActionURL = ConfigurationManager.AppSettings["VeturisURL"];
        }

        private HotelSearchRQ SearchRequest()
        {
            HotelSearchRQ request = Common.Deserialize<HotelSearchRQ>(File.ReadAllText("search.xml"));
            request.TraceId = TraceId;
            request.Request.StayDateRange = new StayDateRange() { Start = DateTime.Today.AddDays(30), End = DateTime.Today.AddDays(30 + Nights) };
            return request;
        }

        private HotelSearchRS Search(HotelSearchRQ request)
        {
            HotelSearchRS response = new HotelSearchRS() { HotelStays = new List<HotelStay>(), Filter = new Filter() };
            Hotel.Search(request, ref response);
            return response;
        }

        private HotelRoomRS Rooms()
        {
            HotelSearchRQ request = SearchRequest();
            request.Request.HotelRef = new HotelRef() { HotelId = "|1001" };
            return Common.Deserialize<HotelRoomRS>(Hotel.Price(request, request.Request.HotelRef.HotelId));
        }

        private T BookRequest<T>(string roomTypeCode) where T : HotelBookRQ, new()
        {
            HotelSearchRQ search = SearchRequest();
            GuestInfo[] adults = { new GuestInfo() { FirstName = "Ana", LastName = "Lopez" }, new GuestInfo() { FirstName = "Luis", LastName = "Lopez" } };
            return new T()
            {
                TraceId = TraceId,
                AgentSupplierMapping = search.AgentSupplierMapping,
                FileBookingId = "FB-" + TraceId,
                Accommodation = new Accommodation() { RoomTypeCode = roomTypeCode },
                Rooms = new[] { new RoomInfo() { Adults = adults }, new RoomInfo() { Adults = adults, Childs = new[] { new GuestInfo() { FirstName = "Eva", LastName = "Lopez", DOB = "20200131" } } } },
                StayDateRange = search.Request.StayDateRange,
                Agent = search.Agent,
                GeneralInfo = search.GeneralInfo,
                CurrencyConversion = search.CurrencyConversion
            };
        }

        private HotelBookRS Book()
        {
            return Common.Deserialize<HotelBookRS>(Hotel.Book(BookRequest<HotelBookRQ>(Rooms().RoomTypes[0].RoomTypeCode)));
        }

        private HotelCancelRQRS CancelRequest(string supplierRef)
        {
            return new HotelCancelRQRS() { TraceId = TraceId, AgentSupplierMapping = SearchRequest().AgentSupplierMapping, FileBookingId = "FB-" + TraceId, SupplierRef = supplierRef };
        }

        [Fact]
        public void SearchJoinsStaticContentToTheStandInsHotels()
        {
            List<HotelStay> stays = Search(SearchRequest()).HotelStays;

            // 1003 takes one guest a room, 1004 is in the database only.
            Assert.Equal(new[] { "|1001", "|1002" }, stays.Select(x => x.BasicPropertyInfo.HotelCode));
            BasicPropertyInfoType hotel = stays[0].BasicPropertyInfo;
            Assert.Equal("Hotel Plaza Mayor", hotel.HotelName);
            Assert.Equal("Plaza Mayor 3, 28012 Madrid", Assert.Single(hotel.Address.AddressLines));
            Assert.Equal("4", hotel.StarRating);
            Assert.Equal(60m * Nights * 2 * 1.1m, stays[0].TotalAmount);
        }

        [Fact]
        public void MealFilterReadsTheCachedSearch()
        {
            Search(SearchRequest());
            HotelSearchRQ request = SearchRequest();
            request.Request.MealType = "bb";
            Veturis.HotelActionURL = "http://127.0.0.1:9/";

            HotelSearchRS response = Search(request);

            Assert.Equal("|1002", Assert.Single(response.HotelStays).BasicPropertyInfo.HotelCode);
            Assert.Equal("BB", response.Filter.Meals);
        }

        [Fact]
        public void RoomsListEachBoardWithItsPriceAndPolicy()
        {
            HotelRoomRS rooms = Rooms();

            Assert.Equal(2, rooms.Images.Length);
            Assert.Contains(rooms.Facilities, x => x.Description == "Free WiFi");
            Assert.Equal("A four-star hotel on the Plaza Mayor.", rooms.HotelDescription);
            Assert.Equal(new[] { "Accommodation Only", "Bed and breakfast", "Bed and breakfast" }, rooms.RoomTypes.Select(x => x.BoardBasis));
            RoomsType room = rooms.RoomTypes[0];
            Assert.Equal(60m * Nights * 2 * 1.1m, room.TotalPrice);
            Assert.Equal(new[] { "Double Room", "Double Room" }, room.RoomType);
            Assert.Equal(CancelPolicy.Refundable, room.CnxPolicy);
            Assert.Equal(DateTime.Today.AddDays(30 - 3 - 2), Assert.Single(room.CancelPolicies.CancelPenalties).Start);
            Assert.Equal(CancelPolicy.NonRefundable, rooms.RoomTypes[2].CnxPolicy);
            Assert.All(rooms.RoomTypes, x => Assert.Equal(5, x.RoomTypeCode.Split('|').Length));
        }

        [Fact]
        public void CheckRatesGivesTheTotalAndItsCancelPolicy()
        {
            string code = Rooms().RoomTypes[1].RoomTypeCode;

            CheckRatesRS response = Common.Deserialize<CheckRatesRS>(Hotel.CheckRates(BookRequest<CheckRatesRQ>(code)));

            Assert.Equal("Success", response.Status);
            Assert.Equal(75m * Nights * 2 * 1.1m, Convert.ToDecimal(response.TotalAmount));
            CancelPenaltyType penalty = Assert.Single(response.CancelPolicies.CancelPenalties);
            Assert.Equal(DateTime.Today.AddDays(30 - 3 - 2), penalty.Start);
            Assert.Equal(75m * Nights * 2 * 1.1m, penalty.AmountPercent.Amount);
        }

        [Fact]
        public void BookConfirmsRecordsAndCopiesTheLogs()
        {
            HotelBookRS response = Book();

            Assert.Equal("Success", response.Status);
            Assert.Matches(@"^\d+\|\w+$", response.SupplierRef);
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["HotelDb"].ConnectionString))
            {
                connection.Open();
                NpgsqlCommand command = new NpgsqlCommand("SELECT status FROM booking_detail WHERE file_booking_id = @id AND trace_id = @trace", connection);
                command.Parameters.AddWithValue("id", "FB-" + TraceId);
                command.Parameters.AddWithValue("trace", TraceId);
                Assert.Equal("True", command.ExecuteScalar());
            }
            Assert.True(File.Exists(Path.Combine(LogPath, "Bookings", "FB-" + TraceId, "Veturis", "Veturis", "Booking", $"RS_{TraceId}.xml")));
        }

        [Fact]
        public void CancelConfirmsTheBooking()
        {
            HotelCancelRQRS response = Common.Deserialize<HotelCancelRQRS>(Hotel.CancelBookingRQRS(CancelRequest(Book().SupplierRef)));

            Assert.Equal("Confirmed", response.CancelStatus);
            Assert.Equal("FB-" + TraceId, response.CancelId);
        }

        [Fact]
        public void WithoutAVeturisMappingNothingIsPosted()
        {
            HotelBookRQ request = BookRequest<HotelBookRQ>("datos|obj|1");
            request.AgentSupplierMapping.ForEach(x => x.SupplierCode = "HB");

            Assert.Equal(string.Empty, Hotel.Book(request));
            Assert.Contains("Credentials Not Found", File.ReadAllText(Path.Combine(LogPath, "Events", TraceId + ".log")));
            Assert.False(Directory.Exists(Path.Combine(LogPath, "Bookings", "FB-" + TraceId)));
            Assert.False(File.Exists(Path.Combine(LogPath, "Veturis", "Booking", $"RQ_{TraceId}.xml")));
        }

        [Fact]
        public void TheStandInRefusesAWrongPassword()
        {
            HotelSearchRQ request = SearchRequest();
            request.AgentSupplierMapping[0].Password = "wrong";

            Assert.Empty(Search(request).HotelStays);
        }

        [Fact]
        public void CancellingAnUnknownBookingFindsNoReference()
        {
            Assert.Equal("No Reference Found!", Hotel.CancelBookingRQRS(CancelRequest("99999|nope")));
        }
    }
}
