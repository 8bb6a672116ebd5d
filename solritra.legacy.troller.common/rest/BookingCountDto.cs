using System.Xml.Serialization;
using solritra.legacy.troller.common.rest;

/**
 * \class   BookingCountDto
 *
 * \version 4.0.34501.0.
 */
namespace solritra.legacy.troller.common.rest
{
    /**
     * \struct  BookingCountDto
     *
     * \brief   Booking count object (transport format).
     */
    [XmlRootAttribute("bookingCount")]

    public class BookingCountDto : BaseDto
    {
        /** \property   _count
         *
         * \brief   Number of.
         */
        private long _count = -1;

        /**
         * \fn  public BookingCountDto()
         *
         * \brief       Constructor.
         * 
         * \attention   This function performs no validation.
         *
         * \post    The instance of the BookingCountDto object.
         */
        public BookingCountDto()
        {
        }

        /** \property   count
         *
         * \brief   Gets or sets the number of.
         *
         * \value   The number of.
         */
        [XmlElement("count")]
        public long count
        {
            // Stays -1 when the reply carries no count element, which tells a missing count apart
            // from a real count of 0.
            get { return _count; }
            set { _count = value; }
        }
    }
}
