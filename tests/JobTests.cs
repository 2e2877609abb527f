/*
 * Drives the Veturis supplier end to end through the IHotel calls: search, price, check rates,
 * book and cancel. Every request is built from search.xml and dated 30 days ahead. The private
 * helpers chain: Book prices hotel 1001 and books its first room code, and the cancel test reuses
 * the supplier reference that a booking returns. All calls in one test share a TraceId, which keys
 * the log files, the booking row and the FileBookingId the assertions look for. The endpoint is
 * the static Veturis.HotelActionURL, which the constructor resets because two tests redirect it.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Each job through Veturis as the example joins it, against the stand-in and the sample content that stubs/start.sh brings up.</summary>
    public class JobTests
    {
        /// <summary>
        /// Shared by most helpers; the parallel test creates its own instances instead.
        /// </summary>
        private readonly IHotel Hotel = new Veturis();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own id, its own log
        /// files and its own booking row.
        /// </summary>
        private readonly string TraceId = Guid.NewGuid().ToString("N");
        private static readonly string LogPath = ConfigurationManager.AppSettings["LogPath"];
        private const int Nights = 3;

        public JobTests()
        {
            // HotelActionURL is static, so a test that points it elsewhere would otherwise leak
            // into later tests. The assembly attribute in RulesTests turns off parallel runs, so
            // no two tests change it at once.
            Veturis.HotelActionURL = ConfigurationManager.AppSettings["VeturisURL"];
        }

        private HotelSearchRQ SearchRequest()
        {
            // Reading the file on each call gives every caller a separate object, so changing a
            // password or meal type leaves other requests untouched. The stay runs from today+30
            // to today+33.
            HotelSearchRQ request = Common.Deserialize<HotelSearchRQ>(File.ReadAllText("search.xml"));
            request.TraceId = TraceId;
            request.Request.StayDateRange = new StayDateRange() { Start = DateTime.Today.AddDays(30), End = DateTime.Today.AddDays(30 + Nights) };
            return request;
        }

        private HotelSearchRS Search(HotelSearchRQ request, IHotel hotel = null)
        {
            // Search fills the response through ref, so its list and filter must exist beforehand.
            HotelSearchRS response = new HotelSearchRS() { HotelStays = new List<HotelStay>(), Filter = new Filter() };
            (hotel ?? Hotel).Search(request, ref response);
            return response;
        }

        private HotelRoomRS Rooms(string hotelId = "|1001")
        {
            HotelSearchRQ request = SearchRequest();
            request.Request.HotelRef = new HotelRef() { HotelId = hotelId };
            // The id keeps the leading pipe of the hotel codes that search returns. Extra
            // pipe-separated parts such as |BB narrow the boards, as the rooms test shows.
            return Common.Deserialize<HotelRoomRS>(Hotel.Price(request, request.Request.HotelRef.HotelId));
        }

        private T BookRequest<T>(string roomTypeCode) where T : HotelBookRQ, new()
        {
            HotelSearchRQ search = SearchRequest();
            GuestInfo[] adults = { new GuestInfo() { FirstName = "Ana", LastName = "Lopez" }, new GuestInfo() { FirstName = "Luis", LastName = "Lopez" } };
            // The constraint lets this same builder produce a CheckRatesRQ. Two rooms are sent,
            // both with the same two adults, and the second also has a child with a yyyyMMdd DOB.
            // Credentials, agent and dates come from a fresh search request, so they match the
            // priced stay.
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
            // Pricing first supplies a current room code, so every booking test books the first
            // board of hotel 1001.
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

            // 1000 has no price, 1003 takes one guest a room, 1004 is in the database only.
            Assert.Equal(new[] { "|1001", "|1002" }, stays.Select(x => x.BasicPropertyInfo.HotelCode));
            BasicPropertyInfoType hotel = stays[0].BasicPropertyInfo;
            Assert.Equal("Hotel Plaza Mayor", hotel.HotelName);
            Assert.Equal("Plaza Mayor 3, 28012 Madrid", Assert.Single(hotel.Address.AddressLines));
            Assert.Equal("4", hotel.StarRating);
            // Expected totals are traced as 60 × 3 × 2 × 1.1 = 396 for 1001 and 90 × 3 × 2 × 1.1 =
            // 594 for 1002.
            Assert.Equal(60m * Nights * 2 * 1.1m, stays[0].TotalAmount);
            Assert.Equal(CancelPolicy.Refundable, hotel.CnxPolicy);
            // 1002 lists its dearer board first.
            Assert.Equal(90m * Nights * 2 * 1.1m, stays[1].TotalAmount);
        }

        [Fact]
        public void SearchAsksEachDestinationAndCachesItsHotelsForTheMealFilter()
        {
            HotelSearchRQ request = SearchRequest();
            // Two comma-separated destination codes and the hotel ids, slash-joined as
            // GetVeturisHotelIds returns them, go into the first search.
            request.Request.HotelCity.VeturisCode = "MAD,MAD2";
            request.Request.HotelCity.VeturisHC = "1001/1002";
            Assert.Contains(Search(request).HotelStays, x => x.BasicPropertyInfo.HotelCode == "|1001");

            request.Request.MealType = "BB";
            // Loopback port 9 replaces the endpoint, so the meal-filtered search is expected to be
            // answered from the first search's results rather than a fresh post; only 1002 then
            // remains.
            Veturis.HotelActionURL = "http://127.0.0.1:9/";
            List<HotelStay> stays = Search(request).HotelStays;
            Assert.NotEmpty(stays);
            Assert.All(stays, x => Assert.Equal("|1002", x.BasicPropertyInfo.HotelCode));
        }

        [Fact]
        public void ConcurrentSearchesPostTheirOwnAccounts()
        {
            HotelSearchRQ[] requests = Enumerable.Range(0, 8).Select(i => SearchRequest()).ToArray();
            for (int i = 0; i < requests.Length; i++)
            {
                // Suffixing the index gives each parallel search its own trace id; odd-numbered
                // requests get a bad password.
                requests[i].TraceId += i;
                if (i % 2 == 1)
                    requests[i].AgentSupplierMapping[0].Password = "wrong";
            }
            int[] found = new int[requests.Length];

            // Each iteration uses its own Veturis and writes only its own slot. The alternating 2,
            // 0 result shows that each request is sent with its own credentials, not another
            // thread's.
            Parallel.For(0, requests.Length, i => found[i] = Search(requests[i], new Veturis()).HotelStays.Count);

            Assert.Equal(new[] { 2, 0, 2, 0, 2, 0, 2, 0 }, found);
        }

        [Fact]
        public void MealFilterReadsTheCachedSearch()
        {
            Search(SearchRequest());
            HotelSearchRQ request = SearchRequest();
            // Lowercase input still yields the uppercase BB code in Filter.Meals.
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
            // The stay starts at today+30, and the single penalty is expected to begin five days
            // earlier, at today+25.
            Assert.Equal(DateTime.Today.AddDays(30 - 3 - 2), Assert.Single(room.CancelPolicies.CancelPenalties).Start);
            Assert.Equal(CancelPolicy.NonRefundable, rooms.RoomTypes[2].CnxPolicy);
            // Every room code carries five pipe-separated fields, and BookRequest passes these
            // back as RoomTypeCode.
            Assert.All(rooms.RoomTypes, x => Assert.Equal(5, x.RoomTypeCode.Split('|').Length));
            Assert.Equal(new[] { "Bed and breakfast", "Bed and breakfast" }, Rooms("|1001|BB").RoomTypes.Select(x => x.BoardBasis));
        }

        [Fact]
        public void CheckRatesGivesTheTotalAndItsCancelPolicy()
        {
            // RoomTypes[1] is the first bed-and-breakfast board, priced 75 × 3 × 2 × 1.1 = 495,
            // and its penalty charges that full amount.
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
                // The status column is compared as the text True.
                Assert.Equal("True", command.ExecuteScalar());
            }
            // The response is logged under a folder for the FileBookingId, while the request goes
            // to the general Veturis log, which must name the first adult as client.
            Assert.True(File.Exists(Path.Combine(LogPath, "Bookings", "FB-" + TraceId, "Veturis", "Veturis", "Booking", $"RS_{TraceId}.xml")));
            string supplierRequest = File.ReadAllText(Path.Combine(LogPath, "Veturis", "Booking", $"RQ_{TraceId}.xml"));
            Assert.Contains("<client><name>Ana</name><surnames>Lopez</surnames>", supplierRequest);
            Assert.DoesNotContain("double bed", supplierRequest);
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
            // Renaming every mapping to HB leaves no Veturis credentials. Book then returns an
            // empty string, logs the miss to the trace's event file, and writes no booking folder
            // or request log.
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
            // Only the first mapping's password changes, and with it the search yields no hotels.
            request.AgentSupplierMapping[0].Password = "wrong";

            Assert.Empty(Search(request).HotelStays);
        }

        [Fact]
        public void CancellingAnUnknownBookingFindsNoReference()
        {
            // An unknown reference makes the cancel return this plain string instead of XML.
            Assert.Equal("No Reference Found!", Hotel.CancelBookingRQRS(CancelRequest("99999|nope")));
        }
    }
}
