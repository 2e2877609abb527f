/*
 * Seeds two hotels in one city, two images and one facility directly into the Postgres tables. It
 * then reads them back through HotelStaticData's four lookups and checks the shape of each result:
 * a slash-joined id string, one row of text columns per hotel, an image table paired with a hotel
 * detail table, and a facility table.
 */
using Core;
using Npgsql;
using System.Configuration;
using System.Data;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    public class HotelStaticDataTests
    {
        [Fact]
        public void ReadsTheCitysHotelsImagesAndFacilities()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["HotelDb"].ConnectionString))
            {
                connection.Open();
                // Deleting 9001 and 9002 before inserting lets the test rerun against the same
                // database. 9002 is inserted first, so the expected 9001/9002 below shows that the
                // ids come back in ascending order, not insert order.
                new NpgsqlCommand(@"DELETE FROM veturis_hotels WHERE hotelid IN ('9001', '9002');
                    INSERT INTO veturis_hotels (hotelid, city, url, address, latitude, longitude, categoryid, description) VALUES
                    ('9002', 'Testville', 'u2', 'Second Street 2', '1.5', '2.5', '9', 'Second'), ('9001', 'Testville', 'u1', 'First Street 1', '3.5', '4.5', '5', 'First');
                    INSERT INTO veturis_images (hotelid, url) VALUES ('9001', 'i1'), ('9001', 'i2');
                    INSERT INTO veturis_facilities (hotelid, name, type) VALUES ('9001', 'Pool', 'Hotel');", connection).ExecuteNonQuery();
            }
            HotelStaticData hsd = new HotelStaticData();

            Assert.Equal("9001/9002", hsd.GetVeturisHotelIds("Testville").Tables[0].Rows[0][0]);

            DataRow hotel = hsd.GetVeturisHotelsByCity("Testville").Tables[0].AsEnumerable().Single(x => x.Field<string>("HotelID") == "9001");
            Assert.Equal(new[] { "u1", "First Street 1", "3.5", "4.5", "5", "First" }, new[] { "URL", "Address", "Latitude", "Longitude", "CategoryID", "Description" }.Select(x => hotel.Field<string>(x)));

            DataSet images = hsd.GetVeturisImages(9001);
            // Sorting the urls makes the check independent of row order.
            Assert.Equal(new[] { "i1", "i2" }, images.Tables[0].AsEnumerable().Select(x => x[0].ToString()).OrderBy(x => x));
            Assert.Equal("First", images.Tables[1].Rows[0]["Description"]);
            Assert.Equal("First Street 1", images.Tables[1].Rows[0]["Address"]);

            DataRow facility = Assert.Single(hsd.GetVeturisHotelFacilities("9001").Tables[0].AsEnumerable());
            Assert.Equal("Pool", facility.Field<string>("Name"));
            Assert.Equal("Hotel", facility.Field<string>("Type"));
        }
    }
}
