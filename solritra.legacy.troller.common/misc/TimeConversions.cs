using System;

namespace solritra.legacy.troller.common.misc
{
    public class TimeConversions
    {
        /// <summary>
        /// Convert a Java milliseconds value (since 1/1/1970) to a UTC DateTime
        /// object. 
        /// </summary>
        /// <param name="javaMS"></param>
        /// <returns></returns>
        public static DateTime ConvertJavaMillisToDateTime(long javaMS)
        {
            DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Java milliseconds are converted to ticks at 10000 per millisecond. For example,
            // 86400000 gives 1970-01-02 UTC.
            return startDate.Add(new TimeSpan(javaMS * TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Convert a datetime object to milliseconds from 1970 (since Java).
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Int64 ConvertDateTimeToJavaMillis(DateTime dateTime)
        {
            DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A local time is turned into UTC first; other ticks are taken as UTC. Integer division
            // truncates sub-millisecond ticks toward zero.
            if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }
            return (dateTime.Ticks - startDate.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static Int64 ConvertTicksToJavaMillis(Int64 ticks)
        {
            DateTime startDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (ticks - startDate.Ticks) / TimeSpan.TicksPerMillisecond;
        }
    }
}
