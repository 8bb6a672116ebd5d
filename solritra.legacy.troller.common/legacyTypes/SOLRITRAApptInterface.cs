/*
 * Gives each instance its own ready-made SOLRITRAAppointmentManager in a public field, while
 * keeping this wrapper class itself hidden from COM.
 */
using System.Runtime.InteropServices;

namespace solritra.legacy.troller.common.legacyTypes
{
    [ComVisibleAttribute(false)]
    public class SOLRITRAApptInterface
    {
        public SOLRITRAAppointmentManager SOLRITRAAppointmentMgr = new SOLRITRAAppointmentManager();
    }
}
