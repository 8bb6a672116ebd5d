/*
 * XML root trollerMessages holding a list of TrollerMessageDto, with count, clear, add, and a
 * comma-joined string of the messages' ids.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    [XmlRoot("trollerMessages")]
    public class TrollerMessagesDto
    {
        private List<TrollerMessageDto> messages = new List<TrollerMessageDto>();
        public TrollerMessagesDto()
        {
        }

        /// <summary>
        /// XmlElement on a list writes each item as a &lt;trollerMessage&gt; element directly under
        /// the root, with no &lt;items&gt; wrapper.
        /// </summary>
        [XmlElement("trollerMessage")]
        public List<TrollerMessageDto> items
        {
            get => this.messages;
            set => this.messages = value;
        }

        public int Count => this.messages.Count;

        public void Clear()
        {
            this.messages.Clear();
        }

        public void Add(TrollerMessageDto item)
        {
            this.messages.Add(item);
        }

        public string allIDsToString()
        {
            // Commas bracket every id: ids 5 and 9 give ",5,9,". With no messages, s stays "," of
            // length 1 and the method returns "".
            var s = ",";
            foreach (var message in messages)
            {
                s += message.id + ",";
            }
            return s.Length > 1 ? s : "";
        }
    }
}
