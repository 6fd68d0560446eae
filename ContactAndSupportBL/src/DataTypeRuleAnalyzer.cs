/*
 * Decides whether a rule is visible by comparing the current local time with an end time derived
 * from a date read from a local XML file at one of two fixed paths. The constructor reads the rule
 * node's Operator attribute and its From and To children into fields once. RunRuleAnalyzer then
 * fetches the source date named by the From Id, parses it, and dispatches on the operator to one
 * of four comparison methods that share the same end-time computation and differ only in the final
 * comparison. The end time is the source date shifted by whole years, months or days, or an
 * absolute date given in the To value. When the plain XML read yields nothing, the same file is
 * decrypted, trying two AES variants and then RSA in turn, and searched again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.Log;

namespace ContactAndSupportBL
{
    /// <summary>
    /// DateType rule analyzer
    /// </summary>
    class DataTypeRuleAnalyzer : RuleAnalyzer
    {
        /// <summary>
        /// Raw Value attribute of the To child: a whole count of units for YEAR, MONTH and DAY, or
        /// a date string for DATE. Null when the rule has no To child.
        /// </summary>
        private string _interval;

        /// <summary>
        /// Unit parsed from the To child; stays UNKNOWN, the enum's zero value, when there is no To
        /// child or the unit text is not recognised.
        /// </summary>
        private IntervalUnit _intervalUnit;

        /// <summary>
        /// Id attribute of the From child, used as the element tag name looked up in the source XML
        /// file.
        /// </summary>
        private string _idValue;

        /// <summary>
        /// Left at UNKNOWN when the rule node is null, which makes RunRuleAnalyzer return false.
        /// </summary>
        private DateTypeRuleOpetator _operator;

        /// <summary>
        /// Control constructor.
        /// </summary>
        /// <param name="ruleNode">Rule node.</param>
        public DataTypeRuleAnalyzer(XMLWrapper ruleNode)
        {
            // Must be assigned before GetOperands runs, because that method reads every operand
            // from this node; later evaluation uses only the cached fields.
            this._ruleNode = ruleNode;
            this.GetOperands();
        }

        /// <summary>
        /// Run rule analyzer.
        /// </summary>
        /// <returns>True for visibale, false for invisible.</returns>
        public override bool RunRuleAnalyzer()
        {
            bool visibaleFlag = true;
            string fromDate = string.Empty;
            // Re-read from the file on every call. It stays empty when neither source file exists
            // or no lookup finds the Id, which leads to the else branch and an invisible result.
            this.GetFromDateTimeByID(this._idValue, ref fromDate);

            if (!(string.IsNullOrEmpty(fromDate)))
            {
                bool flag = true;
                DateTime _fromDateTime = new DateTime();
                try
                {
                    // Parsing with en-US reads numeric dates month-first, so a day-first string
                    // whose day is above 12 fails here and reaches the fallback below, while one
                    // with a day of 12 or less is accepted here and read month-first.
                    _fromDateTime = DateTime.Parse(fromDate, new CultureInfo("en-US"));
                }
                catch
                {
                    flag = false;
                }

                if (!flag)
                {
                    try
                    {
                        // If this exact day-first parse also fails, the exception is swallowed and
                        // _fromDateTime keeps the default DateTime value, which is then used as
                        // the start for the interval.
                        _fromDateTime = DateTime.ParseExact(fromDate, "dd/MM/yyyy", new CultureInfo("en-US"));
                    }
                    catch 
                    { 
                    }
                }

                // Every branch receives the same cached interval and unit; they differ only in how
                // the current time is compared with the computed end time.
                switch (this._operator)
                {
                    case DateTypeRuleOpetator.LESS_THAN:
                        visibaleFlag = this.LessThanOperate(_fromDateTime, this._interval, this._intervalUnit);
                        break;
                    case DateTypeRuleOpetator.LESS_THAN_OR_EQUAL:
                        visibaleFlag = this.LessThanOrEqualOperate(_fromDateTime, this._interval, this._intervalUnit);
                        break;
                    case DateTypeRuleOpetator.MORE_THAN:
                        visibaleFlag = this.MoreThanOperate(_fromDateTime, this._interval, this._intervalUnit);
                        break;
                    case DateTypeRuleOpetator.MORE_THAN_OR_EQUAL:
                        visibaleFlag = this.MoreThanOrEqualOperate(_fromDateTime, this._interval, this._intervalUnit);
                        break;
                    default:
                        // Missing or unrecognised operator text maps to UNKNOWN, which hides the
                        // rule.
                        visibaleFlag = false;
                        break;
                }
            }
            else
            {
                // No source date was found, so the rule is hidden regardless of operator.
                visibaleFlag = false;
            }

            return visibaleFlag;
        }

        /// <summary>
        /// lessThan operate.
        /// </summary>
        /// <param name="fromDateTime">Operator from.</param>
        /// <param name="interval">Operator intervel.</param>
        /// <param name="intervalUnit">Operator unit.</param>
        /// <returns>True for visibale, false for invisible.</returns>
        private bool LessThanOperate(DateTime fromDateTime, string interval, IntervalUnit intervalUnit)
        {
            // Stays false when interval is null or empty, so a rule without a To value is never
            // visible through this method.
            bool visibaleFlag = false;

            if (!(string.IsNullOrEmpty(interval)))
            {
                DateTime _dateEnd = new DateTime();

                int _intervalValue = 0;
                try
                {
                    // A non-numeric value, such as a date string used with the DATE unit, leaves
                    // the count at 0; for YEAR, MONTH or DAY that makes the end time equal to the
                    // source date.
                    _intervalValue = int.Parse(interval);
                }
                catch (Exception)
                {
                }

                IntervalUnit _intervalUnit = intervalUnit;

                // Worked example: with unit DAY and interval "30", the end time is the source date
                // plus 30 days, and the rule stays visible until the current local time reaches
                // that point.
                switch (_intervalUnit)
                {
                    case IntervalUnit.YEAR:
                        // AddYears moves a 29 February start to 28 February in a non-leap target
                        // year.
                        _dateEnd = fromDateTime.AddYears(_intervalValue);
                        break;
                    case IntervalUnit.MONTH:
                        // AddMonths clamps to the last valid day, so the 31st plus one month lands
                        // on the last day of a shorter month.
                        _dateEnd = fromDateTime.AddMonths(_intervalValue);
                        break;
                    case IntervalUnit.DAY:
                        _dateEnd = fromDateTime.AddDays(_intervalValue);
                        break;
                    // For DATE the source date is ignored and the interval text itself becomes the
                    // end time.
                    case IntervalUnit.DATE:
                        bool parseExceptionFlag = false;
                        try
                        {
                            // Parses with the current thread culture, unlike the source date,
                            // which is parsed with en-US.
                            _dateEnd = DateTime.Parse(interval);
                        }
                        catch (FormatException)
                        {
                            parseExceptionFlag = true;
                        }

                        if (parseExceptionFlag)
                        {
                            try
                            {
                                string strDateEnd = string.Empty;
                                // Retry for compact strings ending in Z; on success strDateEnd
                                // holds a year/month/day hour:minute string that is parsed again
                                // below. Otherwise strDateEnd stays empty and _dateEnd keeps its
                                // default value.
                                this.UTCDateTimeParse(interval, ref strDateEnd);
                                if (!string.IsNullOrEmpty(strDateEnd))
                                {
                                    _dateEnd = DateTime.Parse(strDateEnd);
                                }
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        break;
                    default:
                        visibaleFlag = false;
                        break;
                }

                // Strictly earlier: visible only while the current local time is before the end
                // time; at the exact end time the result is false, which is the only difference
                // from LessThanOrEqualOperate.
                if (DateTime.Compare(DateTime.Now, _dateEnd) < 0)
                {
                    visibaleFlag = true;
                }
            }

            // False when the interval is empty or when the current time has reached the end time.
            return visibaleFlag;
        }

        /// <summary>
        /// MoreThan operate.
        /// </summary>
        /// <param name="fromDateTime">Operator from.</param>
        /// <param name="interval">Operator intervel.</param>
        /// <param name="intervalUnit">Operator unit.</param>
        /// <returns>True for visibale, false for invisible.</returns>
        private bool MoreThanOperate(DateTime fromDateTime, string interval, IntervalUnit intervalUnit)
        {
            // Computes the end time exactly as LessThanOperate does; only the final comparison
            // differs.
            bool visibaleFlag = false;

            if (!(string.IsNullOrEmpty(interval)))
            {
                DateTime _dateEnd = new DateTime();

                int _intervalValue = 0;
                try
                {
                    _intervalValue = int.Parse(interval);
                }
                catch (Exception)
                {
                }

                IntervalUnit _intervalUnit = intervalUnit;

                switch (_intervalUnit)
                {
                    case IntervalUnit.YEAR:
                        _dateEnd = fromDateTime.AddYears(_intervalValue);
                        break;
                    case IntervalUnit.MONTH:
                        _dateEnd = fromDateTime.AddMonths(_intervalValue);
                        break;
                    case IntervalUnit.DAY:
                        _dateEnd = fromDateTime.AddDays(_intervalValue);
                        break;
                    case IntervalUnit.DATE:
                        bool parseExceptionFlag = false;
                        try
                        {
                            _dateEnd = DateTime.Parse(interval);
                        }
                        catch (FormatException)
                        {
                            parseExceptionFlag = true;
                        }

                        if (parseExceptionFlag)
                        {
                            try
                            {
                                string strDateEnd = string.Empty;
                                this.UTCDateTimeParse(interval, ref strDateEnd);
                                if (!string.IsNullOrEmpty(strDateEnd))
                                {
                                    _dateEnd = DateTime.Parse(strDateEnd);
                                }
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        break;
                    default:
                        visibaleFlag = false;
                        break;
                }

                // Visible only once the current local time is strictly after the end time; with
                // interval "1" and unit YEAR this becomes true just after the first anniversary of
                // the source date.
                if (DateTime.Compare(DateTime.Now, _dateEnd) > 0)
                {
                    visibaleFlag = true;
                }
            }

            return visibaleFlag;
        }

        /// <summary>
        /// LessThanOrEqual operate.
        /// </summary>
        /// <param name="fromDateTime">Operator from.</param>
        /// <param name="interval">Operator intervel.</param>
        /// <param name="intervalUnit">Operator unit.</param>
        /// <returns>True for visibale, false for invisible.</returns>
        private bool LessThanOrEqualOperate(DateTime fromDateTime, string interval, IntervalUnit intervalUnit)
        {
            // Same end-time computation as LessThanOperate.
            bool visibaleFlag = false;

            if (!(string.IsNullOrEmpty(interval)))
            {
                DateTime _dateEnd = new DateTime();

                int _intervalValue = 0;
                try
                {
                    _intervalValue = int.Parse(interval);
                }
                catch (Exception)
                {
                }

                IntervalUnit _intervalUnit = intervalUnit;

                switch (_intervalUnit)
                {
                    case IntervalUnit.YEAR:
                        _dateEnd = fromDateTime.AddYears(_intervalValue);
                        break;
                    case IntervalUnit.MONTH:
                        _dateEnd = fromDateTime.AddMonths(_intervalValue);
                        break;
                    case IntervalUnit.DAY:
                        _dateEnd = fromDateTime.AddDays(_intervalValue);
                        break;
                    case IntervalUnit.DATE:
                        bool parseExceptionFlag = false;
                        try
                        {
                            _dateEnd = DateTime.Parse(interval);
                        }
                        catch (FormatException)
                        {
                            parseExceptionFlag = true;
                        }

                        if (parseExceptionFlag)
                        {
                            try
                            {
                                string strDateEnd = string.Empty;
                                this.UTCDateTimeParse(interval, ref strDateEnd);
                                if (!string.IsNullOrEmpty(strDateEnd))
                                {
                                    _dateEnd = DateTime.Parse(strDateEnd);
                                }
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        break;
                    default:
                        visibaleFlag = false;
                        break;
                }

                // Inclusive form of LessThanOperate: still visible when the current time equals
                // the end time.
                if (DateTime.Compare(DateTime.Now, _dateEnd) <= 0)
                {
                    visibaleFlag = true;
                }
            }

            return visibaleFlag;
        }

        /// <summary>
        /// MoreThanOrEqual operate.
        /// </summary>
        /// <param name="fromDateTime">Operator from.</param>
        /// <param name="interval">Operator intervel.</param>
        /// <param name="intervalUnit">Operator unit.</param>
        /// <returns>True for visibale, false for invisible.</returns>
        private bool MoreThanOrEqualOperate(DateTime fromDateTime, string interval, IntervalUnit intervalUnit)
        {
            // Same end-time computation as LessThanOperate.
            bool visibaleFlag = false;

            if (!(string.IsNullOrEmpty(interval)))
            {
                DateTime _dateEnd = new DateTime();

                int _intervalValue = 0;
                try
                {
                    _intervalValue = int.Parse(interval);
                }
                catch (Exception)
                {
                }

                IntervalUnit _intervalUnit = intervalUnit;

                switch (_intervalUnit)
                {
                    case IntervalUnit.YEAR:
                        _dateEnd = fromDateTime.AddYears(_intervalValue);
                        break;
                    case IntervalUnit.MONTH:
                        _dateEnd = fromDateTime.AddMonths(_intervalValue);
                        break;
                    case IntervalUnit.DAY:
                        _dateEnd = fromDateTime.AddDays(_intervalValue);
                        break;
                    case IntervalUnit.DATE:
                        bool parseExceptionFlag = false;
                        try
                        {
                            _dateEnd = DateTime.Parse(interval);
                        }
                        catch (FormatException)
                        {
                            parseExceptionFlag = true;
                        }

                        if (parseExceptionFlag)
                        {
                            try
                            {
                                string strDateEnd = string.Empty;
                                this.UTCDateTimeParse(interval, ref strDateEnd);
                                if (!string.IsNullOrEmpty(strDateEnd))
                                {
                                    _dateEnd = DateTime.Parse(strDateEnd);
                                }
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        break;
                    default:
                        visibaleFlag = false;
                        break;
                }

                // Inclusive form of MoreThanOperate: visible from the moment the current time
                // equals the end time onward.
                if (DateTime.Compare(DateTime.Now, _dateEnd) >= 0)
                {
                    visibaleFlag = true;
                }
            }

            return visibaleFlag;
        }

        /// <summary>
        /// UTC DateTimeConvert.
        /// </summary>
        /// <param name="strTUCDateTime">UTC date string.</param>
        /// <param name="fromDate">Return the DateTime value string.</param>
        private void UTCDateTimeParse(string strTUCDateTime, ref string fromDate)
        {
            // Only strings whose last character is Z are rebuilt; any other input leaves fromDate
            // unchanged. Every caller reaches this only inside its non-empty check on the
            // interval, so indexing the last character has a character to read.
            if ('Z' == strTUCDateTime[strTUCDateTime.Length - 1])
            {
                // Fixed positions of a compact form: characters 0–3 year, 4–5 month, 6–7 day,
                // character 8 skipped as a separator, 9–10 hour, 11–12 minute; anything after
                // minute is dropped. Strings shorter than 13 characters cannot fill these
                // positions.
                string year = strTUCDateTime.Substring(0, 4);
                string month = strTUCDateTime.Substring(4, 2);
                string day = strTUCDateTime.Substring(6, 2);
                string hour = strTUCDateTime.Substring(9, 2);
                string minute = strTUCDateTime.Substring(11, 2);

                StringBuilder DateBuilder = new StringBuilder();
                DateBuilder.Append(year);
                DateBuilder.Append("/");
                DateBuilder.Append(month);
                DateBuilder.Append("/");
                DateBuilder.Append(day);
                DateBuilder.Append(" ");
                DateBuilder.Append(hour);
                DateBuilder.Append(":");
                DateBuilder.Append(minute);
                // The result carries no zone marker, so the later DateTime.Parse treats it as an
                // unspecified time rather than UTC.
                fromDate = DateBuilder.ToString();
            }
        }

        /// <summary>
        /// Get datetype operands.
        /// </summary>
        private void GetOperands()
        {
            if (this._ruleNode != null)
            {
                // Operator text is matched case-insensitively by TurnToOperatorEnum.
                this._operator = this.TurnToOperatorEnum(this._ruleNode.GetAttrValue("Operator"));

                XMLWrapper fromNode = this._ruleNode.GetChildWithTag("From");
                if (fromNode != null)
                {
                    // Only the Id is kept; the date itself is fetched from the file each time
                    // RunRuleAnalyzer runs.
                    this._idValue = fromNode.GetAttrValue("Id");
                }

                XMLWrapper toNode = this._ruleNode.GetChildWithTag("To");
                if (toNode != null)
                {
                    string intervalUnit = toNode.GetAttrValue("Unit");
                    this._interval = toNode.GetAttrValue("Value");
                    // Case-insensitive, so "Day", "DAY" and "day" all map to DAY.
                    switch (intervalUnit.ToLowerInvariant())
                    {
                        case "date":
                            this._intervalUnit = IntervalUnit.DATE;
                            break;
                        case "year":
                            this._intervalUnit = IntervalUnit.YEAR;
                            break;
                        case "month":
                            this._intervalUnit = IntervalUnit.MONTH;
                            break;
                        case "day":
                            this._intervalUnit = IntervalUnit.DAY;
                            break;
                        default:
                            this._intervalUnit = IntervalUnit.UNKNOWN;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Convert string to opterator enum.
        /// </summary>
        /// <param name="operatorName">String operator.</param>
        /// <returns>DatetypeRuleOperator enum.</returns>
        private DateTypeRuleOpetator TurnToOperatorEnum(string operatorName)
        {
            // Returned when the text is null, empty or none of the four names; names are compared
            // after lower-casing, so "LessThan" and "lessthan" both give LESS_THAN.
            DateTypeRuleOpetator opterator = DateTypeRuleOpetator.UNKNOWN;
            if (!string.IsNullOrEmpty(operatorName))
            {
                switch (operatorName.ToLowerInvariant())
                {
                    case "lessthan":
                        opterator = DateTypeRuleOpetator.LESS_THAN;
                        break;
                    case "morethan":
                        opterator = DateTypeRuleOpetator.MORE_THAN;
                        break;
                    case "lessthanorequal":
                        opterator = DateTypeRuleOpetator.LESS_THAN_OR_EQUAL;
                        break;
                    case "morethanorequal":
                        opterator = DateTypeRuleOpetator.MORE_THAN_OR_EQUAL;
                        break;
                    default:
                        break;
                }
            }

            return opterator;
        }

        /// <summary>
        /// Obtain object from OOBE_Registration XML file by DatePurchased label.
        /// </summary>
        /// <param name="idValue">Id attribute value.</param>
        /// <param name="datePurchased">Outter string.</param>
        private void GetFromDateTimeByID(string idValue, ref string datePurchased)
        {
            string NewXmlSource = "C:\\ProgramData\\Sony Corporation\\OOBERegistration.xml";
            string OldXmlSource = @"C:\ProgramData\Sony Corporation\OOBE\Registration.xml";
            // The old path is checked first, so when both files exist the old location wins; if
            // neither exists the method returns with datePurchased unchanged.
            string Source = OldXmlSource;
            if (!System.IO.File.Exists(Source))
            {
                Source = NewXmlSource;
                if (!System.IO.File.Exists(Source))
                {
                    return;
                }
            }

            // Records whether the current step failed; it is reused and reset before each of the
            // following fallback steps.
            bool flag = false;
            try
            {
                XMLWrapper xml = new XMLWrapper();
                xml.LoadXmlFile(Source);
                xml.GetRoot2();
                // The content of the element named by idValue becomes the candidate date.
                datePurchased = xml.GetChildContent(idValue);
            }
            catch 
            { 
                flag = true; 
            }

            // Only an exception or an exactly empty result triggers the encrypted-file fallback; a
            // null result from the lookup does not.
            if (flag || datePurchased == string.Empty)
            {
                this.GetLog().Info("Getting DatePurchased from COB file.");
                flag = false;
                try
                {
                    string decryContent = string.Empty;
                    try
                    {
                        string _key = "AES_KEY_PLACEHOLDER";
                        // The same file path is now treated as encrypted content; the first
                        // attempt uses the key held in _key.
                        decryContent = Aes.GetDecryptedContent(Source, _key);
                        this.GetLog().Info("Decrypr content with hard encoded AES key.");
                    }
                    catch
                    {
                        this.GetLog().Info("Decrypr content failed with hard encoded AES key!");
                        flag = true;
                    }

                    if (flag)
                    {
                        flag = false;
                        try
                        {
                            // Second attempt, reached only if the keyed AES call threw, uses the
                            // overload without a key argument.
                            decryContent = Aes.GetDecryptedContent(Source);
                            this.GetLog().Info("Decrypr content with hard soft AES.");
                        }
                        catch
                        {
                            this.GetLog().Info("Decrypr content failed with hard encoded AES key!");
                            flag = true;
                        }
                    }

                    if (flag)
                    {
                        flag = false;
                        try
                        {
                            // Third attempt, reached only if both AES calls threw.
                            Rsa.DecryptFileToString(Source, out decryContent);
                            this.GetLog().Info("Decrypr content with hard RSA.");
                        }
                        catch
                        {
                            this.GetLog().Info("Decrypr content with hard soft RSA!");
                            flag = true;
                        }
                    }

                    // flag is true here only when all three decryption attempts threw; an empty
                    // decrypted string is also skipped.
                    if (!flag && !string.IsNullOrEmpty(decryContent))
                    {
                        this.GetLog().Info("Get DatePurchased content from XML file, next to parse.");
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, loading the decrypted text does not fetch external
                        // resources such as DTDs.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.LoadXml(decryContent);
                        // GetElementsByTagName matches elements of that name at any depth in the
                        // decrypted document.
                        XmlNodeList changed = xmlDoc.GetElementsByTagName(idValue);
                        // Each match overwrites datePurchased, so with several elements of that
                        // tag the last one in document order wins; with none, datePurchased keeps
                        // its earlier value.
                        foreach (XmlNode day in changed)
                        {
                            datePurchased = day.InnerText.ToString();
                        }

                        this.GetLog().Info("Parse date-purchased from XML file successfully.");
                    }
                }
                catch
                {
                    // Any exception from loading or searching the decrypted XML ends here, and
                    // datePurchased keeps whatever value it already held.
                    this.GetLog().Info("Parse date-purchased from COB file, failed!");
                }
            }
        }
    }

    /// <summary>
    /// DateTypeRuleOpetator. To Describe the Operator of the DataTypeRuleAnalyzer.
    /// </summary>
    enum DateTypeRuleOpetator
    {
        /// <summary>
        /// Produced for missing or unrecognised operator text; RunRuleAnalyzer treats it as
        /// invisible.
        /// </summary>
        UNKNOWN = 0,
        LESS_THAN = 1,
        LESS_THAN_OR_EQUAL = 2,
        MORE_THAN = 3,
        MORE_THAN_OR_EQUAL = 4,
    }

    /// <summary>
    /// IntervalUnit. To Describe the unit of the interval.
    /// </summary>
    enum IntervalUnit
    {
        /// <summary>
        /// Zero value, so a field of this type that is never assigned also reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        DATE = 1,
        YEAR = 2,
        MONTH = 3,
        DAY = 4,
    }
}
