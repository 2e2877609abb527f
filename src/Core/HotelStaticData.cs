/*
 * Reads a supplier's hotel content from PostgreSQL. Each query takes one text parameter, bound as
 * @value, and Fill returns the results as a DataSet with one table per SELECT. Audit reuses the
 * HotelDb connection string exposed here.
 */
using Npgsql;
using System.Configuration;
using System.Data;

namespace Core
{
    /// <summary>Veturis's static content, read from PostgreSQL (db/schema.sql).</summary>
    public class HotelStaticData
    {
        internal static string ConnectionString => ConfigurationManager.ConnectionStrings["HotelDb"].ConnectionString;

        public DataSet GetVeturisHotelIds(string CityName)
        {
            // Returns one row with one column: the city's hotel ids joined by '/' in id order, so
            // ids 3, 5 and 8 give "3/5/8". A city with no hotels gives a single DBNull value.
            return Fill("SELECT string_agg(hotelid, '/' ORDER BY hotelid) FROM veturis_hotels WHERE city = @value", CityName);
        }

        public DataSet GetVeturisHotelsByCity(string CityName)
        {
            return Fill("SELECT hotelid, url, address, latitude, longitude, categoryid, description FROM veturis_hotels WHERE city = @value", CityName);
        }

        public DataSet GetVeturisImages(int HotelId)
        {
            // The two statements give two tables: Tables[0] holds the image urls, and Tables[1]
            // holds the hotel's description and address.
            return Fill("SELECT url FROM veturis_images WHERE hotelid = @value; SELECT description, address FROM veturis_hotels WHERE hotelid = @value", HotelId.ToString());
        }

        public DataSet GetVeturisHotelFacilities(string HotelId)
        {
            return Fill("SELECT name, type FROM veturis_facilities WHERE hotelid = @value", HotelId);
        }

        private DataSet Fill(string Sql, string Value)
        {
            DataSet result = new DataSet();
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(Sql, connection))
            {
                adapter.SelectCommand.Parameters.AddWithValue("value", Value);
                // The adapter opens and closes the connection itself, and disposing it afterwards
                // releases it.
                adapter.Fill(result);
            }
            return result;
        }
    }
}
