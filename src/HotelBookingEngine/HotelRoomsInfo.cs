using System.Collections.Generic;

namespace HotelBookingEngine
{
    public static class HotelRoomsInfo
    {
        /// <summary>One room name for each requested room.</summary>
        public static string[] GetHotelRoomInfo(List<string> RoomNames)
        {
            return RoomNames.ToArray();
        }
    }
}
