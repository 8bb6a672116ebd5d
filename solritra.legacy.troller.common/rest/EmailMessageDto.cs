/*
 * Carries an email's subject, recipients and bodies, serializing the plain text as a "message"
 * attribute and leaving the HTML body out of the XML.
 */
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    public class EmailMessageDto
    {
        public string subject { get; set; }

        [XmlAttribute("message")]
        public string textMessage { get; set; }

        [XmlIgnore]
        public string htmlMessage { get; set; }

        public string to { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
    }
}
