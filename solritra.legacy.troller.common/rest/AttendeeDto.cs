using System.Xml.Serialization;
using solritra.legacy.troller.common.rest;

/**
 * \class   AttendeeDto
 *
 * \version 4.0.34501.0.
 */
namespace solritra.legacy.troller.common.rest
{
    /**
     * \struct  AttendeeDto
     *
     * \brief   AttendeeDto object (transport format).
     */
    [XmlRootAttribute("attendee")]
    public class AttendeeDto : BaseDto
    {
        /** \property   _friendlyName
         *
         * \brief   Name of the friendly
         */
        private string _friendlyName = "";

        /** \property   _externalId
         *
         * \brief   Identifier for the external
         */
        private string _externalId = "";

        /**
         * \fn  public AttendeeDto()
         *
         * \brief       Default constructor that does nothing.
         * 
         * \attention   This function performs no validation.
         *
         * \post    The instance of the AttendeeDto object.
         */
        public AttendeeDto()
        {
        } 

        /** \property   friendlyName
         *
         * \brief   Gets or sets the name of the friendly.
         *
         * \value   The name of the friendly.
         */
        public string friendlyName
        {
            // Defaults to an empty string, not null, when the reply has no friendlyName element.
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        /** \property   externalId
         *
         * \brief   Gets or sets the identifier for the external.
         *
         * \value   The identifier for the external.
         */
        public string externalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }
    }
}
