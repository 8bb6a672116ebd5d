/*
 * XML DTO with the root troller, carrying a troller name and host; only name reaches the XML.
 */
using System.Text;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot(ElementName = "troller")]
    public class TrollerDto : BaseDto
    {
        private string _name;

        /// <summary>
        /// A public field marked XmlIgnore, so host is left out of serialized XML and stays null
        /// after deserialization.
        /// </summary>
        [XmlIgnore]
        public string host;

        public TrollerDto()
        {
        }

        public TrollerDto(string name, string host)
        {
            _name = name;
            this.host = host;
        }

        public string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// For name "a" and host "h", this returns the lines "TrollerDto", "Name = a" and "Host =
        /// h", each ending in a newline.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            s.AppendLine("TrollerDto");
            s.AppendLine(string.Format("{0} = {1}", "Name", _name));
            s.AppendLine(string.Format("{0} = {1}", "Host", host));
            return s.ToString();
        }
    }
}
