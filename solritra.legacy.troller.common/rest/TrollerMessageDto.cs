/*
 * DTO pairing a command with a message text, both starting as empty strings; with no XmlRoot, its
 * element name comes from the class or from the containing list.
 */
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    public class TrollerMessageDto : BaseDto
    {
        private string _command = "";
        private string _message = "";
        public TrollerMessageDto()
        {
        }

        public string command
        {
            get => _command;
            set => _command = value;
        }

        public string message
        {
            get => _message;
            set => _message = value;
        }

    }
}
