/*
 * Finds an agent's account for one supplier code. It also converts strings to and from the Base64
 * form of their UTF-8 bytes.
 */
using HotelBookingEngine;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class Credentials
    {
        /// <summary>Takes the agent's mapping of the supplier <paramref name="SupplierCode"/>; false when there is none.</summary>
        public static bool getCredentials(List<AgentSupplierMapping> Mappings, ref string UserName, ref string Password, ref string Miscellaneous, string TraceId, string SupplierCode)
        {
            // A null list gives false, just as a missing code does. When several mappings share a
            // code, the first one wins. On false, the ref arguments keep their values.
            AgentSupplierMapping mapping = Mappings?.FirstOrDefault(x => x.SupplierCode == SupplierCode);
            if (mapping == null)
                return false;
            UserName = mapping.UserName;
            Password = mapping.Password;
            Miscellaneous = mapping.Miscellaneous;
            return true;
        }
    }

    public static class EncryptDecryptData
    {
        public static string Encode(string Text)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Text));
        }

        public static string Decode(string Text)
        {
            // Text that is not valid Base64 throws FormatException.
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(Text));
        }
    }
}
