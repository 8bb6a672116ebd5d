/*
 * Converts a DateTime between local time and UTC for a timezone id, with a flag for daylight
 * saving.
 */
using System;

namespace solritra.legacy.troller.common.legacyTypes
{
    public interface IRMSTimeManager
    {
        DateTime GetUTC(DateTime dateTime, int tzId, bool supportDLS);

        DateTime ConvertUTCtoLocal(DateTime utctime, int tzId, bool supportDls);
    }
}
