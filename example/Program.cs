/*
 * Runs one supplier job from the command line. The first argument picks the job, and the second
 * names an XML file that is deserialized into that job's request type. The adapter's answer is
 * printed to standard output. Veturis.HotelActionURL is taken from the VeturisURL appSetting
 * before the adapter is made. Bad usage and unknown jobs return 2, and a finished job returns 0.
 */
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Example
{
    /// <summary>Does the booking engine's part: reads a request, calls one job of the Veturis adapter and prints its answer.</summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument count prints the usage and returns before configuration or the
            // request file is read.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- search|rooms|checkrates|book|cancel REQUEST.xml");
                return 2;
            }
            Veturis.HotelActionURL = ConfigurationManager.AppSettings["VeturisURL"];
            IHotel hotel = new Veturis();
            string xml = File.ReadAllText(args[1]);
            switch (args[0])
            {
                case "search":
                    // Search fills a response passed by ref, so its list and filter are created
                    // here first.
                    HotelSearchRS response = new HotelSearchRS() { HotelStays = new List<HotelStay>(), Filter = new Filter() };
                    hotel.Search(Common.Deserialize<HotelSearchRQ>(xml), ref response);
                    Console.WriteLine(Common.Serialize(response));
                    break;
                case "rooms":
                    HotelSearchRQ request = Common.Deserialize<HotelSearchRQ>(xml);
                    // The rooms job reuses the search request type. A file without Request or
                    // HotelRef fails on this line, before Price runs.
                    Console.WriteLine(hotel.Price(request, request.Request.HotelRef.HotelId));
                    break;
                case "checkrates":
                    Console.WriteLine(hotel.CheckRates(Common.Deserialize<CheckRatesRQ>(xml)));
                    break;
                case "book":
                    Console.WriteLine(hotel.Book(Common.Deserialize<HotelBookRQ>(xml)));
                    break;
                case "cancel":
                    Console.WriteLine(hotel.CancelBookingRQRS(Common.Deserialize<HotelCancelRQRS>(xml)));
                    break;
                // This branch is reached only after the request file has been read.
                default:
                    Console.Error.WriteLine("unknown job " + args[0]);
                    return 2;
            }
            return 0;
        }
    }
}
