using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    /// <summary>
    /// Base of every transport object: the server's id and the helpers the DTOs share.
    /// </summary>
    public class BaseDto
    {
        public long id { get; set; }

        /// <summary>
        /// Same form as SolritraTimeZone.toXmlString: no xsi and xsd declarations, and a UTF-16
        /// XML declaration from the StringWriter.
        /// </summary>
        public string toXmlString()
        {
            var xmlns = new XmlSerializerNamespaces();
            xmlns.Add(string.Empty, string.Empty);
            var xmlSerializer = new XmlSerializer(GetType());
            var stringBuilder = new StringBuilder();
            using (TextWriter writer = new StringWriter(stringBuilder))
                xmlSerializer.Serialize(writer, this, xmlns);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Removes all white space, so texts that differ only in spacing compare equal. Null gives "".
        /// </summary>
        protected static string stripWhiteSpace(string text)
        {
            return text == null ? "" : Regex.Replace(text, @"\s+", "");
        }
    }
}
