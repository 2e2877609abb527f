/*
 * Connects the booking engine's hotel interface to one XML supplier through form-encoded HTTPS
 * posts for search, room pricing, rate check, booking and cancellation. Search builds availability
 * requests from the shared search request and sends them either in batches of hotel ids or once
 * per destination code. It deserializes the returned hotels and turns the cheapest board of each
 * hotel into a HotelStay, caching the raw hotel list so a later meal-type filter can rerun without
 * a new supplier call. Price queries one hotel again and emits room types whose RoomTypeCode
 * carries the supplier's DATOS, obj, price and an encoded info segment. CheckRates, Book and
 * CancelBookingRQRS read those pieces back by position. Instance fields carry the credentials,
 * trace id, current request and conversion rate from one call to the next, so the search, price,
 * rate-check, book and cancel methods load credentials and set the trace id before they contact
 * the supplier.
 */
using Core;
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace HotelSources
{
    /// <summary>
    /// Supplier adapter behind the engine's IHotel contract. It keeps per-call state in instance
    /// fields, so one instance should not serve two requests at once.
    /// </summary>
    public class Veturis : HotelBookingEngine.IHotel
    {
        #region Variables
        /// <summary>
        /// Filled by reference in getCredentials and posted as the user and password form fields on
        /// every supplier call.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        /// <summary>
        /// Holds the agency user and agency password separated by '$'; the HTTP helpers split it
        /// and take parts 0 and 1.
        /// </summary>
        public string miscellaneous = string.Empty;
        /// <summary>
        /// Single endpoint for every operation; the XML root element in the posted body, not the
        /// URL, selects the operation.
        /// </summary>
        public static string HotelActionURL = "https://xmlservices.veturis.com/xmlWebServices.php";
        /// <summary>
        /// Set by Search and Price before any request building. GetSearchRQ, GetSearchRS and
        /// GetRoomRS read the rooms, city, currency and agent from it, so they must not run before
        /// it is assigned.
        /// </summary>
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// Key used in every audit file name and log entry. Search_Filter and CheckRatesRS look up
        /// files saved under this value by earlier calls, so it must match the trace id of the
        /// original search.
        /// </summary>
        string traceid = string.Empty;
        /// <summary>
        /// Multiplier from the supplier currency to the requested currency. It is assigned only
        /// when the currencies differ, so on a match it keeps the value it already holds, which is
        /// 1 on a fresh instance.
        /// </summary>
        decimal ConversionRate = 1;
        #endregion
        public Veturis()
        {
        }

        #region Search Request/Response
        /// <summary>
        /// Fills response.HotelStays for a city search, or reapplies a meal-type filter to a cached
        /// result. Exceptions are logged rather than thrown, so the caller always gets back the
        /// response it passed in, possibly unchanged.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {

                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // Stored before any request is built, because GetSearchRQ and GetSearchRS read
                    // the request from the field and not from the parameter.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // Calls the supplier when no meal type is requested and no raw result is
                    // cached for this trace id, or when a specific hotel is asked for. Otherwise a
                    // meal-type refinement of an earlier search is served from the cache by
                    // Search_Filter.
                    if ((string.IsNullOrEmpty(_searchRequest.Request.MealType) && !Audit.IsExist($@"Veturis/Search/RS_{traceid}")) || _searchRequest.Request.HotelRef != null)
                    {
                        try
                        {
                            // A comma-separated destination code means several supplier
                            // destinations make up one city; each code gets its own request and
                            // the hotels are merged.
                            if (pSearchRequest.Request.HotelCity.VeturisCode.Contains(","))
                            {
                                string RequestXml = string.Empty;
                                string ResponseXml = string.Empty;
                                HotelSearchRS cityResponse = new HotelSearchRS();
                                cityResponse.HotelStays = new List<HotelStay>();
                                cityResponse.Filter = response.Filter;
                                List<HotelSearch.Hotel> CityHotels = new List<HotelSearch.Hotel>();
                                // Codes are queried in parallel. RequestXml, ResponseXml and
                                // CityHotels are shared across threads, so every write to them
                                // happens inside the lock on CityHotels.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.VeturisCode.Split(','), CityCode =>
                                {
                                    // GetSearchRQ takes the hotel list from VeturisHC on the
                                    // shared request; the CityCode argument does not appear in the
                                    // generated XML.
                                    string pSearchRQ = GetSearchRQ(CityCode);
                                    string pCityRS = string.Empty;
                                    if (GetSupplierRS(pSearchRQ, HotelActionURL, ref pCityRS))
                                    {
                                        List<HotelSearch.Hotel> DestinationHotels = new List<HotelSearch.Hotel>();
                                        // Reuses the task-based parser by wrapping the response in
                                        // an already completed task, so the same skip and parse
                                        // rules apply to this path.
                                        CollectHotels(new[] { Task.FromResult(pCityRS) }, DestinationHotels);
                                        lock (CityHotels)
                                        {
                                            RequestXml += pSearchRQ;
                                            ResponseXml += pCityRS;
                                            CityHotels.AddRange(DestinationHotels);
                                        }
                                    }
                                    else
                                    {
                                        // A failed code is audited under its own file names, with
                                        // the code prefixed to the trace id, so it does not
                                        // overwrite the combined files written below.
                                        Audit.SaveXml($@"Veturis/Search/RQ_{CityCode}{traceid}", pSearchRQ);
                                        Audit.SaveXml($@"Veturis/Search/RS_{CityCode}{traceid}", pCityRS);
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "Veturis", false, pSearchRQ, pCityRS, 0, 0);
                                    }
                                });
                                // Only after every code has finished does the merged list become
                                // HotelStays. SupplierCount and ParseCount are filled by reference
                                // for the audit entry.
                                GetSearchRS(CityHotels, ref cityResponse, ref SupplierCount, ref ParseCount);
                                if (cityResponse != null && cityResponse.HotelStays != null && cityResponse.HotelStays.Count > 0)
                                {
                                    // The merged request, the serialized hotel list and the audit
                                    // success entry are written only when at least one stay was
                                    // produced. A later meal-type search for this trace id
                                    // therefore finds a cache only in that case.
                                    Audit.SaveXml($@"Veturis/Search/RQ_{traceid}", "<HotelRequests>" + RequestXml + "</HotelRequests>");
                                    Audit.SaveXml($@"Veturis/Search/RS_{traceid}", Core.Common.Serialize<List<HotelSearch.Hotel>>(CityHotels));
                                    // Appends to any stays already in the caller's response
                                    // instead of replacing them.
                                    response.HotelStays = response.HotelStays.Concat(cityResponse.HotelStays).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "Veturis", true, "<HotelRequests>" + RequestXml + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                List<string> HotelIds = new List<string>();
                                List<Task<string>> SearchTasks = new List<Task<string>>();
                                List<HotelSearch.Hotel> Hotels = new List<HotelSearch.Hotel>();
                                HotelStaticData hsd = new HotelStaticData();
                                // The static-data query returns one cell holding every supplier
                                // hotel id for the city, joined by '/'. An empty result table
                                // makes Rows[0] throw, and the inner catch logs that.
                                HotelIds.AddRange(hsd.GetVeturisHotelIds(_searchRequest.Request.HotelCity.CityName).Tables[0].Rows[0][0].ToString().Split('/'));
                                int SkipCount = 0;
                                // Ids are sent in batches of at most 100. For example, 250 ids
                                // give Math.Ceiling(2.5) = 3 batches of 100, 100 and 50.
                                for (int batch = 0; batch < Math.Ceiling(HotelIds.Count / 100d); batch++)
                                {
                                    List<string> BatchIds = HotelIds.Skip(SkipCount).Take(100).ToList();
                                    // VeturisHC must be set before GetSearchRQ runs, because that
                                    // is where the request takes its HotelList from. The finished
                                    // XML is kept in a per-iteration local, so each task posts its
                                    // own batch even though the shared field is then overwritten.
                                    _searchRequest.Request.HotelCity.VeturisHC = string.Join("/", BatchIds);
                                    string _searchRQ = GetSearchRQ();
                                    SearchTasks.Add(Task.Factory.StartNew(() => httpPost(_searchRQ, HotelActionURL)));
                                    SkipCount += 100;
                                }
                                Task<string>[] Results = SearchTasks.ToArray();
                                // Waits at most 20 seconds in total. Tasks still running after
                                // that are not RanToCompletion, so CollectHotels skips them and
                                // the search goes on with the batches that did finish.
                                Task.WaitAll(Results, TimeSpan.FromSeconds(20));
                                CollectHotels(Results, Hotels);
                                GetSearchRS(Hotels, ref response, ref SupplierCount, ref ParseCount);
                                // The raw list is cached on every run of this branch, even when it
                                // is empty. Search_Filter later deserializes it from this name.
                                Audit.SaveXml($@"Veturis/Search/RS_{traceid}", Core.Common.Serialize<List<HotelSearch.Hotel>>(Hotels));
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Search.ToString(), $@"error while generating search request: Exception - {ex.Message}", ex.ToString(), "Veturis", false, "", "", 0, 0);
                        }
                    }
                    else
                    {
                        // Serves a meal-type refinement from the cached hotel list without
                        // contacting the supplier.
                        Search_Filter(ref response);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "Veturis", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Deserializes every finished response into hotelList and appends its hotels. Faulted,
        /// cancelled or still-running tasks, empty bodies and supplier error documents are skipped,
        /// and a parse failure in one response is logged without stopping the others.
        /// </summary>
        private void CollectHotels(Task<string>[] tasks, List<HotelSearch.Hotel> hotelList)
        {
            foreach (Task<string> task in tasks)
            {
                if (task.IsCompleted && task.Status == TaskStatus.RanToCompletion)
                {
                    string result = task.Result;
                    // Bodies containing an ErrorRS element are supplier errors, not result sets,
                    // and would not deserialize as ResultadosRS.
                    if (string.IsNullOrWhiteSpace(result) || result.Contains("<ErrorRS"))
                    {
                        continue;
                    }
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(HotelSearch.ResultadosRS));
                        StringReader reader = new StringReader(result);
                        HotelSearch.ResultadosRS searchResult = (HotelSearch.ResultadosRS)serializer.Deserialize(reader);
                        // A response that parsed but has no hotels element adds nothing.
                        if (searchResult.Response.Hotels != null)
                            hotelList.AddRange(searchResult.Response.Hotels.Hotel);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Search.ToString(), $@"exception while parsing search response: Exception - {ex.Message}", ex.ToString(), "Veturis", false, "", result, 0, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the stays from the hotel list that Search cached for the current trace id, so
        /// GetSearchRS can apply the meal type now set on the request. A missing or unreadable
        /// cache is logged, and the response is left as it was.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string pSearchRS = string.Empty;
                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    pSearchRS = Audit.FetchHotelXml($@"Veturis/Search/RS_{traceid}");
                    XmlSerializer serializer = new XmlSerializer(typeof(List<HotelSearch.Hotel>));
                    StringReader reader = new StringReader(pSearchRS);
                    List<HotelSearch.Hotel> Hotels = (List<HotelSearch.Hotel>)serializer.Deserialize(reader);
                    GetSearchRS(Hotels, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Search.ToString(), $@"exception while applying mealtype filter: Exception- {ex.Message}", ex.ToString(), "Veturis", false, Core.Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Returns a serialized HotelRoomRS listing every room and board of one hotel, or an empty
        /// or error string on failure. The HotelId parameter is split on '|' and part 1 is taken as
        /// the supplier hotel id, matching the "|id" form that GetSearchRS writes into HotelCode.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string RoomResponse = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string pPriceRQ = string.Empty;
                string pPriceRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // A HotelId with no '|' makes index 1 throw. The catch logs it and pPriceRQ
                    // stays empty, and the empty request is still posted below.
                    _searchRequest.Request.HotelCity.VeturisHC = HotelId.Split('|')[1];
                    pPriceRQ = GetSearchRQ();
                    Audit.SaveXml($@"Veturis/Rooms/RQ_{traceid}", pPriceRQ);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Rooms.ToString(), $@"error while generating search request: Exception - {ex.Message}", ex.ToString(), "Veturis", false, "", "", 0, 0);
                }
                // pPriceRS is still empty at this point, so the supplier call decides which branch
                // runs.
                if (pPriceRS != string.Empty || GetSupplierRS(pPriceRQ, HotelActionURL, ref pPriceRS))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(pPriceRQ))
                        {
                            Audit.SaveXml($@"Veturis/Rooms/RS_{traceid}", pPriceRS);
                        }
                        // GetRoomRS is given the hotel reference from the request, whose third '|'
                        // part may carry a meal filter, rather than the HotelId argument.
                        RoomResponse = GetRoomRS(pPriceRS, pSearchRequest.Request.HotelRef.HotelId);
                        // This parsed room list is what CheckRatesRS later reloads and updates for
                        // the chosen room, so the file name has to stay in step with the one used
                        // there.
                        Audit.SaveXml($@"Rooms/ParseRS_{traceid}_{HotelSource.Veturis}", RoomResponse);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Rooms.ToString(), $@"exception while parsing response: Exception - {ex.Message}", ex.ToString(), "Veturis", false, pPriceRQ, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Rooms.ToString(), " exception while supplier interation: Exception ", string.Empty, "Veturis", false, pPriceRQ, pPriceRS, 0, 0);
            }
            else
                Audit.Add(traceid, EventType.Rooms.ToString(), "Credentials Not Found", string.Empty, "Veturis", false, "", "", 0, 0);
            return RoomResponse;
        }
        /// <summary>
        /// Fetches up to 1000 hotels for one destination code by posting an empty XML body to the
        /// endpoint with query-string parameters. A comma-separated city code means the CityCode
        /// argument is used instead of the stored code. It returns the raw response, or a fixed
        /// message on failure or on an empty result.
        /// </summary>
        private string GetHotelIdByDestCodeRQ(string CityCode = "")
        {
            string pHotelIdRS = string.Empty;
            try
            {
                string DestinationCode = _searchRequest.Request.HotelCity.VeturisCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.VeturisCode;
                if (GetSupplierRS("", HotelActionURL + "?fields=All&destinationCode=" + DestinationCode + "&language=ENG&from=1&to=1000", ref pHotelIdRS))
                {
                    return pHotelIdRS;
                }
                return "No HotelId Found!";
            }
            catch
            {
                return "No HotelId Found!";
            }
        }
        /// <summary>
        /// Posts one XML request and returns the raw body. On a WebException it returns the error
        /// response body when there is one and the exception message otherwise, so callers receive
        /// text in every case and must recognise errors from the content.
        /// </summary>
        private string httpPost(string pRequest, string HotelActionURL)
        {
            // These are process-wide settings on ServicePointManager. Setting them here affects
            // every other HTTP connection in the process as well.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(HotelActionURL);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Accept = "*/*";
                httpWebRequest.Timeout = 60000;
                // The XML travels as the URL-encoded xmlRQ form field next to the four credential
                // fields. miscellaneous must contain a '$', because otherwise index 1 throws
                // IndexOutOfRangeException, which this method does not catch, and the exception
                // reaches the caller.
                string postData = "xmlRQ=" + HttpUtility.UrlEncode(pRequest) + "&user=" + HttpUtility.UrlEncode(_userName) + "&password=" + HttpUtility.UrlEncode(_password) + "&agencyUser=" + HttpUtility.UrlEncode(miscellaneous.Split('$')[0]) + "&agencyPassword=" + HttpUtility.UrlEncode(miscellaneous.Split('$')[1]) + "&language=" + HttpUtility.UrlEncode("en");
                var data = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = data.Length;
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // The 60-second Timeout covers obtaining the response; a slower supplier raises a
                // WebException, which is handled below.
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    return streamReader.ReadToEnd();
            }

            catch (WebException WE)
            {
                if (WE.Response != null)
                {
                    using (Stream responseStream = WE.Response.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream))
                            return streamReader.ReadToEnd();
                    }
                }
                else
                    return WE.Message;
            }
        }
        /// <summary>
        /// Same post as httpPost, but it reports success as a bool and writes the body into
        /// pSupplierRS. It returns false when the body contains the supplier's empty hotels
        /// element, so a valid but empty search counts as failure, and also on any WebException.
        /// </summary>
        private bool GetSupplierRS(string pRequest, string HotelActionURL, ref string pSupplierRS)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(HotelActionURL);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Accept = "*/*";
                httpWebRequest.Timeout = 60000;
                string postData = "xmlRQ=" + HttpUtility.UrlEncode(pRequest) + "&user=" + HttpUtility.UrlEncode(_userName) + "&password=" + HttpUtility.UrlEncode(_password) + "&agencyUser=" + HttpUtility.UrlEncode(miscellaneous.Split('$')[0]) + "&agencyPassword=" + HttpUtility.UrlEncode(miscellaneous.Split('$')[1]) + "&language=" + HttpUtility.UrlEncode("en");
                var data = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = data.Length;
                using (var stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    pSupplierRS = streamReader.ReadToEnd();
                // The supplier answers an empty availability with an element whose total attribute
                // is "0". Callers then take their failure branch, although pSupplierRS still holds
                // the body.
                if (pSupplierRS.Contains("<hotels total=\"0\"/>"))
                    return false;
                return true;
            }
            catch (WebException WE)
            {
                if (WE.Response != null)
                {
                    using (Stream responseStream = WE.Response.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream))
                            pSupplierRS = streamReader.ReadToEnd();

                    }

                }
                else
                {
                    pSupplierRS = WE.Message;
                }
                // On a transport error the caller receives the engine's serialized error document
                // built from the supplier's error body or the exception message, not the raw text.
                pSupplierRS = Audit.SerializeError(pSupplierRS, traceid);
                return false;
            }
        }
        /// <summary>
        /// Loads the user, password and agency pair for the supplier key "VET" from the agent's
        /// mappings into the instance fields. It returns false when no mapping is found, and every
        /// caller then logs "Credentials Not Found" and stops.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref miscellaneous, traceid, "VET");
        }

        /// <summary>
        /// Builds the availability XML for the hotels listed in VeturisHC, the stay dates and the
        /// requested occupancy. Identical rooms are merged into one Occupancy element with a room
        /// count, and differing rooms get one element each.
        /// </summary>
        private string GetSearchRQ(string CityCode = "")
        {
            StringBuilder pSearchRQ = new StringBuilder();
            Request request = _searchRequest.Request;
            List<GuestCountType> lstGuestCountTypes = new List<GuestCountType>();
            foreach (RoomStayCandidatesType room in request.Rooms)
            {
                GuestCountType oGuestCountType = new GuestCountType();
                // Adults are the guest count with PaxCode "10", and First throws when a room has
                // none. Children are the entry with PaxCode "8", whose Age holds the
                // comma-separated child ages.
                oGuestCountType.Count = room.GuestCounts.Where(x => x.PaxCode == "10").First().Count.ToString();
                GuestCountType childCount = room.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (childCount != null)
                {
                    oGuestCountType.Age = childCount.Age;
                }
                oGuestCountType.Rooms = 1;
                lstGuestCountTypes.Add(oGuestCountType);
            }
            pSearchRQ.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            pSearchRQ.Append("<SearchAvailabilityRQ version=\"2.0\" language=\"ENG\">");
            pSearchRQ.Append("<Request>");
            pSearchRQ.Append("<HotelList>");
            pSearchRQ.Append(_searchRequest.Request.HotelCity.VeturisHC);
            pSearchRQ.Append("</HotelList>");
            // Dates go out as yyyy-MM-dd, the format the supplier request uses.
            pSearchRQ.Append("<Check_in_date>" + request.StayDateRange.Start.ToString("yyyy-MM-dd") + "</Check_in_date>");
            pSearchRQ.Append("<Check_out_date>" + request.StayDateRange.End.ToString("yyyy-MM-dd") + "</Check_out_date>");
            bool SameRooms = false;
            // A single room is never treated as a merged combination, so it takes the per-room
            // branch and gets Rooms = 1.
            if (lstGuestCountTypes.Count >= 2)
            {
                SameRooms = IsSameRoomCombination(lstGuestCountTypes.ToArray());
            }
            //Occupancy
            if (SameRooms)
            {
                pSearchRQ.Append("<Occupancy>");
                pSearchRQ.Append("<Rooms>" + lstGuestCountTypes.Count.ToString() + "</Rooms>");
                pSearchRQ.Append("<Adults>" + lstGuestCountTypes[0].Count + "</Adults>");
                pSearchRQ.Append("<Children>" + (lstGuestCountTypes[0].Age != null ? lstGuestCountTypes[0].Age.Split(',').Length.ToString() : "0") + "</Children>");
                if (lstGuestCountTypes[0].Age != null)
                {
                    pSearchRQ.Append("<Ages>");
                    // The ages of every merged room are listed, not only the first room's. Since
                    // all rooms share the first room's child count, each one has a non-null Age
                    // here.
                    foreach (GuestCountType guestCount in lstGuestCountTypes)
                    {
                        foreach (string age in guestCount.Age.Split(','))
                        {
                            pSearchRQ.Append("<Age>" + age + "</Age>");
                        }
                    }
                    pSearchRQ.Append("</Ages>");
                }
                pSearchRQ.Append("</Occupancy>");
            }
            else
            {
                foreach (GuestCountType guestCount in lstGuestCountTypes)
                {
                    pSearchRQ.Append("<Occupancy>");
                    pSearchRQ.Append("<Rooms>" + guestCount.Rooms.ToString() + "</Rooms>");
                    pSearchRQ.Append("<Adults>" + guestCount.Count + "</Adults>");
                    pSearchRQ.Append("<Children>" + (guestCount.Age != null ? guestCount.Age.Split(',').Length.ToString() : "0") + "</Children>");
                    if (guestCount.Age != null)
                    {
                        pSearchRQ.Append("<Ages>");
                        foreach (string age in guestCount.Age.Split(','))
                        {
                            pSearchRQ.Append("<Age>" + age + "</Age>");
                        }
                        pSearchRQ.Append("</Ages>");
                    }
                    pSearchRQ.Append("</Occupancy>");
                }
            }
            pSearchRQ.Append("</Request>");
            pSearchRQ.Append("</SearchAvailabilityRQ>");

            return pSearchRQ.ToString();
        }

        /// <summary>
        /// Maps the supplier category ids 1, 3, 5, 7 and 9 to star ratings 1 to 5. Any other id,
        /// including the 0 used when static data has no category, gives 0.
        /// </summary>
        public int GetRating(int CategoryId)
        {
            switch (CategoryId)
            {
                case 1:
                    return 1;
                case 3:
                    return 2;
                case 5:
                    return 3;
                case 7:
                    return 4;
                case 9:
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Turns supplier hotels into HotelStay entries and appends them to response.HotelStays.
        /// Each hotel is priced at its cheapest board, filtered by the requested meal types,
        /// enriched from city static data, and its meal and bed-type strings are added to the
        /// response filter. Any exception ends the whole loop and is logged, leaving the stays
        /// added so far.
        /// </summary>
        private void GetSearchRS(List<HotelSearch.Hotel> Hotels, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                if (Hotels != null && Hotels.Count > 0)
                {
                    // The currency of the first board of the first hotel is taken for the whole
                    // list, so every hotel is assumed to be priced in that one currency.
                    string Currency = Hotels.FirstOrDefault().Accommodations.Room.FirstOrDefault().Board.FirstOrDefault().Currency;
                    if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != Currency.ToUpper())
                    {
                        // When no conversion entry exists for the supplier currency,
                        // FirstOrDefault returns null, the property access throws, and the outer
                        // catch ends the parse before any hotel has been added.
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == Currency.ToUpper()).FirstOrDefault().CurrentConversionFactor;
                    }
                    HotelStaticData hsd = new HotelStaticData();
                    // The static rows for the city are loaded once and matched to hotels by the
                    // HotelID column inside the loop.
                    DataSet SupplierHotelDetails = hsd.GetVeturisHotelsByCity(_searchRequest.Request.HotelCity.CityName);
                    SupplierCount = Hotels.Count;

                    foreach (var hotel in Hotels)
                    {
                        HotelBookingEngine.HotelStay hotelstay = new HotelBookingEngine.HotelStay();
                        hotelstay.SourceId = (int)HotelBookingEngine.HotelSource.Veturis;
                        hotelstay.BasicPropertyInfo = new HotelBookingEngine.BasicPropertyInfoType();
                        if (hotel.HotelDetails.ID != null)
                            hotelstay.BasicPropertyInfo.HotelCode = "|" + hotel.HotelDetails.ID;

                        var objHotel = SupplierHotelDetails.Tables[0].AsEnumerable().Where(x => x.Field<string>("HotelID") == hotel.HotelDetails.ID).FirstOrDefault();
                        if (objHotel != null)
                        {
                            hotelstay.BasicPropertyInfo.HotelPictures = objHotel.Field<string>("URL");
                            hotelstay.BasicPropertyInfo.Address = new HotelBookingEngine.AddressType();
                            hotelstay.BasicPropertyInfo.Address.AddressLines = new string[1];
                            hotelstay.BasicPropertyInfo.Address.AddressLines[0] = objHotel.Field<string>("Address");
                            hotelstay.BasicPropertyInfo.Latitude = objHotel.Field<string>("Latitude");
                            hotelstay.BasicPropertyInfo.Longitude = objHotel.Field<string>("Longitude");
                        }
                        // A hotel without static data, or with an empty CategoryID, gets rating 0
                        // through the "0" fallback. A CategoryID that is not numeric makes
                        // Convert.ToInt32 throw, which ends the loop.
                        hotelstay.BasicPropertyInfo.StarRating = GetRating(Convert.ToInt32(objHotel == null || string.IsNullOrEmpty(objHotel.Field<string>("CategoryID")) ? "0" : objHotel.Field<string>("CategoryID"))).ToString();
                        if (String.IsNullOrEmpty(hotelstay.BasicPropertyInfo.HotelName))
                            hotelstay.BasicPropertyInfo.HotelName = hotel.HotelDetails.Name;

                        if (objHotel != null && !string.IsNullOrEmpty(objHotel.Field<string>("Description")))
                        {
                            hotelstay.BasicPropertyInfo.HotelDescription = objHotel.Field<string>("Description");
                        }

                        // Hotels without any name are left out of the results.
                        if (String.IsNullOrEmpty(hotelstay.BasicPropertyInfo.HotelName))
                        {
                            continue;
                        }

                        decimal TotalAmount = 0;
                        decimal MinPrice = 0;
                        string Meal = string.Empty;
                        string BedType = string.Empty;
                        // Holds one deadline per requested room. Entries that no branch below
                        // fills keep DateTime.MinValue, and Min() then returns that value.
                        DateTime[] LastCancellationDeadline = new DateTime[_searchRequest.Request.Rooms.Count()];

                        // Flattens every room-board pair and orders by the agency price, so
                        // objRoom is the cheapest board of the hotel. A hotel with no boards makes
                        // objRoom null, and the next line then throws and ends the loop.
                        var objRoom = hotel.Accommodations.Room.Where(r => r.Board != null)
                       .SelectMany(r => r.Board, (room, board) => new { Room = room, Board = board })
                         .OrderBy(x => Convert.ToDecimal(x.Board.PriceAgency)).FirstOrDefault();
                        // The numeric board id becomes a text label through GetBoardType, and the
                        // engine then maps that label to its own board code, the value compared
                        // and stored from here on.
                        Meal = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(GetBoardType(Convert.ToInt32(objRoom.Board.Board_type.ID)));
                        // The requested meal types are upper-cased and split on ',', then compared
                        // exactly with the mapped code. For example, MealType "bb,hb" keeps hotels
                        // whose cheapest board maps to "BB" or "HB". Only the cheapest board is
                        // tested, so a hotel whose cheaper boards are other types is dropped.
                        if (!string.IsNullOrEmpty(_searchRequest.Request.MealType) && !_searchRequest.Request.MealType.ToUpper().Split(',').Contains(Meal))
                        {
                            continue;
                        }

                        // Gathers the distinct master board codes seen across all hotels into a
                        // comma-joined filter string. Contains is a substring test on that string.
                        if (response.Filter.Meals == null || !response.Filter.Meals.Contains(Meal))
                            if (HotelBookingEngine.MapHotelBoardBasis.IsMasterBoardBasis(Meal))
                                response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + Meal;

                        if (hotelstay.BasicPropertyInfo.Meals == null || !hotelstay.BasicPropertyInfo.Meals.Contains(Meal))
                            hotelstay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(hotelstay.BasicPropertyInfo.Meals) ? "," : "") + Meal;

                        string Price = objRoom.Board.PriceAgency;
                        // MinPrice starts at 0 for each hotel, so this branch always takes the
                        // cheapest board's price. The deadline is only set here.
                        if (MinPrice == 0 || MinPrice > Convert.ToDecimal(Price))
                        {
                            BedType = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(GetBoardType(Convert.ToInt32(objRoom.Board.Board_type.ID)));
                            MinPrice = Math.Round(Convert.ToDecimal(Price), 2);
                            // For a refundable board with a cancellation start date, every room's
                            // deadline becomes that date. For a non-refundable board the deadline
                            // is now, which means no free cancellation.
                            if (objRoom.Board.Refundable == "Y")
                            {
                                if (objRoom.Board.Cancellation != null)
                                {
                                    if (objRoom.Board.Cancellation.From != null)
                                        Array.Fill(LastCancellationDeadline, Convert.ToDateTime(objRoom.Board.Cancellation.From));
                                }
                            }
                            else
                                Array.Fill(LastCancellationDeadline, DateTime.Now);
                        }
                        // A zero price marks the hotel as unpriced, so it is skipped.
                        if (MinPrice == 0)
                        {
                            TotalAmount = 0;
                            continue;
                        }
                        TotalAmount += MinPrice;


                        if (TotalAmount > 0)
                        {
                            if (hotelstay.BasicPropertyInfo.BedType == null || !hotelstay.BasicPropertyInfo.BedType.Contains(BedType))
                                hotelstay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelstay.BasicPropertyInfo.BedType) ? "," : "") + BedType;
                            // The price is rounded twice: first in the supplier currency, then
                            // after conversion. For example, "123.456" becomes 123.46, and with a
                            // rate of 0.9 the total is 111.114, rounded to 111.11.
                            hotelstay.TotalAmount = Math.Round(TotalAmount * ConversionRate, 2);
                            // The earliest room deadline, checked against the agent's prepayment
                            // deadline, decides the cancellation policy label.
                            hotelstay.BasicPropertyInfo.CnxPolicy = HotelBookingEngine.CancelPolicy.getCnxPolicy(LastCancellationDeadline.Min(), _searchRequest.Agent.PrePaymentDeadline);
                            ParseCount = ParseCount + 1;
                            response.HotelStays.Add(hotelstay);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Maps the supplier's numeric board ids to text labels, which GetMappedBoardBasis
        /// translates into engine codes. Unlisted ids, including the gap between 13 and 22, return
        /// "Unknown".
        /// </summary>
        private string GetBoardType(int id)
        {
            switch (id)
            {
                case 1:
                    return "Accommodation Only";
                case 2:
                    return "Bed and breakfast";
                case 3:
                    return "Half-board";
                case 4:
                    return "Full-board";
                case 5:
                    return "All-inclusive";
                case 6:
                    return "Meal/Dinner";
                case 7:
                    return "Lunch";
                case 8:
                    return "Dinner";
                case 9:
                    return "Travel Package (see observations)";
                case 10:
                    return "Lunch and dinner";
                case 11:
                    return "Half-board with drinks";
                case 12:
                    return "Full-board with drinks";
                case 13:
                    return "Brunch";
                case 22:
                    return "Half board Plus";
                case 23:
                    return "Full board Plus";
                case 24:
                    return "All inclusive Plus";
                case 25:
                    return "Half board with water and wine";
                case 26:
                    return "Full board with water and wine";
                case 27:
                    return "All Inclusive soft";
                case 28:
                    return "Half Board - Lunch";
                case 29:
                    return "Half Board - Dinner";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Parses a single-hotel availability response into a serialized HotelRoomRS with one
        /// RoomsType per room and board pair, filled from static images, facilities and address.
        /// hotelId has the form "|id" or "|id|meals", so for "|123|BB,HB" the hotel is 123 and only
        /// boards mapping to BB or HB are kept. Errors come back as a serialized error document,
        /// not as an exception.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string RoomResponse = string.Empty;
            try
            {
                string[] SupplierHotelId = hotelId.Split('|');
                string meal = string.Empty;
                if (SupplierHotelId.Length > 2)
                {
                    meal = SupplierHotelId[2];
                }
                XmlSerializer serializer = new XmlSerializer(typeof(HotelSearch.ResultadosRS));
                StringReader reader = new StringReader(pPriceRS);
                HotelSearch.ResultadosRS _RoomRS = (HotelSearch.ResultadosRS)serializer.Deserialize(reader);
                HotelSearch.Hotel hotel = _RoomRS.Response.Hotels.Hotel.Where(x => x.HotelDetails.ID == SupplierHotelId[1]).FirstOrDefault();
                RoomStayCandidatesType[] RequestedRooms = _searchRequest.Request.Rooms;
                HotelRoomRS roomRS = new HotelRoomRS();
                List<RoomsType> RoomTypes = null;
                BasicAmenity Amenities = new BasicAmenity();
                string OtherFacilities = string.Empty;
                XmlDocument PriceResult = new XmlDocument();
                // Clearing XmlResolver stops LoadXml from resolving external entities or DTDs
                // referenced in the supplier response.
                PriceResult.XmlResolver = null;
                PriceResult.LoadXml(pPriceRS);
                roomRS.EchoToken = _searchRequest.EchoToken;
                roomRS.TransactionIdentifier = traceid;
                roomRS.TimeStamp = DateTime.Now;
                roomRS.SourceId = (int)HotelSource.Veturis;
                XmlNode HotelsReturned = PriceResult.SelectSingleNode("HotelResults/Response/Body/HotelsReturned");
                if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != _RoomRS.Currency.ToUpper())
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == _RoomRS.Currency.ToUpper()).FirstOrDefault().CurrentConversionFactor;
                if (hotel != null)
                {
                    if (hotel.HotelDetails.ID == SupplierHotelId[1])
                    {
                        roomRS.HotelCode = hotel.HotelDetails.ID;
                        HotelStaticData hsd = new HotelStaticData();
                        // Table 0 holds image URLs in its first column and table 1 holds the
                        // description and address. If there are no image rows, Images stays null.
                        DataSet HotelImages = hsd.GetVeturisImages(Convert.ToInt32(hotel.HotelDetails.ID));
                        int ImageCount = 0;
                        foreach (DataRow row in HotelImages.Tables[0].Rows)
                        {
                            if (ImageCount == 0)
                                roomRS.Images = new Image[HotelImages.Tables[0].Rows.Count];
                            roomRS.Images[ImageCount] = new Image();
                            roomRS.Images[ImageCount].Url = row[0].ToString();
                            ImageCount++;
                        }
                        DataSet HotelFacilitiesData = hsd.GetVeturisHotelFacilities(hotel.HotelDetails.ID);
                        roomRS.Facilities = new List<HotelFacilities>();
                        DataTable FacilityTable = HotelFacilitiesData != null && HotelFacilitiesData.Tables?.Count > 0 ? HotelFacilitiesData.Tables[0] : null;
                        if (FacilityTable?.Rows != null && FacilityTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in FacilityTable.Rows)
                            {
                                string FacilityName = row.Field<string>("Name");
                                string FacilityType = row.Field<string>("Type");
                                roomRS.Facilities.Add(new HotelFacilities() { Type = FacilityType, Description = FacilityName, Value = FacilityName });
                            }
                        }
                        if (hotel.HotelDetails.Name != null && string.IsNullOrEmpty(roomRS.HotelName))
                            roomRS.HotelName = hotel.HotelDetails.Name;
                        roomRS.HotelDescription = HotelImages.Tables[1].Rows.Count > 0 ? HotelImages.Tables[1].Rows[0]["Description"].ToString() : string.Empty;
                        roomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                        roomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        roomRS.CountryName = _searchRequest.Request.HotelCity.CountryName;
                        roomRS.CityName = _searchRequest.Request.HotelCity.CityName;
                        roomRS.Address = HotelImages.Tables[1].Rows.Count > 0 ? HotelImages.Tables[1].Rows[0]["Address"].ToString() : string.Empty;
                        RoomTypes = new List<RoomsType>();
                        foreach (HotelSearch.Room room in hotel.Accommodations.Room)
                        {
                            foreach (HotelSearch.Board board in room.Board)
                            {
                                RoomsType roomtype = new RoomsType();
                                roomtype.Status = "CheckRates";
                                roomtype.CheckCNX = true;
                                // Every room type is marked for a rate check, so CheckRates is
                                // expected before booking to get the final price and cancellation
                                // terms.
                                roomtype.CheckRatesMandatory = false;
                                List<string> Meals = new List<string>();
                                List<string> RoomNames = new List<string>();
                                // Adds one identical meal code per requested room. The meal filter
                                // below therefore either matches every entry or none of them.
                                for (int i = 0; i < _searchRequest.Request.Rooms.Length; i++)
                                {
                                    Meals.Add(MapHotelBoardBasis.GetMappedBoardBasis(GetBoardType(Convert.ToInt32(board.Board_type.ID))));
                                }
                                roomtype.FilterMealType = GetBoardType(Convert.ToInt32(board.Board_type.ID));
                                roomtype.BoardBasis = GetBoardType(Convert.ToInt32(board.Board_type.ID));
                                roomtype.TotalPrice = Math.Round(Convert.ToDecimal(board.PriceAgency) * ConversionRate, 2);
                                if (HotelsReturned != null && !string.IsNullOrEmpty(board.PriceAgency))
                                {
                                    // OriginalAmount is set only when the HotelsReturned node
                                    // exists in the response.
                                    roomtype.OriginalAmount = roomtype.TotalPrice + Math.Round(Convert.ToDecimal(board.PriceAgency) * ConversionRate, 2);
                                }
                                for (int i = 0; i < _searchRequest.Request.Rooms.Length; i++)
                                {
                                    RoomNames.Add(room.RoomType.Name);
                                }
                                // RoomTypeCode is still null here, so no '^' prefix is added. The
                                // code starts as "DATOS|obj|price", and CheckRates and Book read
                                // these parts back by indexes 0, 1 and 2.
                                roomtype.RoomTypeCode = (string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "" : "^") + board.DATOS + "|" + _RoomRS.Response.Obj + "|" + board.PriceAgency;
                                roomtype.RoomAmenities = Amenities;
                                roomtype.OtherFacilities = OtherFacilities;
                                CancelPenaltiesType CancelPolicies = new CancelPenaltiesType();
                                if (board.Cancellation != null && board.Cancellation.From != null)
                                {
                                    List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                                    CancelPenaltyType penalty = new CancelPenaltyType();
                                    penalty.AmountPercent = new AmountPercentType();
                                    penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                    penalty.AmountPercent.Amount = Convert.ToDecimal(board.Cancellation.Price.ToString());
                                    // A board with a cancellation start date gets a single
                                    // full-stay penalty whose deadline is that date. Boards
                                    // without one get the engine's default policy, which ends at
                                    // checkout.
                                    CancelPolicy.getCancelPolicyDeadLine(ref penalty, _searchRequest.Agent, Convert.ToDateTime(board.Cancellation.From), Convert.ToDateTime(board.Cancellation.From), traceid, "Veturis", ref CancelPenalties);
                                    CancelPolicies.CancelPenalties = CancelPenalties.ToArray();
                                }
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref CancelPolicies, _searchRequest.Request.StayDateRange.End);
                                // Every penalty amount is then replaced by the room's converted
                                // total price with a percentage of 0, so the supplier's penalty
                                // amount set above does not reach the output.
                                CancelPolicies.CancelPenalties.Where(x => x.AmountPercent != null).ToList().ForEach(x =>
                                {
                                    x.AmountPercent.Amount = roomtype.TotalPrice;
                                    x.AmountPercent.Percent = 0;
                                    x.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                });
                                if (CancelPolicies.CancelPenalties != null)
                                    roomtype.CancelPolicies = CancelPolicies;
                                // The code is extended to "DATOS|obj|price|source|info". Info is
                                // the encoded "price|currency|supplierdeadline", and CheckRatesRS
                                // swaps the literal placeholder for the real deadline date.
                                roomtype.RoomTypeCode = roomtype.RoomTypeCode + "|" + roomRS.SourceId.ToString() + "|" + GetInfo(board.PriceAgency, _RoomRS.Currency);
                                roomtype.CnxPolicy = CancelPolicy.getCnxPolicy(roomtype.CancelPolicies.CancelPenalties);
                                roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(RoomNames);
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    List<string> MatchedMeals = Meals.Where(o => meal.ToUpper().Split(',').Contains(o.ToUpper())).ToList();
                                    // With a meal filter present, a board is kept only when every
                                    // requested room's meal matches the filter, so for two rooms
                                    // both entries have to match.
                                    if (RequestedRooms.Count() == MatchedMeals.Count())
                                        RoomTypes.Add(roomtype);
                                }
                                else
                                {
                                    RoomTypes.Add(roomtype);
                                }
                            }
                        }
                        roomRS.RoomTypes = RoomTypes.ToArray();
                        RoomResponse = Core.Common.Serialize<HotelRoomRS>(roomRS);
                    }
                }
                else
                    RoomResponse = Audit.SerializeError("Sorry! Session Expired.", traceid);
            }
            catch (Exception ex)
            {
                RoomResponse = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.Price.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
            return RoomResponse;
        }

        /// <summary>
        /// Packs the total, currency and a deadline into the '|'-separated info segment and encodes
        /// it. An empty deadline is replaced with today's date in yyyy-MM-dd form.
        /// </summary>
        private string GetInfo(string total, string currency, string supplierdeadline)
        {
            string info = total + "|" + currency + "|" + (supplierdeadline != string.Empty ? supplierdeadline : DateTime.Now.ToString("yyyy-MM-dd"));
            return EncryptDecryptData.Encode(info);
        }

        /// <summary>
        /// Writes the literal word supplierdeadline in the deadline slot. CheckRatesRS looks for
        /// exactly that word and replaces it with the date from the rate check.
        /// </summary>
        private string GetInfo(string total, string currency)
        {
            string info = total + "|" + currency + "|supplierdeadline";
            return EncryptDecryptData.Encode(info);
        }

        /// <summary>
        /// Uses the from attribute of the first cancellation node as the deadline. Its first ten
        /// characters are read as year, separator, month, separator and day, rebuilt as yyyy-MM-dd.
        /// Without nodes, today's date is used.
        /// </summary>
        private string GetInfo(string total, string currency, XmlNodeList Cancelpolicy)
        {
            string info = total + "|" + currency;
            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
            {
                string from = Cancelpolicy[0].Attributes["from"].InnerText;
                info = info + "|" + Convert.ToDateTime(from.Substring(0, 4) + "-" + from.Substring(5, 2) + "-" + from.Substring(8, 2)).ToString("yyyy-MM-dd");
            }
            else
                info = info + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(info);
        }

        /// <summary>
        /// Sends the DATOS and obj of the selected room type to the supplier's
        /// additional-information call and returns the serialized CheckRatesRS. An empty string
        /// means no usable supplier response, and an exception's message comes back as the result.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string CheckRatesResponse = string.Empty;
            // The rate-check request is used through its HotelBookRQ base, which carries the trace
            // id, room code, agent and currency data.
            HotelBookRQ BookRequest = CheckRatesRequest;
            traceid = BookRequest.TraceId;
            try
            {
                if (getCredentials(BookRequest.AgentSupplierMapping))
                {
                    StringBuilder pCheckRatesRQ = new StringBuilder();
                    try
                    {
                        pCheckRatesRQ.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                        pCheckRatesRQ.Append("<AdditionalInformationRQ version=\"3.8\" language=\"ENG\">");
                        pCheckRatesRQ.Append("<Request>");
                        // RoomTypeCode must keep the order from GetRoomRS, with DATOS at index 0
                        // and obj at index 1. Fewer parts make the index throw; that is logged and
                        // the partly built request is still posted.
                        pCheckRatesRQ.Append("<obj>" + BookRequest.Accommodation.RoomTypeCode.Split('|')[1] + "</obj>");
                        pCheckRatesRQ.Append("<DATOS>" + BookRequest.Accommodation.RoomTypeCode.Split('|')[0] + "</DATOS>");
                        pCheckRatesRQ.Append("</Request>");
                        pCheckRatesRQ.Append("</AdditionalInformationRQ>");
                        Audit.SaveXml($@"Veturis/Booking/CheckRates_RQ_{traceid}", pCheckRatesRQ.ToString());
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.CheckRates.ToString(), $@"error while generating book request: Exception - {ex.Message}", ex.ToString(), "Veturis", false, "", "", 0, 0);
                    }
                    string pCheckRatesRS = string.Empty;
                    if (GetSupplierRS(pCheckRatesRQ.ToString(), HotelActionURL, ref pCheckRatesRS))
                    {
                        Audit.SaveXml($@"Veturis/Booking/CheckRates_RS_{traceid}", pCheckRatesRS);
                        CheckRatesResponse = CheckRatesRS(pCheckRatesRS, CheckRatesRequest);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.CheckRates.ToString(), "Credentials Not Found", "", "Veturis", false, "", "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                CheckRatesResponse = ex.Message;
            }
            return CheckRatesResponse;
        }

        /// <summary>
        /// Builds the final price and cancellation terms from the additional-information response
        /// and writes them back into the cached room list for this trace id. Status starts as
        /// "Fail" and becomes "Success" only after a price and a cancellation period block have
        /// both been processed.
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string CheckRatesResponse = string.Empty;
            HotelBookRQ BookRequest = CheckRatesRequest;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CheckRates.AdditionalInformationRS));
                StringReader reader = new StringReader(PreBookingRS);
                CheckRates.AdditionalInformationRS additionalInfoRS = (CheckRates.AdditionalInformationRS)serializer.Deserialize(reader);
                HotelBookingEngine.CheckRatesRS response = new HotelBookingEngine.CheckRatesRS();
                response.TraceId = traceid;
                response.Status = "Fail";
                if (additionalInfoRS != null && additionalInfoRS.AdditionalInformation != null && additionalInfoRS.AdditionalInformation.Rooms.Room != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(additionalInfoRS.PriceAgency))
                        {
                            // The rate-check price is treated as euros, whatever currency the
                            // earlier search reported.
                            if (BookRequest.GeneralInfo.RequestedCurrency.ToUpper() != "EUR")
                                ConversionRate = BookRequest.CurrencyConversion.Where(x => x.FromCurrency == "EUR").FirstOrDefault().CurrentConversionFactor;
                            decimal TotalAmount = Convert.ToDecimal(additionalInfoRS.PriceAgency);
                            response.TotalAmount = Convert.ToString(Math.Round(TotalAmount * ConversionRate, 2));
                            CancelPenaltiesType CancelPolicies = new CancelPenaltiesType();
                            string supplierdeadline = string.Empty;
                            if (additionalInfoRS.AdditionalInformation.Cancellation.Period != null)
                            {
                                List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                                foreach (CheckRates.Period period in additionalInfoRS.AdditionalInformation.Cancellation.Period)
                                {
                                    // The start date of the first period becomes the supplier
                                    // deadline that replaces the placeholder in the room's info
                                    // segment.
                                    if (string.IsNullOrEmpty(supplierdeadline))
                                        supplierdeadline = period.From != null ? Convert.ToDateTime(period.From).ToString("yyyy-MM-dd") : string.Empty;
                                    CancelPenaltyType penalty = new CancelPenaltyType();
                                    penalty.AmountPercent = new AmountPercentType();
                                    if (period.Amount != null)
                                    {
                                        penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                        penalty.AmountPercent.Amount = Math.Round(Math.Round(Convert.ToDecimal(period.Amount), 2) * ConversionRate, 2);
                                    }
                                    if (period.To != null)
                                    {
                                        // A period with an end date runs from its start, or from
                                        // now when there is none, to that end. A period with only
                                        // a start runs to checkout. NmbrOfNights is the stay
                                        // length, so a stay whose end is three days after its
                                        // start gives 3.
                                        CancelPolicy.getCancelPolicyDeadLine(ref penalty, BookRequest.Agent, period.From != null ? Convert.ToDateTime(period.From) : DateTime.Now, Convert.ToDateTime(period.To), traceid, "Veturis", ref CancelPenalties);
                                        penalty.AmountPercent.NmbrOfNights = BookRequest.StayDateRange.End.Subtract(BookRequest.StayDateRange.Start).Days;
                                    }
                                    else if (period.From != null)
                                    {
                                        CancelPolicy.getCancelPolicyDeadLine(ref penalty, BookRequest.Agent, Convert.ToDateTime(period.From), BookRequest.StayDateRange.End, traceid, "Veturis", ref CancelPenalties);
                                        penalty.AmountPercent.NmbrOfNights = BookRequest.StayDateRange.End.Subtract(BookRequest.StayDateRange.Start).Days;
                                    }
                                }
                                // When no period yields a penalty, the engine's default policy up
                                // to checkout is used instead.
                                if (CancelPenalties != null && CancelPenalties.Count > 0)
                                    CancelPolicies.CancelPenalties = CancelPenalties.ToArray();
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref CancelPolicies, BookRequest.StayDateRange.End);
                                CancelPolicies.CancelPenalties.Where(x => x.AmountPercent != null).ToList().ForEach(x =>
                                {
                                    x.AmountPercent.Amount = Convert.ToDecimal(response.TotalAmount);
                                    x.AmountPercent.Percent = 0;
                                    x.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                });
                                // After every amount has been set to the converted total, only the
                                // penalty with the earliest Start is kept.
                                CancelPolicies.CancelPenalties = CancelPolicies.CancelPenalties?.OrderBy(x => x.Start).Take(1).ToArray();
                                response.CancelPolicies = CancelPolicies;
                                try
                                {
                                    string RoomsXml = Audit.FetchHotelXml($@"Rooms/ParseRS_{traceid}_{HotelSource.Veturis}");
                                    HotelRoomRS roomRS = Core.Common.Deserialize<HotelRoomRS>(RoomsXml);
                                    // Finds the booked room type by exact RoomTypeCode match and
                                    // gives it the confirmed total and policy, so the cached room
                                    // list agrees with the rate-check result.
                                    for (int i = 0; i < roomRS.RoomTypes.Count(); i++)
                                    {
                                        if (BookRequest.Accommodation.RoomTypeCode == roomRS.RoomTypes[i].RoomTypeCode)
                                        {
                                            roomRS.RoomTypes[i].CancelPolicies = CancelPolicies;
                                            roomRS.RoomTypes[i].TotalPrice = Convert.ToDecimal(response.TotalAmount);
                                            roomRS.RoomTypes[i].RoomTypeCode = BookRequest.Accommodation.RoomTypeCode;
                                            break;
                                        }
                                    }
                                    roomRS.RoomTypes = roomRS.RoomTypes.Select(c =>
                                    {
                                        if (BookRequest.Accommodation.RoomTypeCode == c.RoomTypeCode)
                                        {
                                            // The info segment is the last '|' part of the first
                                            // '^' segment. It is decoded, the supplierdeadline
                                            // word is replaced with the date, and it is encoded
                                            // again.
                                            string[] codeParts = c.RoomTypeCode.Split('^')[0].Split('|');
                                            string info = codeParts[codeParts.Length - 1];
                                            c.RoomTypeCode = c.RoomTypeCode.Replace(info, EncryptDecryptData.Encode(EncryptDecryptData.Decode(info).Replace("supplierdeadline", supplierdeadline)));
                                        }
                                        return c;
                                    }).ToArray();
                                    // The UTF-16 XML declaration produced by serialization is
                                    // removed before the room list is saved back under the same
                                    // name.
                                    Audit.SaveXml($@"Rooms/ParseRS_{traceid}_{HotelSource.Veturis}", Core.Common.Serialize<HotelRoomRS>(roomRS).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""));
                                }
                                catch (Exception ex)
                                {
                                    Audit.Add(traceid, EventType.PreBooking.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
                                }
                                response.Status = "Success";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        response.Status = ex.Message;
                        Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
                    }
                }
                CheckRatesResponse = Core.Common.Serialize<HotelBookingEngine.CheckRatesRS>(response);
            }
            catch (Exception ex)
            {
                CheckRatesResponse = ex.Message;
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
            return CheckRatesResponse;
        }

        /// <summary>
        /// Confirms the booking with the supplier and returns a serialized HotelBookRS, or an empty
        /// string when nothing was booked. Request and response files are always saved, and the
        /// trace logs are copied to the booking when IsSaveBookingLogs is "1".
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            traceid = BookRequest.TraceId;
            bool status = false;
            string BookResponse = string.Empty;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string pBookRQ = string.Empty;
                string pBookRS = string.Empty;
                try
                {
                    pBookRQ = GetBookingRQ(BookRequest);
                    Audit.SaveXml($@"Veturis/Booking/RQ_{traceid}", pBookRQ);
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), $@"Veturis:- error while generating book request: Exception- {ex.Message}", "", "", false);
                }
                // The supplier is called only when the IsBookingLive setting is exactly "1".
                // Otherwise the failure branch logs and BookResponse stays empty.
                if (ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(pBookRQ, HotelActionURL, ref pBookRS))
                {
                    try
                    {
                        BookResponse = GetBookingRS(pBookRS, BookRequest, ref status);
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Veturis", BookRequest.Agent.UserName, status.ToString(), pBookRQ, pBookRS, Core.Common.Serialize<HotelBookRQ>(BookRequest), BookResponse, "Veturis");
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), $@"exception while parsing booking response: Exception - {ex.Message}", ex.ToString() + " | Request:-" + pBookRQ, "Veturis", false);
                    }
                }
                else
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + pBookRQ + " Response:-" + pBookRS, "Veturis", false);
                }
                Audit.SaveXml($@"Veturis/Booking/RS_{traceid}", pBookRS);
                if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1")
                    Audit.CopyLogsByTraceId(traceid, BookRequest.FileBookingId, "Veturis");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "Veturis", false);
            return BookResponse;
        }

        /// <summary>
        /// Builds the booking confirmation XML from the chosen room code and the guest names. User
        /// values are escaped with SecurityElement.Escape, while the client contact, company and
        /// payment fields are fixed literals, not taken from the request.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            StringBuilder pBookRQ = new StringBuilder();
            pBookRQ.Append("<BookingConfirmationRQ version=\"2.0\" language=\"ENG\">");
            pBookRQ.Append("<Request>");
            pBookRQ.Append("<obj>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('|')[1]) + "</obj>");
            pBookRQ.Append("<DATOS>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "</DATOS>");
            pBookRQ.Append("<client>");
            // The lead client is the first adult of the first room, and Rooms and Adults must each
            // have at least one entry.
            pBookRQ.Append("<name>" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].FirstName) + "</name>");
            pBookRQ.Append("<surnames>" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].LastName) + "</surnames>");
            // FileBookingId is sent both as the client document number and as the booking
            // Reference.
            pBookRQ.Append("<documentNumber>" + SecurityElement.Escape(BookRequest.FileBookingId) + "</documentNumber>");
            pBookRQ.Append("<country>15</country>");
            pBookRQ.Append("<region>test</region>");
            pBookRQ.Append("<EMail>bookings@agency.example</EMail>");
            pBookRQ.Append("<PostCode>29010</PostCode>");
            pBookRQ.Append("<Phone>112233445</Phone>");
            pBookRQ.Append("</client>");
            pBookRQ.Append("<paxes>");
            if (BookRequest.Rooms.Count() > 0)
            {
                foreach (RoomInfo room in BookRequest.Rooms)
                {
                    foreach (var adult in room.Adults)
                    {
                        pBookRQ.Append("<pax>");
                        pBookRQ.Append("<name>" + SecurityElement.Escape(adult.FirstName) + "</name>");
                        pBookRQ.Append("<surname>" + SecurityElement.Escape(adult.LastName) + "</surname>");
                        pBookRQ.Append("<documentNumber />");
                        pBookRQ.Append("<expirationDocumentDate />");
                        pBookRQ.Append("<dateOfBirth />");
                        pBookRQ.Append("<countryID />");
                        pBookRQ.Append("</pax>");
                    }
                    if (room.Childs != null && room.Childs.Length != 0)
                    {
                        foreach (var child in room.Childs)
                        {
                            // Child dates of birth must be in yyyyMMdd form and are sent as
                            // yyyy-MM-dd. Any other form throws FormatException, which Book
                            // catches and logs, so no booking request is produced.
                            string DateOfBirth = DateTime.ParseExact(child.DOB, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            pBookRQ.Append("<pax>");
                            pBookRQ.Append("<name>" + SecurityElement.Escape(child.FirstName) + "</name>");
                            pBookRQ.Append("<surname>" + SecurityElement.Escape(child.LastName) + "</surname>");
                            pBookRQ.Append("<documentNumber />");
                            pBookRQ.Append("<expirationDocumentDate />");
                            pBookRQ.Append("<dateOfBirth>" + DateOfBirth + "</dateOfBirth>");
                            pBookRQ.Append("<countryID />");
                            pBookRQ.Append("</pax>");
                        }
                    }
                }
            }
            pBookRQ.Append("</paxes>");
            pBookRQ.Append("<company>");
            pBookRQ.Append("<nameCompany>test</nameCompany>");
            pBookRQ.Append("<cifCompany>test</cifCompany>");
            pBookRQ.Append("<addressCompany>test test</addressCompany>");
            pBookRQ.Append("<postalCodeCompany>11111111h</postalCodeCompany>");
            pBookRQ.Append("<provinceCompany>test</provinceCompany>");
            pBookRQ.Append("<regionCompany>test</regionCompany>");
            pBookRQ.Append("</company>");
            pBookRQ.Append("<payment>");
            pBookRQ.Append("<Type>SL</Type>");
            pBookRQ.Append("</payment>");
            pBookRQ.Append("<comment>");
            pBookRQ.Append("<text></text>");
            pBookRQ.Append("</comment>");
            pBookRQ.Append("<Reference>" + SecurityElement.Escape(BookRequest.FileBookingId) + "</Reference>");
            // Part 2 of the room code is the agency price from the search, sent as the PriceChange
            // value.
            pBookRQ.Append("<PriceChange>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('|')[2]) + "</PriceChange>");
            pBookRQ.Append("</Request>");
            pBookRQ.Append("</BookingConfirmationRQ>");
            return pBookRQ.ToString();
        }

        /// <summary>
        /// Reads the supplier's confirmation into a HotelBookRS and sets status to true only when
        /// ConfirmationStatus is "1". A response that fails to deserialize is logged and gives an
        /// empty string.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string BookResponse = string.Empty;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Booking.BookingConfirmationRS));
                StringReader reader = new StringReader(BookingRS);
                Booking.BookingConfirmationRS confirmationRS = (Booking.BookingConfirmationRS)serializer.Deserialize(reader);
                HotelBookRS bookRS = new HotelBookRS();
                bookRS.FileBookingId = BookingRQ.FileBookingId;
                bookRS.Status = "Fail";
                if (confirmationRS != null)
                {
                    try
                    {
                        if (BookingRQ.GeneralInfo.RequestedCurrency.ToUpper() != "EUR")
                            ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "EUR").FirstOrDefault().CurrentConversionFactor;
                        // The reference is stored as "BookingID|SecurityCode", which
                        // CancelBookingRQRS splits to build its request.
                        bookRS.SupplierRef = confirmationRS.BookingID + "|" + confirmationRS.SecurityCode;
                        if (confirmationRS.ConfirmationStatus == "1")
                        {
                            status = true;
                            bookRS.Status = "Success";
                        }
                        else
                            bookRS.Status = "Fail";
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "Veturis", false);
                    }
                }
                BookResponse = Core.Common.Serialize<HotelBookRS>(bookRS);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "Veturis", false);
            }
            return BookResponse;
        }

        /// <summary>
        /// Cancels the booking named by SupplierRef and returns a serialized HotelCancelRQRS, whose
        /// status is "Confirmed" only when the supplier reports BookingStatus "a" in either case.
        /// "No Reference Found!" is returned when the supplier call fails or reports no result.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string pCancelRS = string.Empty;
            string CancelResponse = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder pCancelRQ = new StringBuilder();
                    pCancelRQ.Append("<BookingCancellationRQ language=\"ENG\">");
                    pCancelRQ.Append("<Request>");
                    // SupplierRef must be the "BookingID|SecurityCode" pair written at booking
                    // time; without a '|', index 1 throws and the message is returned.
                    pCancelRQ.Append("<BookingID>" + CancelRequest.SupplierRef.Split('|')[0] + "</BookingID>");
                    pCancelRQ.Append("<SecurityCode>" + CancelRequest.SupplierRef.Split('|')[1] + "</SecurityCode>");
                    // Setting CancelConfirm to 1 asks for an actual cancellation rather than a
                    // quote.
                    pCancelRQ.Append("<CancelConfirm>1</CancelConfirm>");
                    pCancelRQ.Append("</Request>");
                    pCancelRQ.Append("</BookingCancellationRQ>");
                    Audit.SaveXml($@"Veturis/Cancel/RQ_{traceid}", pCancelRQ.ToString());
                    if (GetSupplierRS(pCancelRQ.ToString(), HotelActionURL, ref pCancelRS))
                    {
                        try
                        {
                            Audit.SaveXml($@"Veturis/Cancel/RS_{traceid}", pCancelRS);
                            if (ConfigurationManager.AppSettings["IsSaveBookingLogs"] == "1")
                                Audit.CopyLogsByTraceId(traceid, CancelRequest.FileBookingId, "Veturis");
                            XmlSerializer serializer = new XmlSerializer(typeof(BookingCancel.BookingCancellationRS));
                            StringReader reader = new StringReader(pCancelRS);
                            BookingCancel.BookingCancellationRS cancellationRS = (BookingCancel.BookingCancellationRS)serializer.Deserialize(reader);
                            HotelCancelRQRS cancelRS = new HotelCancelRQRS();
                            if (cancellationRS != null)
                            {
                                cancelRS.CancelId = CancelRequest.FileBookingId;
                                if (cancellationRS.BookingStatus == null)
                                    cancelRS.CancelStatus = "failed";
                                else
                                    cancelRS.CancelStatus = cancellationRS.BookingStatus.ToLower() == "a" ? "Confirmed" : "failed";
                            }
                            CancelResponse = Core.Common.Serialize<HotelCancelRQRS>(cancelRS);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
                        }
                    }
                    else
                        return "No Reference Found!";
                }
                else
                    Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "Veturis", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                CancelResponse = ex.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "Veturis", false, "", "", 0, 0);
            }
            return CancelResponse;
        }

        /// <summary>
        /// Reports whether every room has the same adult count and child count. Ages are ignored,
        /// so "2:1" with a child of 5 matches "2:1" with a child of 9. A null or empty input
        /// returns false.
        /// </summary>
        public static bool IsSameRoomCombination(params GuestCountType[] rooms)
        {
            if (rooms == null || rooms.Length == 0)
                return false;
            string[] normalizedRooms = rooms.Select(room => NormalizeRoom(room)).ToArray();
            return normalizedRooms.Distinct().Count() == 1;
        }

        /// <summary>
        /// Reduces a room to "adults:children", where the child count is the number of
        /// comma-separated ages and a null Age gives 0.
        /// </summary>
        private static string NormalizeRoom(GuestCountType room)
        {
            IOrderedEnumerable<string> ages = room.Age?.Split(',').Select(a => a.Trim()).OrderBy(a => a);
            int childCount = ages == null ? 0 : ages.ToList().Count;
            return string.Format("{0}:{1}", room.Count, childCount);
        }
        #endregion
    }
}
