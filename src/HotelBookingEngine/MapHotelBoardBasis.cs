/*
 * Maps a supplier's free-text board name to a master board code by how the name begins, and tells
 * whether a value already is such a code.
 */
using System.Collections.Generic;
using System.Linq;

namespace HotelBookingEngine
{
    public static class MapHotelBoardBasis
    {
        // The beginning of a supplier's board name and the master code it maps to.
        private static readonly Dictionary<string, string> MasterBoards = new Dictionary<string, string>
        {
            { "ROOM ONLY", "RO" },
            { "ACCOMMODATION ONLY", "RO" },
            { "BED AND BREAKFAST", "BB" },
            { "HALF BOARD", "HB" },
            { "FULL BOARD", "FB" },
            { "ALL INCLUSIVE", "AI" }
        };

        public static string GetMappedBoardBasis(string BoardName)
        {
            // Upper-casing and turning hyphens into spaces makes "Half-board plus drinks" map to
            // HB. A name that no prefix matches, such as "Breakfast", is returned unchanged, and a
            // null name throws.
            string name = BoardName.ToUpper().Replace('-', ' ');
            KeyValuePair<string, string> board = MasterBoards.FirstOrDefault(x => name.StartsWith(x.Key));
            return board.Value ?? BoardName;
        }

        public static bool IsMasterBoardBasis(string Value)
        {
            // Only RO, BB, HB, FB and AI count, matched case-sensitively.
            return MasterBoards.ContainsValue(Value);
        }
    }
}
