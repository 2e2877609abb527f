/*
 * Keeps the engine's records in two places: files under the folder named by the LogPath
 * appSetting, and rows in PostgreSQL. Named XML documents are saved and read back as Name.xml
 * under that folder. Events are appended to one Events/TraceId.log per trace. CopyLogsByTraceId
 * later gathers every file whose name holds a trace into Bookings/FileBookingId/Supplier, so it
 * only finds what earlier calls wrote. InsertBookingDetail opens its own connection, using
 * HotelStaticData's connection string, for each row.
 */
using Npgsql;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Core
{
    /// <summary>The log store: messages and events under the folder that the appSetting LogPath names.</summary>
    public static class Audit
    {
        /// <summary>
        /// Makes event appends within this process take turns, so that lines from concurrent calls
        /// don't interleave. SaveXml does not take this lock.
        /// </summary>
        private static readonly object WriteLock = new object();

        private static string LogFolder => ConfigurationManager.AppSettings["LogPath"];

        /// <summary>
        /// Name may hold subfolders. For example, "Search/abc" gives LogPath/Search/abc.xml.
        /// </summary>
        private static string XmlPath(string Name) => Path.Combine(LogFolder, Name + ".xml");

        public static void SaveXml(string Name, string Xml)
        {
            string path = XmlPath(Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrites any earlier file of the same name.
            File.WriteAllText(path, Xml);
        }

        public static string FetchHotelXml(string Name)
        {
            // Throws when the file is absent; IsExist answers that first.
            return File.ReadAllText(XmlPath(Name));
        }

        public static bool IsExist(string Name)
        {
            return File.Exists(XmlPath(Name));
        }

        /// <summary>
        /// Folds the request, the response and both counts into the detail text, and logs them as a
        /// single event.
        /// </summary>
        public static void Add(string TraceId, string EventType, string Message, string Detail, string Supplier, bool Success, string RequestXml, string ResponseXml, int SupplierCount, int ParseCount)
        {
            HotelBookingLog(TraceId, EventType, Message, $"{Detail}\nRequest: {RequestXml}\nResponse: {ResponseXml}\nSupplier hotels: {SupplierCount}, parsed: {ParseCount}", Supplier, Success);
        }

        public static void HotelBookingLog(string TraceId, string EventType, string Message, string Detail, string Supplier, bool Success)
        {
            // A null trace gives the file name ".log", so all such events share one file.
            string path = Path.Combine(LogFolder, "Events", TraceId + ".log");
            lock (WriteLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each event is a header line with a sortable local timestamp, type, supplier and
                // outcome, followed by the detail.
                File.AppendAllText(path, $"{DateTime.Now:s} {EventType} {Supplier} {(Success ? "success" : "failure")}: {Message}\n{Detail}\n");
            }
        }

        public static string SerializeError(string Message, string TraceId)
        {
            // A null trace becomes an empty attribute. XElement escapes the message text.
            return new XElement("Error", new XAttribute("TraceId", TraceId ?? string.Empty), Message).ToString();
        }

        /// <summary>Copies every log whose name holds the trace into the booking's own folder.</summary>
        public static void CopyLogsByTraceId(string TraceId, string FileBookingId, string Supplier)
        {
            string bookings = Path.Combine(LogFolder, "Bookings");
            string target = Path.Combine(bookings, FileBookingId, Supplier);
            // Matches every file in any subfolder whose name contains the trace, event logs and
            // saved XML alike. Files already under Bookings are skipped so that earlier copies
            // aren't copied again.
            foreach (string file in Directory.GetFiles(LogFolder, $"*{TraceId}*", SearchOption.AllDirectories).Where(x => !x.StartsWith(bookings)))
            {
                // The copy keeps its path relative to the log folder. For example, Events/T1.log
                // goes to Bookings/F9/Veturis/Events/T1.log. A copy from an earlier call is
                // overwritten.
                string copy = Path.Combine(target, Path.GetRelativePath(LogFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
        }

        public static void InsertBookingDetail(string FileBookingId, string TraceId, string Supplier, string UserName, string Status, string SupplierRQ, string SupplierRS, string BookRQ, string BookRS, string Source)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(HotelStaticData.ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO booking_detail (file_booking_id, trace_id, supplier, user_name, status, supplier_rq, supplier_rs, book_rq, book_rs, source) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", connection))
            {
                // Values are bound in order to p0 through p9, matching the column list. Nulls are
                // sent as SQL NULL.
                object[] values = { FileBookingId, TraceId, Supplier, UserName, Status, SupplierRQ, SupplierRS, BookRQ, BookRS, Source };
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
