/*
 * Converts objects to and from XML text with an XmlSerializer built for the type argument, and
 * names the kinds of engine event.
 */
using System.IO;
using System.Xml.Serialization;

namespace Core
{
    public static class Common
    {
        public static string Serialize<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The root element must carry T's name, for example HotelSearchRQ. Text of another shape
        /// throws InvalidOperationException.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    public enum EventType
    {
        Search,
        Rooms,
        Price,
        CheckRates,
        PreBooking,
        Book,
        Cancel
    }
}
