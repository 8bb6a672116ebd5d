/*
 * Holds one appointment record as private fields behind get/set properties, exposes it to COM and
 * serializes it to XML. The record covers ids, local and UTC times, organizer data, welcome texts,
 * auxiliary values and recurrence settings. toXmlString hands the instance to XmlSerializer, so
 * only public read/write properties without [XmlIgnore] reach the XML, and the recurrence details
 * stay out. txtRecurringPattern turns the recurrence fields into an English phrase through the
 * private mapper methods. CopyDataFrom and Clone copy the same field set one assignment at a time,
 * and ToString writes a multi-line summary for logs.
 */
namespace solritra.legacy.troller.common.legacyTypes
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml.Serialization;

#pragma warning disable 1591

    /// <summary>
    /// [ComVisible(true)] lets COM clients use the class and ProgId sets the name it is registered
    /// under. [Serializable] lets runtime serializers write every private field, m_ErrorDescription
    /// included, which is wider than what XmlSerializer writes through the properties.
    /// </summary>
    [ComVisible(true), ProgId("SOLRITRATroller.SOLRITRAAppointment"), Serializable]
    public class SOLRITRAAppointment : IRMSAppointment
    {
        // Fields
        private int _idAppointmentID;
        /// <summary>
        /// A string id, unlike the int _idAppointmentID. ToString prints it under the label
        /// "externalId".
        /// </summary>
        private string _idSCHAppointmentID;
        private int _idParentAppointmentID;
        private int _idRoomID;
        private int _idMacroID;
        private string _txtOrganizerUsername;
        private int _idUserID;
        private SOLRITRAApptType _idApptType;
        private bool _bDisabled;
        /// <summary>
        /// The local times and the _utc times below are stored side by side, and nothing in this
        /// class converts one into the other. Setting dtStartTime leaves utcStartTime as it was, so
        /// callers must keep both pairs in step.
        /// </summary>
        private DateTime _dtStartTime;
        private DateTime _dtEndTime;
        private DateTime _utcStartTime;
        private DateTime _utcEndTime;
        private DateTime _utcCreated;
        private DateTime _utcModified;
        private DateTime _utcLastTroll;
        /// <summary>
        /// Stored as given. It is not derived from start and end time, so changing either time does
        /// not change it.
        /// </summary>
        private int _nDuration;
        private bool _bAllDay;
        private bool _bManuallyEntered;
        private bool _bOutdoorActivity;
        private bool _bExtendedAppoinment;
        private string _txtPassword;
        private string _txtG3WelcomeImage;
        private string _txtOrganizerName;
        private string _txtOrganizerAddress;
        private string _txtLocation;
        private string _txtSubject;
        /// <summary>
        /// The constructor sets this to "", but a setter or a copy can put null here. The
        /// memDetails getter trims the text on read, and only there.
        /// </summary>
        private string _memDetails;
        private string _memAttending;
        private bool _bExecutePresetManually;
        private string _memConnectLinxPreset;
        private string _txtWelcomeImage;
        private string _txtWelcomeMessage1;
        private string _txtWelcomeMessage2;
        private string _txtWelcomeMessage3;
        private string _txtWelcomeMessage4;
        private string _txtWelcomeMessage5;
        private string _txtSCHAuxillary1;
        private string _txtSCHAuxillary2;
        private string _txtSCHAuxillary3;
        private string _txtSCHAuxillary4;
        private string _txtSCHAuxillary5;
        private int _nSCHAuxillary1;
        private int _nSCHAuxillary2;
        private int _nSCHAuxillary3;
        private int _nSCHAuxillary4;
        private int _nSCHAuxillary5;
        private string _memSCHAuxillary1;
        private string _memSCHAuxillary2;
        private string _memSCHAuxillary3;
        /// <summary>
        /// Gates txtRecurringPattern: when false, the pattern is "None" whatever the other
        /// recurrence fields hold.
        /// </summary>
        private bool _bRecurring;
        /// <summary>
        /// Selects the Daily, Weekly, Monthly or Yearly branch of txtRecurringPattern. A value
        /// outside these four leaves the pattern as "".
        /// </summary>
        private SOLRITRAApptRecurrenceType _idRecurringType;
        private SOLRITRARecurrenceEnd _idRecurringEnd;
        private int _nRecurringOccurances;
        private DateTime _dtRecurringEndTime;
        /// <summary>
        /// Inside the Daily, Monthly and Yearly branches, ExplictDay reads the numeric
        /// day/frequency fields and ReferenceDay reads the index/selection enums. The Weekly branch
        /// ignores the mode.
        /// </summary>
        private SOLRITRARecurrenceMode _idRecurringMode;
        private int _nRecDayFrequency;
        private SOLRITRADaySelection _idRecDaySelection;
        private int _nRecWeekFrequency;
        /// <summary>
        /// Weekday bitmask built from the C_ constants, one bit per day. For example, Monday,
        /// Wednesday and Friday give 2 + 8 + 32 = 42. The Rec&lt;Day&gt; properties each touch one
        /// bit, while nRecDaysIncluded reads or replaces the whole int.
        /// </summary>
        private int _nRecDaysIncluded;
        private int _nRecMonthFrequency;
        private int _nRecDayValue;
        private SOLRITRADayIndex _idRecDayIndex;
        private SOLRITRAInclusiveDay _idRecDayInclusive;
        /// <summary>
        /// Typed as SOLRITRAMonthValue, not int, and rendered by GetMonthName in the Yearly branch
        /// of txtRecurringPattern.
        /// </summary>
        private SOLRITRAMonthValue _nRecMonthValue;
        /// <summary>
        /// Set to "" by the constructor and returned as is by ErrorDescription(). CopyDataFrom and
        /// Clone do not carry it over.
        /// </summary>
        private string m_ErrorDescription;

        /// <summary>
        /// Day bit values for the weekday mask kept in _nRecDaysIncluded, read and set by the
        /// RecSunday..RecSaturday properties.
        /// </summary>
        private const byte C_SUNDAY = 1;
        private const byte C_MONDAY = 2;
        private const byte C_TUESDAY = 4;
        private const byte C_WEDNESDAY = 8;
        private const byte C_THURSDAY = 16;
        /// <summary>
        /// 0x20 is 32 and 0x40 is 64. The seven day bits together make 127, so bits from 128 upward
        /// are never read or changed by the Rec&lt;Day&gt; properties.
        /// </summary>
        private const byte C_FRIDAY = 0x20;
        private const byte C_SATURDAY = 0x40;

        // Methods
        public SOLRITRAAppointment()
        {
            // These three start as "" rather than null. Every other string field starts null until
            // set.
            m_ErrorDescription = "";
            _memDetails = "";
            _memAttending = "";
        }

        /// <summary>
        /// Builds a new XmlSerializer for the runtime type and writes into a StringBuilder. Any
        /// public read/write property that lacks [XmlIgnore] becomes an element. The get-only
        /// txtRecurringPattern and the [XmlIgnore] recurrence and welcome properties are left out.
        /// XmlSerializer needs the public parameterless constructor above to handle this type.
        /// </summary>
        public string toXmlString()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from writing
            // its default xsi and xsd namespace declarations on the root element.
            namespaces.Add(string.Empty, string.Empty);
            // Uses GetType() rather than a fixed typeof, so a derived instance is serialized with
            // its own members.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            StringBuilder sb = new StringBuilder();
            // A StringWriter reports UTF-16 as its encoding, so the XML declaration in the result
            // says utf-16 even though it is returned as a .NET string.
            using (TextWriter writer = new StringWriter(sb))
            {
                // Reads every property through its getter. memDetails therefore appears trimmed in
                // the XML even though the field holds the raw text.
                serializer.Serialize(writer, this, namespaces);
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// One bit per day in _nRecDaysIncluded. The getter tests the bit and the setter ORs it in
        /// or masks it out, leaving the other six day bits and any higher bits unchanged. Marked
        /// [XmlIgnore], so the day choice does not appear in toXmlString output.
        /// </summary>
        [XmlIgnore]
        public bool RecSunday
        {
            get
            {
                // Any nonzero AND result counts as true. For example, a mask of 42 gives 42 & 1 =
                // 0, so Sunday reads false.
                return ((this._nRecDaysIncluded & C_SUNDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_SUNDAY;
                }
                else
                {
                    // The byte constant widens to int before ~, so ~1 is -2, with every bit set
                    // but bit 0. Only Sunday is cleared. For example, 43 & -2 = 42.
                    this._nRecDaysIncluded &= ~C_SUNDAY;
                }
            }
        }

        [XmlIgnore]
        public bool RecMonday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_MONDAY) != 0);
            }
            set
            {
                if (value)
                {
                    // Setting an already-set bit is a no-op. For example, 42 | 2 stays 42.
                    this._nRecDaysIncluded |= C_MONDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_MONDAY;
                }
            }
        }

        [XmlIgnore]
        public bool RecTuesday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_TUESDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_TUESDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_TUESDAY;
                }
            }
        }

        [XmlIgnore]
        public bool RecWednesday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_WEDNESDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_WEDNESDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_WEDNESDAY;
                }
            }
        }

        [XmlIgnore]
        public bool RecThursday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_THURSDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_THURSDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_THURSDAY;
                }
            }
        }

        [XmlIgnore]
        public bool RecFriday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_FRIDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_FRIDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_FRIDAY;
                }
            }
        }

        /// <summary>
        /// Highest day bit (64). It is checked last in GetDayNameList, so Saturday is always named
        /// last in a weekly pattern.
        /// </summary>
        [XmlIgnore]
        public bool RecSaturday
        {
            get
            {
                return ((this._nRecDaysIncluded & C_SATURDAY) != 0);
            }
            set
            {
                if (value)
                {
                    this._nRecDaysIncluded |= C_SATURDAY;
                }
                else
                {
                    this._nRecDaysIncluded &= ~C_SATURDAY;
                }
            }
        }

        /// <summary>
        /// Get-only, so XmlSerializer skips it. It is rebuilt on each read from _bRecurring,
        /// _idRecurringType, _idRecurringMode and the fields each branch needs, through the private
        /// mapper methods. A type or mode that matches no case leaves the result as "".
        /// </summary>
        public string txtRecurringPattern
        {
            get
            {
                string output;
                // Any exception thrown while building the text, such as from an empty weekday mask
                // in GetDayNameList, turns into the fixed text "ERROR!" instead of reaching the
                // caller.
                try
                {
                    output = "";
                    // A non-recurring appointment gets "None" without looking at type or mode.
                    if (_bRecurring)
                    {
                        switch (this._idRecurringType)
                        {
                            case SOLRITRAApptRecurrenceType.Daily:
                                // Daily uses the mode to choose between a day count and a named
                                // day group.
                                switch (this._idRecurringMode)
                                {
                                    case SOLRITRARecurrenceMode.ExplictDay:
                                        // Reads the property, not the field, but both return the
                                        // same value. With _nRecDayFrequency = 3 the text is
                                        // "every 3 day(s)". No range check is made, so 0 or a
                                        // negative count prints as is.
                                        output = "every " + this.nRecDayFrequency.ToString() + " day(s)";
                                        break;

                                    case SOLRITRARecurrenceMode.ReferenceDay:
                                        // With EveryWeekday the text is "every weekday". An
                                        // unmapped selection gives "every unknown".
                                        output = "every " + this.GetDaySelectionString(this._idRecDaySelection);
                                        break;
                                }
                                break;

                            case SOLRITRAApptRecurrenceType.Weekly:
                                // The mode plays no part here. With _nRecWeekFrequency = 2 and
                                // Monday plus Wednesday set, the text is "every 2 week(s) on
                                // Monday, and Wednesday". With no day bits set, GetDayNameList
                                // throws and the catch returns "ERROR!".
                                output = "every " + this._nRecWeekFrequency + " week(s) on " + this.GetDayNameList();
                                break;

                            case SOLRITRAApptRecurrenceType.Monthly:
                                switch (this._idRecurringMode)
                                {
                                    case SOLRITRARecurrenceMode.ExplictDay:
                                        // With _nRecDayValue = 15 and _nRecMonthFrequency = 1 the
                                        // text is "day 15 of every 1 month(s)". The day is not
                                        // checked against the month length.
                                        output = "day " + this._nRecDayValue + " of every " + this._nRecMonthFrequency + " month(s)";
                                        break;

                                    case SOLRITRARecurrenceMode.ReferenceDay:
                                        // With index Second, inclusive Tuesday and month frequency
                                        // 3, the text is "the second Tuesday of every 3 month(s)".
                                        output = "the " +
                                            this.GetDayIndexString(this._idRecDayIndex) +
                                            " " +
                                            this.GetDayInclusiveString(this._idRecDayInclusive) +
                                            " of every " +
                                            this._nRecMonthFrequency +
                                            " month(s)";
                                        break;
                                }
                                break;

                            case SOLRITRAApptRecurrenceType.Yearly:
                                switch (this._idRecurringMode)
                                {
                                    case SOLRITRARecurrenceMode.ExplictDay:
                                        // With March and day 15 the text is "every March 15". The
                                        // month comes from _nRecMonthValue and the day from
                                        // _nRecDayValue, with no date validation.
                                        output = "every " + this.GetMonthName(this._nRecMonthValue) + " " + this._nRecDayValue;
                                        break;

                                    case SOLRITRARecurrenceMode.ReferenceDay:
                                        // With index Last, inclusive Weekday and December, the
                                        // text is "the last weekday of December". No frequency is
                                        // printed for yearly patterns.
                                        output = "the " + this.GetDayIndexString(this._idRecDayIndex) + " " + this.GetDayInclusiveString(this._idRecDayInclusive) + " of " + this.GetMonthName(this._nRecMonthValue);
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // "None" here differs from "", which only arises for a recurring
                        // appointment whose type or mode matches no case.
                        output = "None";
                    }
                }
                catch
                {
                    // The catch takes any exception type and drops its details. ErrorDescription
                    // is not updated.
                    output = "ERROR!";
                }

                return output;
            }
        }

        /// <summary>
        /// Returns the stored message, "" unless it has been changed elsewhere since construction.
        /// </summary>
        public string ErrorDescription()
        {
            return m_ErrorDescription;
        }

        /// <summary>
        /// Returns this same instance, as SOLRITRARoom.GetObject does.
        /// </summary>
        public object GetObject()
        {
            return this;
        }

        /// <summary>
        /// Maps the Daily reference-day choice to the word placed after "every " in
        /// txtRecurringPattern.
        /// </summary>
        private string GetDaySelectionString(SOLRITRADaySelection DaySelection)
        {
            string temp = "";

            switch (DaySelection)
            {
                case SOLRITRADaySelection.EveryDay:
                    temp = "day";
                    break;
                case SOLRITRADaySelection.EveryWeekday:
                    temp = "weekday";
                    break;
                case SOLRITRADaySelection.EveryWeekendDay:
                    temp = "weekend day";
                    break;
                default:
                    // Any value outside the three cases gives "unknown", so the pattern reads
                    // "every unknown" rather than failing.
                    temp = "unknown";
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Lists the chosen weekdays from the _nRecDaysIncluded bits as one English phrase for the
        /// Weekly pattern. It assumes at least one day bit is set.
        /// </summary>
        private string GetDayNameList()
        {
            // An untyped ArrayList, so each item is cast back to string when the phrase is joined.
            ArrayList DayNameList = new ArrayList();
            string temp = "";

            // Days are checked in fixed order from Sunday to Saturday, so the output order follows
            // the week and not the order in which bits were set.
            if (RecSunday) { DayNameList.Add("Sunday"); };
            if (RecMonday) { DayNameList.Add("Monday"); };
            if (RecTuesday) { DayNameList.Add("Tuesday"); };
            if (RecWednesday) { DayNameList.Add("Wednesday"); };
            if (RecThursday) { DayNameList.Add("Thursday"); };
            if (RecFriday) { DayNameList.Add("Friday"); };
            if (RecSaturday) { DayNameList.Add("Saturday"); };

            // When more than one day is set, every name but the last gets a trailing ", " and the
            // last is preceded by "and ", for example "Monday, Wednesday, and Friday".
            if (DayNameList.Count > 1)
            {
                for (int index = 0; index < DayNameList.Count; index++)
                {
                    if (index < DayNameList.Count - 1)
                    {
                        temp = temp + (string)DayNameList[index] + ", ";
                    }
                    else
                    {

                        temp = temp + "and " + (string)DayNameList[index];
                    }
                }
            }
            else
            {
                // Reached for zero or one day. For one day, such as Friday alone, the phrase is
                // just "Friday" with no "and". For zero days, indexing the empty list throws, and
                // txtRecurringPattern catches that as "ERROR!".
                temp = (string)DayNameList[0];
            }

            return temp;
        }

        /// <summary>
        /// An unknown index maps to "unknown", as in the sibling mappers.
        /// </summary>
        private string GetDayIndexString(SOLRITRADayIndex DayIndex)
        {
            // Supplies the word after "the " in monthly and yearly reference-day patterns, such as
            // "first" in "the first Monday of every 1 month(s)".
            string temp = "";

            switch (DayIndex)
            {
                case SOLRITRADayIndex.First:
                    temp = "first";
                    break;
                case SOLRITRADayIndex.Second:
                    temp = "second";
                    break;
                case SOLRITRADayIndex.Third:
                    temp = "third";
                    break;
                case SOLRITRADayIndex.Fourth:
                    temp = "fourth";
                    break;
                case SOLRITRADayIndex.Last:
                    temp = "last";
                    break;
                default:
                    temp = "unknown";
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Gives the English month name for the Yearly branch of txtRecurringPattern. The name is
        /// hard-coded and does not depend on the current culture.
        /// </summary>
        private string GetMonthName(SOLRITRAMonthValue MonthValue)
        {
            string temp = "";

            switch (MonthValue)
            {
                case SOLRITRAMonthValue.January:
                    temp = "January";
                    break;
                case SOLRITRAMonthValue.February:
                    temp = "February";
                    break;
                case SOLRITRAMonthValue.March:
                    temp = "March";
                    break;
                case SOLRITRAMonthValue.April:
                    temp = "April";
                    break;
                case SOLRITRAMonthValue.May:
                    temp = "May";
                    break;
                case SOLRITRAMonthValue.June:
                    temp = "June";
                    break;
                case SOLRITRAMonthValue.July:
                    temp = "July";
                    break;
                case SOLRITRAMonthValue.August:
                    temp = "August";
                    break;
                case SOLRITRAMonthValue.September:
                    temp = "September";
                    break;
                case SOLRITRAMonthValue.October:
                    temp = "October";
                    break;
                case SOLRITRAMonthValue.November:
                    temp = "November";
                    break;
                case SOLRITRAMonthValue.December:
                    temp = "December";
                    break;
                // Any value outside the twelve named cases gives "unknown", so a yearly pattern
                // reads like "every unknown 15".
                default:
                    temp = "unknown";
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Names the kind of day that follows the index word in monthly and yearly reference-day
        /// patterns, such as "weekend day" in "the last weekend day of June".
        /// </summary>
        private string GetDayInclusiveString(SOLRITRAInclusiveDay DayInclusive)
        {
            string temp = "";

            switch (DayInclusive)
            {
                // The three group words are lowercase and the seven weekday names are capitalized,
                // so the output reads "the first day" but "the first Sunday".
                case SOLRITRAInclusiveDay.Day:
                    temp = "day";
                    break;
                case SOLRITRAInclusiveDay.Weekday:
                    temp = "weekday";
                    break;
                case SOLRITRAInclusiveDay.WeekendDay:
                    temp = "weekend day";
                    break;
                case SOLRITRAInclusiveDay.Sunday:
                    temp = "Sunday";
                    break;
                case SOLRITRAInclusiveDay.Monday:
                    temp = "Monday";
                    break;
                case SOLRITRAInclusiveDay.Tuesday:
                    temp = "Tuesday";
                    break;
                case SOLRITRAInclusiveDay.Wednesday:
                    temp = "Wednesday";
                    break;
                case SOLRITRAInclusiveDay.Thursday:
                    temp = "Thursday";
                    break;
                case SOLRITRAInclusiveDay.Friday:
                    temp = "Friday";
                    break;
                case SOLRITRAInclusiveDay.Saturday:
                    temp = "Saturday";
                    break;
                default:
                    temp = "unknown";
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Overwrites every field except m_ErrorDescription with the matching field of the given
        /// appointment, so this instance keeps its own error text. Strings are copied by reference
        /// and enums, ints, bools and DateTimes by value. A field added to the class must be added
        /// here and in Clone too, or it is silently left behind.
        /// </summary>
        public void CopyDataFrom(SOLRITRAAppointment SOLRITRAOrigAppt)
        {
            // A null argument throws NullReferenceException on this first read, before any field
            // of this instance has changed.
            _idAppointmentID = SOLRITRAOrigAppt._idAppointmentID;
            _idSCHAppointmentID = SOLRITRAOrigAppt._idSCHAppointmentID;
            _idParentAppointmentID = SOLRITRAOrigAppt._idParentAppointmentID;
            _idRoomID = SOLRITRAOrigAppt._idRoomID;
            _idMacroID = SOLRITRAOrigAppt._idMacroID;
            _txtOrganizerUsername = SOLRITRAOrigAppt._txtOrganizerUsername;
            _idUserID = SOLRITRAOrigAppt._idUserID;
            _idApptType = SOLRITRAOrigAppt._idApptType;
            _bDisabled = SOLRITRAOrigAppt._bDisabled;
            _dtStartTime = SOLRITRAOrigAppt._dtStartTime;
            _dtEndTime = SOLRITRAOrigAppt._dtEndTime;
            _utcStartTime = SOLRITRAOrigAppt._utcStartTime;
            _utcEndTime = SOLRITRAOrigAppt._utcEndTime;
            _utcCreated = SOLRITRAOrigAppt._utcCreated;
            _utcModified = SOLRITRAOrigAppt._utcModified;
            _utcLastTroll = SOLRITRAOrigAppt._utcLastTroll;
            _nDuration = SOLRITRAOrigAppt._nDuration;
            _bAllDay = SOLRITRAOrigAppt._bAllDay;
            _bOutdoorActivity = SOLRITRAOrigAppt._bOutdoorActivity;
            _bManuallyEntered = SOLRITRAOrigAppt._bManuallyEntered;
            _bExtendedAppoinment = SOLRITRAOrigAppt._bExtendedAppoinment;
            _txtPassword = SOLRITRAOrigAppt._txtPassword;
            _txtG3WelcomeImage = SOLRITRAOrigAppt._txtG3WelcomeImage;
            _txtOrganizerName = SOLRITRAOrigAppt._txtOrganizerName;
            _txtOrganizerAddress = SOLRITRAOrigAppt._txtOrganizerAddress;
            _txtLocation = SOLRITRAOrigAppt._txtLocation;
            _txtSubject = SOLRITRAOrigAppt._txtSubject;
            // Copies the raw field and not the trimming getter, so surrounding whitespace and a
            // null value both carry over unchanged.
            _memDetails = SOLRITRAOrigAppt._memDetails;
            _memAttending = SOLRITRAOrigAppt._memAttending;
            _bExecutePresetManually = SOLRITRAOrigAppt._bExecutePresetManually;
            _memConnectLinxPreset = SOLRITRAOrigAppt._memConnectLinxPreset;
            _txtWelcomeMessage1 = SOLRITRAOrigAppt._txtWelcomeMessage1;
            _txtWelcomeMessage2 = SOLRITRAOrigAppt._txtWelcomeMessage2;
            _txtWelcomeMessage3 = SOLRITRAOrigAppt._txtWelcomeMessage3;
            _txtWelcomeMessage4 = SOLRITRAOrigAppt._txtWelcomeMessage4;
            _txtWelcomeMessage5 = SOLRITRAOrigAppt._txtWelcomeMessage5;
            _txtWelcomeImage = SOLRITRAOrigAppt._txtWelcomeImage;
            _nSCHAuxillary1 = SOLRITRAOrigAppt._nSCHAuxillary1;
            _nSCHAuxillary2 = SOLRITRAOrigAppt._nSCHAuxillary2;
            _nSCHAuxillary3 = SOLRITRAOrigAppt._nSCHAuxillary3;
            _nSCHAuxillary4 = SOLRITRAOrigAppt._nSCHAuxillary4;
            _nSCHAuxillary5 = SOLRITRAOrigAppt._nSCHAuxillary5;
            _txtSCHAuxillary1 = SOLRITRAOrigAppt._txtSCHAuxillary1;
            _txtSCHAuxillary2 = SOLRITRAOrigAppt._txtSCHAuxillary2;
            _txtSCHAuxillary3 = SOLRITRAOrigAppt._txtSCHAuxillary3;
            _txtSCHAuxillary4 = SOLRITRAOrigAppt._txtSCHAuxillary4;
            _txtSCHAuxillary5 = SOLRITRAOrigAppt._txtSCHAuxillary5;
            _memSCHAuxillary1 = SOLRITRAOrigAppt._memSCHAuxillary1;
            _memSCHAuxillary2 = SOLRITRAOrigAppt._memSCHAuxillary2;
            _memSCHAuxillary3 = SOLRITRAOrigAppt._memSCHAuxillary3;
            _bRecurring = SOLRITRAOrigAppt._bRecurring;
            _idRecurringType = SOLRITRAOrigAppt._idRecurringType;
            _idRecurringEnd = SOLRITRAOrigAppt._idRecurringEnd;
            _nRecurringOccurances = SOLRITRAOrigAppt._nRecurringOccurances;
            _idRecurringMode = SOLRITRAOrigAppt._idRecurringMode;
            _dtRecurringEndTime = SOLRITRAOrigAppt._dtRecurringEndTime;
            _nRecDayFrequency = SOLRITRAOrigAppt._nRecDayFrequency;
            _idRecDaySelection = SOLRITRAOrigAppt._idRecDaySelection;
            _nRecWeekFrequency = SOLRITRAOrigAppt._nRecWeekFrequency;
            // Copies the whole weekday bitmask, including any bits above the seven day bits.
            _nRecDaysIncluded = SOLRITRAOrigAppt._nRecDaysIncluded;
            _nRecMonthFrequency = SOLRITRAOrigAppt._nRecMonthFrequency;
            _nRecDayValue = SOLRITRAOrigAppt._nRecDayValue;
            _idRecDayIndex = SOLRITRAOrigAppt._idRecDayIndex;
            _idRecDayInclusive = SOLRITRAOrigAppt._idRecDayInclusive;
            _nRecMonthValue = SOLRITRAOrigAppt._nRecMonthValue;

        }

        /// <summary>
        /// Returns a new instance carrying the same field values as this one. Strings are shared
        /// references, not copied text. It assigns the same fields as CopyDataFrom, so the two
        /// lists must change together.
        /// </summary>
        public SOLRITRAAppointment Clone()
        {
            // The constructor first sets m_ErrorDescription, _memDetails and _memAttending to "".
            // Only the error text keeps that value, because the two memo fields are overwritten
            // below, with null if the source holds null.
            SOLRITRAAppointment NewAppt = new SOLRITRAAppointment();

            NewAppt._idAppointmentID = this._idAppointmentID;
            NewAppt._idSCHAppointmentID = this._idSCHAppointmentID;
            NewAppt._idParentAppointmentID = this._idParentAppointmentID;
            NewAppt._idRoomID = this._idRoomID;
            NewAppt._idMacroID = this._idMacroID;
            NewAppt._txtOrganizerUsername = this._txtOrganizerUsername;
            NewAppt._idUserID = this._idUserID;
            NewAppt._idApptType = this._idApptType;
            NewAppt._bDisabled = this._bDisabled;
            NewAppt._dtStartTime = this._dtStartTime;
            NewAppt._dtEndTime = this._dtEndTime;
            NewAppt._utcStartTime = this._utcStartTime;
            NewAppt._utcEndTime = this._utcEndTime;
            NewAppt._utcCreated = this._utcCreated;
            NewAppt._utcModified = this._utcModified;
            NewAppt._utcLastTroll = this._utcLastTroll;
            NewAppt._nDuration = this._nDuration;
            NewAppt._bAllDay = this._bAllDay;
            NewAppt._bOutdoorActivity = this._bOutdoorActivity;
            NewAppt._bManuallyEntered = this._bManuallyEntered;
            NewAppt._bExtendedAppoinment = this._bExtendedAppoinment;
            NewAppt._txtPassword = this._txtPassword;
            NewAppt._txtG3WelcomeImage = this._txtG3WelcomeImage;
            NewAppt._txtOrganizerName = this._txtOrganizerName;
            NewAppt._txtOrganizerAddress = this._txtOrganizerAddress;
            NewAppt._txtLocation = this._txtLocation;
            NewAppt._txtSubject = this._txtSubject;
            // Reads the field directly, so the clone keeps untrimmed text exactly as stored.
            NewAppt._memDetails = this._memDetails;
            NewAppt._memAttending = this._memAttending;
            NewAppt._bExecutePresetManually = this._bExecutePresetManually;
            NewAppt._memConnectLinxPreset = this._memConnectLinxPreset;
            NewAppt._txtWelcomeMessage1 = this._txtWelcomeMessage1;
            NewAppt._txtWelcomeMessage2 = this._txtWelcomeMessage2;
            NewAppt._txtWelcomeMessage3 = this._txtWelcomeMessage3;
            NewAppt._txtWelcomeMessage4 = this._txtWelcomeMessage4;
            NewAppt._txtWelcomeMessage5 = this._txtWelcomeMessage5;
            NewAppt._txtWelcomeImage = this._txtWelcomeImage;
            NewAppt._nSCHAuxillary1 = this._nSCHAuxillary1;
            NewAppt._nSCHAuxillary2 = this._nSCHAuxillary2;
            NewAppt._nSCHAuxillary3 = this._nSCHAuxillary3;
            NewAppt._nSCHAuxillary4 = this._nSCHAuxillary4;
            NewAppt._nSCHAuxillary5 = this._nSCHAuxillary5;
            NewAppt._txtSCHAuxillary1 = this._txtSCHAuxillary1;
            NewAppt._txtSCHAuxillary2 = this._txtSCHAuxillary2;
            NewAppt._txtSCHAuxillary3 = this._txtSCHAuxillary3;
            NewAppt._txtSCHAuxillary4 = this._txtSCHAuxillary4;
            NewAppt._txtSCHAuxillary5 = this._txtSCHAuxillary5;
            NewAppt._memSCHAuxillary1 = this._memSCHAuxillary1;
            NewAppt._memSCHAuxillary2 = this._memSCHAuxillary2;
            NewAppt._memSCHAuxillary3 = this._memSCHAuxillary3;
            NewAppt._bRecurring = this._bRecurring;
            NewAppt._idRecurringType = this._idRecurringType;
            NewAppt._idRecurringEnd = this._idRecurringEnd;
            NewAppt._nRecurringOccurances = this._nRecurringOccurances;
            NewAppt._idRecurringMode = this._idRecurringMode;
            NewAppt._dtRecurringEndTime = this._dtRecurringEndTime;
            NewAppt._nRecDayFrequency = this._nRecDayFrequency;
            NewAppt._idRecDaySelection = this._idRecDaySelection;
            NewAppt._nRecWeekFrequency = this._nRecWeekFrequency;
            NewAppt._nRecDaysIncluded = this._nRecDaysIncluded;
            NewAppt._nRecMonthFrequency = this._nRecMonthFrequency;
            NewAppt._nRecDayValue = this._nRecDayValue;
            NewAppt._idRecDayIndex = this._idRecDayIndex;
            NewAppt._idRecDayInclusive = this._idRecDayInclusive;
            NewAppt._nRecMonthValue = this._nRecMonthValue;

            // The error description of the result is always "", whatever this instance holds.
            return NewAppt;
        }



        // Properties
        public int idAppointmentID
        {
            // Like most properties below, this one reads and writes its backing field with no
            // check or conversion. The ones with extra behavior or serialization rules are noted
            // where they appear.
            get
            {
                return this._idAppointmentID;
            }
            set
            {
                this._idAppointmentID = value;
            }
        }

        public string idSCHAppointmentID
        {
            get
            {
                return this._idSCHAppointmentID;
            }
            set
            {
                this._idSCHAppointmentID = value;
            }
        }

        public int idParentAppointmentID
        {
            get
            {
                return this._idParentAppointmentID;
            }
            set
            {
                this._idParentAppointmentID = value;
            }
        }

        public int idRoomID
        {
            get
            {
                return this._idRoomID;
            }
            set
            {
                this._idRoomID = value;
            }
        }

        [XmlIgnore]
#pragma warning disable 0108
        public int idMacroID
#pragma warning restore 0108
        {
            get
            {
                return this._idMacroID;
            }
            set
            {
                this._idMacroID = value;
            }
        }

        public string txtOrganizerUsername
        {
            get
            {
                return this._txtOrganizerUsername;
            }
            set
            {
                this._txtOrganizerUsername = value;
            }
        }

        public int idUserID
        {
            get
            {
                return this._idUserID;
            }
            set
            {
                this._idUserID = value;
            }
        }

        /// <summary>
        /// The appointment type is not serialized to XML. It is copied by CopyDataFrom and Clone.
        /// </summary>
        [XmlIgnore]
        public SOLRITRAApptType idApptType
        {
            get
            {
                return this._idApptType;
            }
            set
            {
                this._idApptType = value;
            }
        }

        public bool bDisabled
        {
            get
            {
                return this._bDisabled;
            }
            set
            {
                this._bDisabled = value;
            }
        }

        /// <summary>
        /// Local start time. It is stored apart from utcStartTime and not converted from it.
        /// </summary>
        public DateTime dtStartTime
        {
            get
            {
                return this._dtStartTime;
            }
            set
            {
                this._dtStartTime = value;
            }
        }

        public DateTime dtEndTime
        {
            get
            {
                return this._dtEndTime;
            }
            set
            {
                this._dtEndTime = value;
            }
        }

        /// <summary>
        /// UTC start time. Both start times appear in ToString, and both are serialized by
        /// toXmlString.
        /// </summary>
        public DateTime utcStartTime
        {
            get
            {
                return this._utcStartTime;
            }
            set
            {
                this._utcStartTime = value;
            }
        }

        public DateTime utcEndTime
        {
            get
            {
                return this._utcEndTime;
            }
            set
            {
                this._utcEndTime = value;
            }
        }

        public DateTime utcCreated
        {
            get
            {
                return this._utcCreated;
            }
            set
            {
                this._utcCreated = value;
            }
        }

        public DateTime utcModified
        {
            get
            {
                return this._utcModified;
            }
            set
            {
                this._utcModified = value;
            }
        }

        public DateTime utcLastTroll
        {
            get
            {
                return this._utcLastTroll;
            }
            set
            {
                this._utcLastTroll = value;
            }
        }

        /// <summary>
        /// Accepts any int. Nothing here checks it against dtEndTime minus dtStartTime.
        /// </summary>
        public int nDuration
        {
            get
            {
                return this._nDuration;
            }
            set
            {
                this._nDuration = value;
            }
        }

        public bool bAllDay
        {
            get
            {
                return this._bAllDay;
            }
            set
            {
                this._bAllDay = value;
            }
        }

        public bool bManuallyEntered
        {
            get
            {
                return this._bManuallyEntered;
            }
            set
            {
                this._bManuallyEntered = value;
            }
        }

        public bool bOutdoorActivity
        {
            get
            {
                return this._bOutdoorActivity;
            }
            set
            {
                this._bOutdoorActivity = value;
            }
        }

        public bool bExtendedAppoinment
        {
            get
            {
                return this._bExtendedAppoinment;
            }
            set
            {
                this._bExtendedAppoinment = value;
            }
        }

        public string txtPassword
        {
            get
            {
                return this._txtPassword;
            }
            set
            {
                this._txtPassword = value;
            }
        }

        [XmlIgnore]
        public string txtG3WelcomeImage
        {
            get
            {
                return this._txtG3WelcomeImage;
            }
            set
            {
                this._txtG3WelcomeImage = value;
            }
        }

        public string txtOrganizerName
        {
            get
            {
                return this._txtOrganizerName;
            }
            set
            {
                this._txtOrganizerName = value;
            }
        }

        public string txtOrganizerAddress
        {
            get
            {
                return this._txtOrganizerAddress;
            }
            set
            {
                this._txtOrganizerAddress = value;
            }
        }

        public string txtLocation
        {
            get
            {
                return this._txtLocation;
            }
            set
            {
                this._txtLocation = value;
            }
        }

        public string txtSubject
        {
            get
            {
                return this._txtSubject;
            }
            set
            {
                this._txtSubject = value;
            }
        }

        /// <summary>
        /// The getter trims leading and trailing whitespace on every read. The setter stores the
        /// value untouched, so the field can differ from what the getter returns.
        /// </summary>
        public string memDetails
        {
            get
            {
                // Checked first because calling Trim on null would throw.
                if (this._memDetails == null)
                {
                    return null;
                }
                // For example, "  notes \r\n" comes back as "notes". The field keeps the padding,
                // so CopyDataFrom and Clone carry the untrimmed text.
                return this._memDetails.Trim();
            }
            set
            {
                this._memDetails = value;
            }
        }

        /// <summary>
        /// Starts as "" from the constructor. ToString prints it under "attending", and a null
        /// value prints as an empty string there.
        /// </summary>
        public string memAttending
        {
            get
            {
                return this._memAttending;
            }
            set
            {
                this._memAttending = value;
            }
        }

        [XmlIgnore]
        public bool bExecutePresetManually
        {
            get
            {
                return this._bExecutePresetManually;
            }
            set
            {
                this._bExecutePresetManually = value;
            }
        }

        [XmlIgnore]
        public string memConnectLinxPreset
        {
            get
            {
                return this._memConnectLinxPreset;
            }
            set
            {
                this._memConnectLinxPreset = value;
            }
        }

        /// <summary>
        /// The welcome image and the five welcome messages below are all [XmlIgnore]. They are kept
        /// in memory and copied, but never written by toXmlString.
        /// </summary>
        [XmlIgnore]
        public string txtWelcomeImage
        {
            get
            {
                return this._txtWelcomeImage;
            }
            set
            {
                this._txtWelcomeImage = value;
            }
        }

        [XmlIgnore]
        public string txtWelcomeMessage1
        {
            get
            {
                return this._txtWelcomeMessage1;
            }
            set
            {
                this._txtWelcomeMessage1 = value;
            }
        }

        [XmlIgnore]
        public string txtWelcomeMessage2
        {
            get
            {
                return this._txtWelcomeMessage2;
            }
            set
            {
                this._txtWelcomeMessage2 = value;
            }
        }

        [XmlIgnore]
        public string txtWelcomeMessage3
        {
            get
            {
                return this._txtWelcomeMessage3;
            }
            set
            {
                this._txtWelcomeMessage3 = value;
            }
        }

        [XmlIgnore]
        public string txtWelcomeMessage4
        {
            get
            {
                return this._txtWelcomeMessage4;
            }
            set
            {
                this._txtWelcomeMessage4 = value;
            }
        }

        [XmlIgnore]
        public string txtWelcomeMessage5
        {
            get
            {
                return this._txtWelcomeMessage5;
            }
            set
            {
                this._txtWelcomeMessage5 = value;
            }
        }

        public string txtSCHAuxillary1
        {
            get
            {
                return this._txtSCHAuxillary1;
            }
            set
            {
                this._txtSCHAuxillary1 = value;
            }
        }

        public string txtSCHAuxillary2
        {
            get
            {
                return this._txtSCHAuxillary2;
            }
            set
            {
                this._txtSCHAuxillary2 = value;
            }
        }

        public string txtSCHAuxillary3
        {
            get
            {
                return this._txtSCHAuxillary3;
            }
            set
            {
                this._txtSCHAuxillary3 = value;
            }
        }

        public string txtSCHAuxillary4
        {
            get
            {
                return this._txtSCHAuxillary4;
            }
            set
            {
                this._txtSCHAuxillary4 = value;
            }
        }

        public string txtSCHAuxillary5
        {
            get
            {
                return this._txtSCHAuxillary5;
            }
            set
            {
                this._txtSCHAuxillary5 = value;
            }
        }

        public int nSCHAuxillary1
        {
            get
            {
                return this._nSCHAuxillary1;
            }
            set
            {
                this._nSCHAuxillary1 = value;
            }
        }

        public int nSCHAuxillary2
        {
            get
            {
                return this._nSCHAuxillary2;
            }
            set
            {
                this._nSCHAuxillary2 = value;
            }
        }

        public int nSCHAuxillary3
        {
            get
            {
                return this._nSCHAuxillary3;
            }
            set
            {
                this._nSCHAuxillary3 = value;
            }
        }

        public int nSCHAuxillary4
        {
            get
            {
                return this._nSCHAuxillary4;
            }
            set
            {
                this._nSCHAuxillary4 = value;
            }
        }

        public int nSCHAuxillary5
        {
            get
            {
                return this._nSCHAuxillary5;
            }
            set
            {
                this._nSCHAuxillary5 = value;
            }
        }

        public string memSCHAuxillary1
        {
            get
            {
                return this._memSCHAuxillary1;
            }
            set
            {
                this._memSCHAuxillary1 = value;
            }
        }

        public string memSCHAuxillary2
        {
            get
            {
                return this._memSCHAuxillary2;
            }
            set
            {
                this._memSCHAuxillary2 = value;
            }
        }

        public string memSCHAuxillary3
        {
            get
            {
                return this._memSCHAuxillary3;
            }
            set
            {
                this._memSCHAuxillary3 = value;
            }
        }

        /// <summary>
        /// The only recurrence property that is serialized. The XML says whether the appointment
        /// recurs but not how, since type, mode, end and day settings are all [XmlIgnore].
        /// </summary>
        public bool bRecurring
        {
            get
            {
                return this._bRecurring;
            }
            set
            {
                this._bRecurring = value;
            }
        }

        /// <summary>
        /// This and every recurrence property after it is [XmlIgnore], so reading the XML back
        /// cannot restore a recurrence pattern.
        /// </summary>
        [XmlIgnore]
        public SOLRITRAApptRecurrenceType idRecurringType
        {
            get
            {
                return this._idRecurringType;
            }
            set
            {
                this._idRecurringType = value;
            }
        }

        [XmlIgnore]
        public SOLRITRARecurrenceEnd idRecurringEnd
        {
            get
            {
                return this._idRecurringEnd;
            }
            set
            {
                this._idRecurringEnd = value;
            }
        }

        [XmlIgnore]
        public int nRecurringOccurances
        {
            get
            {
                return this._nRecurringOccurances;
            }
            set
            {
                this._nRecurringOccurances = value;
            }
        }

        [XmlIgnore]
        public DateTime dtRecurringEndTime
        {
            get
            {
                return this._dtRecurringEndTime;
            }
            set
            {
                this._dtRecurringEndTime = value;
            }
        }

        [XmlIgnore]
        public SOLRITRARecurrenceMode idRecurringMode
        {
            get
            {
                return this._idRecurringMode;
            }
            set
            {
                this._idRecurringMode = value;
            }
        }

        [XmlIgnore]
        public int nRecDayFrequency
        {
            get
            {
                return this._nRecDayFrequency;
            }
            set
            {
                this._nRecDayFrequency = value;
            }
        }

        [XmlIgnore]
        public SOLRITRADaySelection idRecDaySelection
        {
            get
            {
                return this._idRecDaySelection;
            }
            set
            {
                this._idRecDaySelection = value;
            }
        }

        [XmlIgnore]
        public int nRecWeekFrequency
        {
            get
            {
                return this._nRecWeekFrequency;
            }
            set
            {
                this._nRecWeekFrequency = value;
            }
        }

        /// <summary>
        /// Replaces the whole bitmask at once, including bits the Rec&lt;Day&gt; properties never
        /// look at. For example, setting 65 selects Sunday and Saturday.
        /// </summary>
        [XmlIgnore]
        public int nRecDaysIncluded
        {
            get
            {
                return this._nRecDaysIncluded;
            }
            set
            {
                this._nRecDaysIncluded = value;
            }
        }

        [XmlIgnore]
        public int nRecMonthFrequency
        {
            get
            {
                return this._nRecMonthFrequency;
            }
            set
            {
                this._nRecMonthFrequency = value;
            }
        }

        [XmlIgnore]
        public int nRecDayValue
        {
            get
            {
                return this._nRecDayValue;
            }
            set
            {
                this._nRecDayValue = value;
            }
        }

        [XmlIgnore]
        public SOLRITRADayIndex idRecDayIndex
        {
            get
            {
                return this._idRecDayIndex;
            }
            set
            {
                this._idRecDayIndex = value;
            }
        }

        [XmlIgnore]
        public SOLRITRAInclusiveDay idRecDayInclusive
        {
            get
            {
                return this._idRecDayInclusive;
            }
            set
            {
                this._idRecDayInclusive = value;
            }
        }

        /// <summary>
        /// Read by the Yearly branch of txtRecurringPattern through GetMonthName. A value outside
        /// the twelve months renders as "unknown".
        /// </summary>
        [XmlIgnore]
        public SOLRITRAMonthValue nRecMonthValue
        {
            get
            {
                return this._nRecMonthValue;
            }
            set
            {
                this._nRecMonthValue = value;
            }
        }

        /// <summary>
        /// Builds the text as fixed "  name = value" lines, each ended by AppendLine. DateTime
        /// values use ToString() and so follow the current culture. Null strings print as empty,
        /// since string.Format writes nothing for a null argument.
        /// </summary>
        public override string ToString()
        {
            // Generate description of appointment for logging purposes.
            StringBuilder sb = new StringBuilder();

            // Header line naming the type, followed by the indented field lines.
            sb.AppendLine("SOLRITRAAppointment");
            // subject
            sb.AppendLine(
                string.Format("  {0} = {1}", "subject", this.txtSubject));
            // externalId
            sb.AppendLine(
                string.Format("  {0} = {1}", "externalId", this.idSCHAppointmentID));
            // rooms
            sb.AppendLine(
                string.Format("  {0} = {1}", "roomId", this.idRoomID));
            // startTime
            sb.AppendLine(
                string.Format("  {0} = {1}", "dtStartTime", this.dtStartTime.ToString()));
            // endTime
            sb.AppendLine(
                string.Format("  {0} = {1}", "dtEndTime", this.dtEndTime.ToString()));
            // utcStartTime
            sb.AppendLine(
                string.Format("  {0} = {1}", "utcStartTime", this.utcStartTime.ToString()));
            // utcLastTroll
            sb.AppendLine(
                string.Format("  {0} = {1}", "utcLastTroll", this.utcLastTroll.ToString()));
            // utcModified
            sb.AppendLine(
                string.Format("  {0} = {1}", "utcModified", this.utcModified.ToString()));
            // utcEndTime
            sb.AppendLine(
                string.Format("  {0} = {1}", "utcEndTime", this.utcEndTime.ToString()));
            // Location
            sb.AppendLine(
                string.Format("  {0} = {1}", "location", this.txtLocation));
            // Attending
            sb.AppendLine(
                string.Format("  {0} = {1}", "attending", this.memAttending));
            // string.Format writes the enum member name, or the number if the value matches no
            // member. It is printed even when bRecurring is false.
            sb.AppendLine(
                string.Format("  {0} = {1}", "recurrenceType", this.idRecurringType));

            // Returns the summary with a trailing line break after the last field, because each
            // line comes from AppendLine.
            return sb.ToString();
        }
#pragma warning restore 1591
    }
}
