using System;
using System.Xml.Serialization;
using log4net;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.misc;

/**
 * \class   BookingAuxiliaryDto
 *
 * \version 4.0.34501.0.
 */
namespace solritra.legacy.troller.common.rest
{
    /**
     * \struct  BookingAuxiliaryDto
     *
     * \brief   Booking auxiliary data object (transport format).
     */
    public class BookingAuxiliaryDto : BaseDto, IComparable<BookingAuxiliaryDto>
    {
        /** \property   _auxText1
         *
         * \brief   The auxiliary text 1
         */
        private string _auxText1 = "";

        /** \property   _auxText2
         *
         * \brief   The auxiliary text 2
         */
        private string _auxText2 = "";

        /** \property   _auxText3
         *
         * \brief   The auxiliary text 3
         */
        private string _auxText3 = "";

        /** \property   _auxText4
         *
         * \brief   The auxiliary text 4
         */
        private string _auxText4 = "";

        /** \property   _auxText5
         *
         * \brief   The auxiliary text 5
         */
        private string _auxText5 = "";

        /** \property   _auxInt1
         *
         * \brief   The auxiliary int 1
         */
        private int _auxInt1 = -1;

        /** \property   _auxInt2
         *
         * \brief   The auxiliary int 2.
         */
        private int _auxInt2 = -1;

        /** \property   _auxInt3
         *
         * \brief   The auxiliary int 3
         */
        private int _auxInt3 = -1;

        /** \property   _auxInt4
         *
         * \brief   The auxiliary int 4
         */
        private int _auxInt4 = -1;

        /** \property   _auxInt5
         *
         * \brief   The auxiliary int 5
         */
        private int _auxInt5 = -1;

        /** \property   _auxMemo1
         *
         * \brief   The auxiliary memo 1
         */
        private string _auxMemo1 = "";

        /** \property   _auxMemo2
         *
         * \brief   The auxiliary memo 2
         */
        private string _auxMemo2 = "";

        /** \property   _auxMemo3
         *
         * \brief   The auxiliary memo 3
         */
        private string _auxMemo3 = "";

        /** \property   _localStartDateTimeMillis
         *
         * \brief   The local start date time millis
         */
        private long _localStartDateTimeMillis;

        /** \property   _localEndDateTimeMillis
         *
         * \brief   The local end date time millis
         */
        private long _localEndDateTimeMillis;

        /** \property   _lastTrollMillis
         *
         * \brief   The last troll millis
         */
        private long _lastTrollMillis;

        /** \property   _lastModifiedMillis
         *
         * \brief   The last modified millis
         */
        private long _lastModifiedMillis;
        
        /**
         * \fn  public BookingAuxiliaryDto()
         *
         * \brief       Constructor.
         * 
         * \attention   This function performs no validation.
         *
         * \post    The instance of the BookingAuxiliaryDto object.
         */
        public BookingAuxiliaryDto()
        {
        }

        /** \property   auxText1
         *
         * \brief   Gets or sets the auxiliary text 1.
         *
         * \value   The auxiliary text 1.
         */
        public string auxText1
        {
            get { return _auxText1; }
            set { _auxText1 = value; }
        }

        /** \property   auxText2
         *
         * \brief   Gets or sets the auxiliary text 2.
         *
         * \value   The auxiliary text 2.
         */
        public string auxText2
        {
            get { return _auxText2; }
            set { _auxText2 = value; }
        }

        /** \property   auxText3
         *
         * \brief   Gets or sets the auxiliary text 3.
         *
         * \value   The auxiliary text 3.
         */
        public string auxText3
        {
            get { return _auxText3; }
            set { _auxText3 = value; }
        }

        /** \property   auxText4
         *
         * \brief   Gets or sets the auxiliary text 4.
         *
         * \value   The auxiliary text 4.
         */
        public string auxText4
        {
            get { return _auxText4; }
            set { _auxText4 = value; }
        }

        /** \property   auxText5
         *
         * \brief   Gets or sets the auxiliary text 5.
         *
         * \value   The auxiliary text 5.
         */
        public string auxText5
        {
            get { return _auxText5; }
            set { _auxText5 = value; }
        }

        /** \property   auxInt1
         *
         * \brief   Gets or sets the auxiliary int 1.
         *
         * \value   The auxiliary int 1.
         */
        public int auxInt1
        {
            get { return _auxInt1; }
            set { _auxInt1 = value; }
        }

        /** \property   auxInt2
         *
         * \brief   Gets or sets the auxiliary int 2.
         *
         * \value   The auxiliary int 2.
         */
        public int auxInt2
        {
            get { return _auxInt2; }
            set { _auxInt2 = value; }
        }

        /** \property   auxInt3
         *
         * \brief   Gets or sets the auxiliary int 3.
         *
         * \value   The auxiliary int 3.
         */
        public int auxInt3
        {
            get { return _auxInt3; }
            set { _auxInt3 = value; }
        }

        /** \property   auxInt4
         *
         * \brief   Gets or sets the auxiliary int 4.
         *
         * \value   The auxiliary int 4.
         */
        public int auxInt4
        {
            get { return _auxInt4; }
            set { _auxInt4 = value; }
        }

        /** \property   auxInt5
         *
         * \brief   Gets or sets the auxiliary int 5.
         *
         * \value   The auxiliary int 5.
         */
        public int auxInt5
        {
            get { return _auxInt5; }
            set { _auxInt5 = value; }
        }

        /** \property   auxMemo1
         *
         * \brief   Gets or sets the auxiliary memo 1.
         *
         * \value   The auxiliary memo 1.
         */
        public string auxMemo1
        {
            get { return _auxMemo1; }
            set { _auxMemo1 = value; }
        }

        /** \property   auxMemo2
         *
         * \brief   Gets or sets the auxiliary memo 2.
         *
         * \value   The auxiliary memo 2.
         */
        public string auxMemo2
        {
            get { return _auxMemo2; }
            set { _auxMemo2 = value; }
        }

        /** \property   auxMemo3
         *
         * \brief   Gets or sets the auxiliary memo 3.
         *
         * \value   The auxiliary memo 3.
         */
        public string auxMemo3
        {
            get { return _auxMemo3; }
            set { _auxMemo3 = value; }
        }



        /** \property   localStartDateTimeMillis
         *
         * \brief   Gets or sets the local start date time millis.
         *
         * \value   The local start date time millis.
         */
        public long localStartDateTimeMillis
        {
            get { return _localStartDateTimeMillis; }
            set { _localStartDateTimeMillis = value; }
        }

        /** \property   localEndDateTimeMillis
         *
         * \brief   Gets or sets the local end date time millis.
         *
         * \value   The local end date time millis.
         */
        public long localEndDateTimeMillis
        {
            get { return _localEndDateTimeMillis; }
            set { _localEndDateTimeMillis = value; }
        }

        /** \property   lastTrollMillis
         *
         * \brief   Gets or sets the last troll millis.
         *
         * \value   The last troll millis.
         */
        public long lastTrollMillis
        {
            get { return _lastTrollMillis; }
            set { _lastTrollMillis = value; }
        }

        /** \property   lastModifiedMillis
         *
         * \brief   Gets or sets the last modified millis.
         *
         * \value   The last modified millis.
         */
        public long lastModifiedMillis
        {
            get { return _lastModifiedMillis; }
            set { _lastModifiedMillis = value; }
        }

        /**
         * \fn  public int CompareTo(BookingAuxiliaryDto other)
         *
         * \brief   Compare to.
         *
         * \post    if the BookingAuxiliaryDto objects are the same, i.e. are equal, zero is returned,
         *  otherwise one is returned.  A zero means that the objects are the same, a non zero 
         *  means that some property of the object has changed.
         *
         * \param   other   The other.
         *
         * \return  An int.
         */
        protected static readonly ILog log = LogManager.GetLogger("BookingAux");
        
        /// <summary>
        /// Not an ordering: it returns 0 when all fields match and 1 on the first difference, so it
        /// must not be used for sorting. Text and memo fields are compared after stripping
        /// whitespace; integer fields and lastModifiedMillis are compared exactly. Field times
        /// other than last-modified are ignored.
        /// </summary>
        public int CompareTo(BookingAuxiliaryDto other)
        {
            //User should ignore differences in leading and trailing whitespace  IT002-4806
            string thisValue = stripWhiteSpace(this._auxText1);
            // Throws NullReferenceException if other is null.
            string otherValue = stripWhiteSpace(other._auxText1);
            // string.CompareTo is culture-sensitive, so values that are ordinally different may
            // still count as unchanged.
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxText1 changed");
                return 1;
            }

            thisValue = stripWhiteSpace(this._auxText2);
            otherValue = stripWhiteSpace(other._auxText2);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxText2 changed");
                return 1;
            }

            thisValue = stripWhiteSpace(this._auxText3);
            otherValue = stripWhiteSpace(other._auxText3);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxText3 changed");
                return 1;
            }
            
            thisValue = stripWhiteSpace(this._auxText4);
            otherValue = stripWhiteSpace(other._auxText4);
            
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxText4 changed");
                return 1;
            }
            
            thisValue = stripWhiteSpace(this._auxText5);
            otherValue = stripWhiteSpace(other._auxText5);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxText5 changed");
                return 1;
            }

            // -1 is the default for every integer field, so an element missing from the reply
            // compares equal to an explicit -1.
            if (this._auxInt1 != other._auxInt1)
            {
                log.Debug("AuxInt1 changed");
                return 1;
            }

            if (this._auxInt2 != other._auxInt2)
            {
                log.Debug("AuxInt2 changed");
                return 1;
            }

            if (this._auxInt3 != other._auxInt3)
            {
                log.Debug("AuxInt3 changed");
                return 1;
            }

            if (this._auxInt4 != other._auxInt4)
            {
                log.Debug("AuxInt4 changed");
                return 1;
            }

            if (this._auxInt5 != other._auxInt5)
            {
                log.Debug("AuxInt5 changed");
                return 1;
            }

            thisValue = stripWhiteSpace(this._auxMemo1);
            otherValue = stripWhiteSpace(other._auxMemo1);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxMemo1 changed");
                return 1;
            }
            thisValue = stripWhiteSpace(this._auxMemo2);
            otherValue = stripWhiteSpace(other._auxMemo2);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxMemo2 changed");
                return 1;
            }
            thisValue = stripWhiteSpace(this._auxMemo3);
            otherValue = stripWhiteSpace(other._auxMemo3);
            if (thisValue.CompareTo(otherValue) != 0)
            {
                log.Debug("AuxMemo3 changed");
                return 1;
            }
            // A change only in the modified timestamp still counts as a change, even when all data
            // fields match.
            if (this._lastModifiedMillis != other._lastModifiedMillis)
            {
                // Both times are converted from Java epoch milliseconds only for the log line.
                log.Debug("ModifiedDate changed from: " + TimeConversions.ConvertJavaMillisToDateTime(lastModifiedMillis) + " to: " + TimeConversions.ConvertJavaMillisToDateTime(other.lastModifiedMillis));
                return 1;
            }

            return 0;
        }
    }
}
