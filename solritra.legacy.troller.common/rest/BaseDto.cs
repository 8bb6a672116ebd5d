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

        public string toXmlString()
        {
            return toXmlString(this);
        }

        /// <summary>
        /// Adding an empty prefix mapped to an empty namespace stops the serializer from writing
        /// the xsi and xsd declarations on the root. Because the output goes through a
        /// StringWriter, the XML declaration names UTF-16 as the encoding.
        /// </summary>
        internal static string toXmlString(object dto)
        {
            var xmlns = new XmlSerializerNamespaces();
            xmlns.Add(string.Empty, string.Empty);
            var xmlSerializer = new XmlSerializer(dto.GetType());
            var stringBuilder = new StringBuilder();
            using (TextWriter writer = new StringWriter(stringBuilder))
                xmlSerializer.Serialize(writer, dto, xmlns);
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
