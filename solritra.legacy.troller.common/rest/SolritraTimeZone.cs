/*
 * Serializable timezone record with the XML root timezone. It holds an id, display, short, long
 * and UTC names, raw and current offsets, and two daylight-saving flags, each a plain property
 * over a private field. Strings start as "" and localId and both offsets start at -1, so an
 * instance nobody filled still has non-null strings for CompareTo. CompareTo orders instances, and
 * toXmlString turns one into XML through BaseDto.
 */
using System;
using System.Xml.Serialization;

namespace solritra.legacy.troller.common.rest
{
    /// <summary>
    /// XmlSerializer writes each public read/write property as an element named exactly as the
    /// property, for example &lt;localId&gt; and &lt;dstShortName&gt;.
    /// </summary>
    [Serializable]
    [XmlRoot("timezone")]
    public class SolritraTimeZone : IComparable<SolritraTimeZone>
    {
        private long _localId = -1;
        private string _id = "";
        private string _displayName = "";
        private string _shortName = "";
        private string _dstShortName = "";
        private string _longName = "";
        private string _dstLongName = "";
        private string _utcName = "";
        /// <summary>
        /// Because offset also starts at -1, an unfilled instance sorts below one whose offsets are
        /// 0 when their ids and names match.
        /// </summary>
        private long _rawOffset = -1;
        private long _offset = -1;
        private bool _inDST;
        private bool _usesDST;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build instances.
        /// </summary>
        public SolritraTimeZone()
        {
        }

        public long localId
        {
            get => _localId;
            set => _localId = value;
        }

        public string id
        {
            get => _id;
            set => _id = value;
        }

        public string displayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        public string shortName
        {
            get => _shortName;
            set => _shortName = value;
        }

        public string dstShortName
        {
            get => _dstShortName;
            set => _dstShortName = value;
        }

        public string longName
        {
            get => _longName;
            set => _longName = value;
        }

        public string dstLongName
        {
            get => _dstLongName;
            set => _dstLongName = value;
        }

        public string utcName
        {
            get => _utcName;
            set => _utcName = value;
        }

        public long rawOffset
        {
            get => _rawOffset;
            set => _rawOffset = value;
        }

        public long offset
        {
            get => _offset;
            set => _offset = value;
        }

        public bool inDST
        {
            get => _inDST;
            set => _inDST = value;
        }

        public bool usesDST
        {
            get => _usesDST;
            set => _usesDST = value;
        }

        /// <summary>
        /// Only id, shortName, dstShortName, dstLongName, offset, rawOffset and inDST affect the
        /// result, in that order: the first field that differs orders the two. displayName,
        /// longName, utcName, localId and usesDST are ignored. The result is 0 only when every
        /// compared field matches.
        /// </summary>
        public int CompareTo(SolritraTimeZone other)
        {
            // string.CompareTo uses the current culture, not ordinal order: "a" sorts before "B"
            // here, although ordinal comparison would put "B" (66) before "a" (97). A null other
            // throws NullReferenceException, as does a null id on this instance; a null other.id
            // makes this call return 1.
            if (id.CompareTo(other.id) != 0)
                return id.CompareTo(other.id);
            if (shortName.CompareTo(other.shortName) != 0)
                return shortName.CompareTo(other.shortName);
            if (dstShortName.CompareTo(other.dstShortName) != 0)
                return dstShortName.CompareTo(other.dstShortName);
            if (dstLongName.CompareTo(other.dstLongName) != 0)
                return dstLongName.CompareTo(other.dstLongName);
            if (offset != other.offset)
                return offset.CompareTo(other.offset);
            if (rawOffset != other.rawOffset)
                return rawOffset.CompareTo(other.rawOffset);
            // bool.CompareTo orders false before true, so a zone outside DST sorts before the same
            // zone in DST.
            return inDST.CompareTo(other.inDST);
        }

        /// <summary>
        /// The same XML form as the DTOs' (BaseDto.toXmlString).
        /// </summary>
        public string toXmlString()
        {
            return BaseDto.toXmlString(this);
        }
    }
}
