/*
 * A StringWriter whose Encoding property reports the encoding passed to its constructor rather
 * than the base class's UTF-16 default.
 */
using System.Text;
using System.IO;

namespace solritra.legacy.troller.config
{
    public class StringWriterWithEncoding : System.IO.StringWriter
    {
        private Encoding _encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            _encoding = encoding;
        }
        public override Encoding Encoding
        {
            get { return _encoding; }
        }
    }
}
