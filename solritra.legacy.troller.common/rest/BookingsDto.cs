/*
 * Wraps a list of bookings so it serializes as a bookings element holding one booking element per
 * item. Count, Clear and Add act on the wrapped list, and the items setter replaces it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("bookings")]
    public class BookingsDto
    {
        private List<BookingDto> bookings;

        public BookingsDto()
        {
            bookings = new List<BookingDto>();
        }

        [XmlElement("booking")]
        public List<BookingDto> items
        {
            get { return bookings; }
            set { bookings = value; }
        }

        public int Count => bookings.Count;

        public void Clear()
        {
            bookings.Clear();
        }

        public void Add(BookingDto item)
        {
            bookings.Add(item);
        }
    }
}
