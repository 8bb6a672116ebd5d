/*
 * Read-only view of one room's settings and state: ids, scheduling flags, timezone and
 * daylight-saving choice, seating, confirmation email options, template ids and the result of the
 * last troll. utcCurrentTroll is its only settable property.
 */
using System;

namespace solritra.legacy.troller.common.legacyTypes
{
    public interface IRMSRoom
    {
        string RoomName { get; }

        string idNetLinxID { get; }

        short idRoomID { get; }

        short idGroupID { get; }

        bool bRoomIsSchedulable { get; }

        bool bRoomIsUserSchedulable { get; }

        string txtSchedulingPlugin { get; }

        /// <summary>
        /// A short, which widens implicitly to the int tzId that IRMSTimeManager takes.
        /// </summary>
        short idTimezoneID { get; }

        bool bUseDaylightSaving { get; }

        short idRoomPrestigeID { get; }

        short nNumberOfSeats { get; }

        string txtMapURL { get; }

        DateTime utcScheduleLastUpdated { get; }

        string txtSendConfirmationEmailTo { get; }

        bool bSendConfirmationEmailToOrginator { get; }

        string txtEquipmentList { get; }

        bool bTrolled { get; }

        bool bTrollFailure { get; }

        string txtTrollFailure { get; }

        short idNewApptTemplateID { get; }

        short idModApptTemplateID { get; }

        DateTime utcCurrentTroll { get; set; }

        DateTime dtExpiryDate { get; }

        object GetObject();
    }
}
