// Stand-in of the Veturis XML service, which can't be had here: a small HttpListener that takes the form Veturis.cs posts,
// checks the account it was started with and works out each answer from the request and the hotels in hotels.xml.
// Usage: dotnet run --project stubs -- URL USER PASSWORD AGENCYUSER AGENCYPASSWORD
using Core;
using HotelSources.HotelSearch;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace VeturisStub
{
    public class Program
    {
        static string[] Account;
        static XElement Content;
        static readonly HashSet<string> Objs = new HashSet<string>();
        static readonly Dictionary<string, string> Bookings = new Dictionary<string, string>();
        static int LastBookingId = 5000;

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8790/";
            Account = args.Skip(1).ToArray();
            Content = XElement.Load(Path.Combine(AppContext.BaseDirectory, "hotels.xml"));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("Veturis stand-in listening on " + url);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        answer = Answer(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 400;
                    Console.Write(ex.Message + " ");
                    answer = "<ErrorRS><Reason>" + SecurityElement.Escape(ex.Message) + "</Reason></ErrorRS>";
                }
                Console.WriteLine($"{DateTime.Now:s} {context.Response.StatusCode}");
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        static string Answer(NameValueCollection form)
        {
            string[] sent = { form["user"], form["password"], form["agencyUser"], form["agencyPassword"] };
            if (Account.Length != 4 || !sent.SequenceEqual(Account))
                throw new InvalidOperationException("Wrong credentials");
            XElement message = XElement.Parse(form["xmlRQ"] ?? string.Empty);
            XElement request = message.Element("Request");
            Console.Write(message.Name + " ");
            switch (message.Name.LocalName)
            {
                case "SearchAvailabilityRQ":
                    return Search(request);
                case "AdditionalInformationRQ":
                    return AdditionalInformation(request);
                case "BookingConfirmationRQ":
                    return Confirm(request);
                case "BookingCancellationRQ":
                    return Cancel(request);
                default:
                    throw new InvalidOperationException("Unknown message " + message.Name);
            }
        }

        static string Search(XElement request)
        {
            string checkIn = DateTime.Parse(request.Element("Check_in_date").Value, CultureInfo.InvariantCulture).ToString("yyyyMMdd");
            string checkOut = DateTime.Parse(request.Element("Check_out_date").Value, CultureInfo.InvariantCulture).ToString("yyyyMMdd");
            List<XElement> occupancies = request.Elements("Occupancy").ToList();
            string guests = string.Join(".", occupancies.Select(o => $"{o.Element("Rooms").Value}-{o.Element("Adults").Value}-{o.Element("Children").Value}" + string.Concat(o.Descendants("Age").Select(a => "-" + a.Value))));
            string[] ids = request.Element("HotelList").Value.Split('/');
            List<Hotel> hotels = new List<Hotel>();
            foreach (XElement hotel in Content.Elements("hotel").Where(h => ids.Contains((string)h.Attribute("id"))))
            {
                List<Room> rooms = hotel.Elements("room")
                    .Select((room, index) => new { room, index })
                    .Where(x => occupancies.All(o => (int)o.Element("Adults") + (int)o.Element("Children") <= (int)x.room.Attribute("guests")))
                    .Select(x => new Room()
                    {
                        RoomType = new RoomType() { Name = (string)x.room.Attribute("name") },
                        Board = x.room.Elements("board").Select(b => Offer($"{hotel.Attribute("id").Value}_{x.index}_{b.Attribute("type").Value}_{checkIn}_{checkOut}_{guests}").Board).ToList()
                    }).ToList();
                if (rooms.Count > 0)
                    hotels.Add(new Hotel() { HotelDetails = new HotelDetails() { ID = (string)hotel.Attribute("id"), Name = (string)hotel.Attribute("name") }, Accommodations = new Accommodations() { Room = rooms } });
            }
            if (hotels.Count == 0)
                return "<ResultadosRS><Response><hotels total=\"0\"/></Response></ResultadosRS>";
            string obj = Guid.NewGuid().ToString("N");
            Objs.Add(obj);
            return Common.Serialize(new ResultadosRS() { Currency = hotels[0].Accommodations.Room[0].Board[0].Currency, Response = new Response() { Obj = obj, Hotels = new Hotels() { Hotel = hotels } } });
        }

        /// <summary>The board that DATOS (hotel_room_boardtype_checkin_checkout_guests) names, priced for its stay and rooms.</summary>
        static (Board Board, string Room, string CheckIn) Offer(string datos)
        {
            try
            {
                string[] part = datos.Split('_');
                XElement hotel = Content.Elements("hotel").Single(h => (string)h.Attribute("id") == part[0]);
                XElement room = hotel.Elements("room").ElementAt(int.Parse(part[1]));
                XElement board = room.Elements("board").Single(b => (string)b.Attribute("type") == part[2]);
                DateTime checkIn = DateTime.ParseExact(part[3], "yyyyMMdd", CultureInfo.InvariantCulture);
                int nights = (DateTime.ParseExact(part[4], "yyyyMMdd", CultureInfo.InvariantCulture) - checkIn).Days;
                int rooms = part[5].Split('.').Sum(o => int.Parse(o.Split('-')[0]));
                string total = ((decimal)board.Attribute("price") * nights * rooms).ToString(CultureInfo.InvariantCulture);
                bool refundable = (string)board.Attribute("refundable") == "Y";
                return (new Board()
                {
                    DATOS = datos,
                    Currency = (string)hotel.Attribute("currency"),
                    PriceAgency = total,
                    Board_type = new Board_type() { ID = part[2] },
                    Refundable = refundable ? "Y" : "N",
                    Cancellation = refundable ? new Cancellation() { From = checkIn.AddDays(-(int)board.Attribute("freeDays")).ToString("yyyy-MM-dd"), Price = total } : null
                }, (string)room.Attribute("name"), checkIn.ToString("yyyy-MM-dd"));
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Unknown DATOS " + datos);
            }
        }

        static (Board Board, string Room, string CheckIn) KnownOffer(XElement request)
        {
            if (!Objs.Contains((string)request.Element("obj")))
                throw new InvalidOperationException("Unknown obj");
            return Offer((string)request.Element("DATOS"));
        }

        static string AdditionalInformation(XElement request)
        {
            (Board board, string room, string checkIn) = KnownOffer(request);
            HotelSources.CheckRates.Period period = new HotelSources.CheckRates.Period() { From = board.Cancellation?.From ?? DateTime.Today.ToString("yyyy-MM-dd"), To = checkIn, Amount = board.PriceAgency };
            return Common.Serialize(new HotelSources.CheckRates.AdditionalInformationRS()
            {
                PriceAgency = board.PriceAgency,
                AdditionalInformation = new HotelSources.CheckRates.AdditionalInformation()
                {
                    Rooms = new HotelSources.CheckRates.Rooms() { Room = new string[] { room } },
                    Cancellation = new HotelSources.CheckRates.Cancellation() { Period = new[] { period } }
                }
            });
        }

        static string Confirm(XElement request)
        {
            Board board = KnownOffer(request).Board;
            string guests = string.Join(", ", request.Element("paxes").Elements("pax").Select(p => p.Element("name").Value + " " + p.Element("surname").Value));
            string id = (++LastBookingId).ToString();
            string code = Guid.NewGuid().ToString("N").Substring(0, 8);
            Bookings[id] = code;
            Console.Write($"booked {id}: {board.DATOS} for {guests}, reference {(string)request.Element("Reference")}, price {(string)request.Element("PriceChange")} ");
            return Common.Serialize(new HotelSources.Booking.BookingConfirmationRS() { BookingID = id, SecurityCode = code, ConfirmationStatus = "1" });
        }

        static string Cancel(XElement request)
        {
            string id = (string)request.Element("BookingID");
            if (!Bookings.TryGetValue(id ?? string.Empty, out string code) || code != (string)request.Element("SecurityCode"))
                throw new InvalidOperationException("Unknown booking");
            Bookings.Remove(id);
            return Common.Serialize(new HotelSources.BookingCancel.BookingCancellationRS() { BookingStatus = "A" });
        }
    }
}
