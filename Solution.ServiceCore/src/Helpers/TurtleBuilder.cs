/*
 * Builds RDF Turtle text in memory, one statement at a time, for the service's inference engine.
 * The constructor writes the header prefix. A Begin method writes the subject line ending in ';',
 * and Add methods append indented predicate lines that also end in ';'. EndEntry then turns the
 * last ';' into '.' to close the statement. SubjectId and EntryType read the finished text back by
 * scanning for the first " a sc:" line, and FromFile loads saved text so it can be inspected the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Solution.ServiceCore.ExtensionMethods;
using Solution.ServiceCore.Resources;
using Solution.Types.InferenceEngine;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.ServiceCore.Helpers
{
    public class TurtleBuilder
    {
        /// <summary>
        /// All output goes here; ToString returns it unchanged, and EndEntry,
        /// AddMultiElementComponent and the two Find methods search and edit the whole buffer, not
        /// just the last line written.
        /// </summary>
        private readonly StringBuilder _turtle;
        private readonly LoggerEx _logger;
        /// <summary>
        /// Region codes accepted by AddRegion, compared after upper-casing.
        /// </summary>
        private readonly List<string> _regions; 

        public TurtleBuilder()
        {
            _logger = LoggerEx.Instance;
            _turtle = new StringBuilder();
            _turtle.AppendLine(TurtleResources.HeaderPrefix);
            _regions = new List<string> { "US", "EU", "JP", "CN", "AP" };
        }

        public string SubjectId
        {
            get
            {
                return _turtle.Length == 0 ? string.Empty : FindSubjectId();
            }
        }

        private string FindSubjectId()
        {
            // Splitting on both '\n' and '\r' yields empty pieces for CRLF endings; they hold no "
            // a sc:" and are skipped.
            var lines = _turtle.ToString().Split(new[] { '\n', '\r' });
            foreach (var line in lines)
            {
                // Only the first typed subject counts, so a buffer holding several statements
                // reports the first one's id.
                if (line.Contains(" a sc:"))
                {
                    // The id is the text before the first space, e.g. "sc:SymptomID-... a
                    // sc:Symptom;" gives "sc:SymptomID-...".
                    var id = line.Substring(0, line.IndexOf(' '));
                    return id;
                }
            }
            return string.Empty;
        }

        public TurtleEntry? EntryType
        {
            get
            {
                return _turtle.Length == 0 ? (TurtleEntry?) null : FindEntryType();
            }
        }

        private TurtleEntry? FindEntryType()
        {
            var lines = _turtle.ToString().Split(new[] { '\n', '\r' });
            foreach (var line in lines)
            {
                if (line.Contains(" a sc:"))
                {
                    var typeStart = line.IndexOf(" a sc:", StringComparison.Ordinal) + " a sc:".Length;
                    // The type name ends at the first ';', ',', '.' or space, so "x a sc:Feedback,
                    // sc:UserFeedback;" yields "Feedback" and the subclass is ignored.
                    var typeName = line.Substring(typeStart).Split(new[] { ';', ',', '.', ' ' })[0];
                    // Enum.Parse is case-sensitive and throws ArgumentException when the name is
                    // not a TurtleEntry member.
                    var entryType = (TurtleEntry)Enum.Parse(typeof(TurtleEntry), typeName);
                    return entryType;
                }
            }
            return null;
        }

        public void BeginUpdatedFeedbackEntry(string id)
        {
            _turtle.AppendLine("{0} a sc:UpdatedFeedback;", id);
        }

        public void BeginDismissalEntry(string id)
        {
            _turtle.AppendLine("{0} a sc:DismissKnowledge;", id);
        }

        public void BeginClearDismissalEntry()
        {
            // The object is the enum name, so this always writes the same fixed subject rather
            // than a per-call id.
            _turtle.AppendLine("sc:{0} a sc:ClearDismissalKnowledge;", TurtleEntry.ClearDismissalKnowledge);
        }

        public void BeginUserFeedbackEntry(string id)
        {
            _turtle.AppendLine("{0} a sc:Feedback, sc:UserFeedback;", id);
        }

        public void BeginInferredFeedbackEntry(string id)
        {
            _turtle.AppendLine("{0} a sc:Feedback, sc:InferredFeedback;", id);
        }

        public void BeginAlertedProblemEntry(string id)
        {
            _turtle.AppendLine("{0} a sc:AlertedProblem;", id);
        }

        public void BeginEntryByCustom(TurtleEntry entry, string id)
        {
            _turtle.AppendLine("sc:{0} a sc:{1};", id, entry);
        }


        /// <summary>
        /// Picks the subject naming scheme by entry type, and for time-identified kinds uses data
        /// as the timestamp. Every branch writes exactly one subject line ending in ';', ready for
        /// Add calls and a closing EndEntry.
        /// </summary>
        public void BeginEntry(TurtleEntry entry, string data = null)
        {
            _logger.Debug(">> TurtleBuilder.BeginEntry()");
            _logger.Debug("   TurtleEntry value: " + entry);
            _logger.Debug("   data value: " + data);

            switch (entry)
            {
                case TurtleEntry.Component:
                    // 'ComponentName' SHOULD BE PASSED IN 'data'
                    BeginComponent(data);
                    break;
                case TurtleEntry.Symptom:
                    if (!string.IsNullOrWhiteSpace(data))
                        BeginSimpleComponent(entry, data);
                    else
                        BeginSimpleComponent(entry, "Symptom");
                    break;
                case TurtleEntry.Feedback:
                case TurtleEntry.RequestFeedback:
                case TurtleEntry.InferredFeedback:
                    var sc = TurtleSubclassComponent.UserFeedback;
                    // InferredFeedback is written as a Feedback subject with the InferredFeedback
                    // subclass, so FindEntryType later reports it as Feedback.
                    if(entry == TurtleEntry.InferredFeedback)
                    {
                        entry = TurtleEntry.Feedback;
                        sc = TurtleSubclassComponent.InferredFeedback;
                    }

                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        DateTime feedbackTime;
                        // Unparseable data is logged and replaced by the current local time rather
                        // than failing the entry.
                        if (DateTime.TryParse(data, out feedbackTime))
                            BeginTimeIdentifiedSubclassEntry(entry, sc, feedbackTime);
                        else
                        {
                            _logger.Error("   Error parsing out DateTime from: \"{0}\"", data);
                            BeginTimeIdentifiedSubclassEntry(entry, sc);
                        }
                    }
                    else
                        BeginTimeIdentifiedSubclassEntry(entry, sc);
                    break;
                case TurtleEntry.UpdatedFeedback:
                    // This branch always ends up with the UserFeedback subclass while keeping
                    // UpdatedFeedback as the main type.
                    sc = TurtleSubclassComponent.UserFeedback;
                    if(entry == TurtleEntry.InferredFeedback)
                    {
                        entry = TurtleEntry.Feedback;
                        sc = TurtleSubclassComponent.InferredFeedback;
                    }
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        DateTime feedbackTime;
                        if (DateTime.TryParse(data, out feedbackTime))
                            BeginTimeIdentifiedSubclassEntry(entry, sc, feedbackTime);
                        else
                        {
                            _logger.Error("   Error parsing out DateTime from: \"{0}\"", data);
                            BeginTimeIdentifiedSubclassEntry(entry, sc);
                        }
                    }
                    else
                        BeginTimeIdentifiedSubclassEntry(entry, sc);
                    break;
                case TurtleEntry.Schedule:
                    // 'HealerQueueId' SHOULD BE PASSED IN 'data'
                    BeginSimpleComponent(entry, string.Concat("Scheduled_", data));
                    break;
                default:
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        DateTime result;
                        if (DateTime.TryParse(data, out result))
                            BeginTimeIdentifiedEntry(entry, result);
                        else
                        {
                            _logger.Error("   Error parsing out DateTime from: \"{0}\"", data);
                            BeginTimeIdentifiedEntry(entry);
                        }
                    }
                    else
                        BeginTimeIdentifiedEntry(entry);
                    break;
            }
            _logger.Debug("<< TurtleBuilder.BeginEntry()");
        }

        private void BeginComponent(string value)
        {
            _turtle.AppendLine("{1}{2} a {0};", TurtleResources.Component, TurtleResources.TerraAbbreviation, value);
        }

        private void BeginSimpleComponent(TurtleEntry entry, string name)
        {
            _turtle.AppendLine("{0}{1} a {0}{2};", TurtleResources.TerraAbbreviation, name, entry);
        }

        private void BeginTimeIdentifiedEntry(TurtleEntry entry)
        {
            BeginTimeIdentifiedEntry(entry, DateTime.Now);
        }
        private void BeginTimeIdentifiedSubclassEntry(TurtleEntry entry, TurtleSubclassComponent subclass)
        {
            BeginTimeIdentifiedSubclassEntry(entry, subclass, DateTime.Now);
        }

        private void BeginTimeIdentifiedEntry(TurtleEntry entry, DateTime value)
        {
            // The id is the type name plus "ID-" and the time as month, day, four-digit year, then
            // 24-hour hours, minutes and seconds. Two entries of one type begun in the same second
            // therefore get the same subject.
            _turtle.AppendLine("sc:{0}ID-{1:MMddyyyy-HHmmss} a sc:{0};", entry, value);
        }

        private void BeginTimeIdentifiedSubclassEntry(TurtleEntry entry, TurtleSubclassComponent subclass, DateTime value)
        {
            _turtle.AppendLine("sc:{0}ID-{2:MMddyyyy-HHmmss} a sc:{0}, sc:{1};", entry, subclass, value);
        }

        public void EndEntry()
        {
            // Requires a ';' somewhere in the buffer: with none, index is -1 and Replace throws
            // ArgumentOutOfRangeException. Add calls end their lines with ';', so the last one is
            // the terminator of the most recent predicate.
            var index = _turtle.ToString().LastIndexOf(';');
            _turtle.Replace(';', '.', index, 1);
        }
        
        public void AddComponent(TurtleComponent predicateName, string objectValue, bool quoted = false)
        {
            // Double quotes in the value become single quotes so a quoted literal cannot be closed
            // early. For example, a value of X "Y" with quoted set gives: "X 'Y'";. A null
            // objectValue throws NullReferenceException.
            _turtle.AppendLine("    {0}{1} {3}{2}{3};", TurtleResources.TerraAbbreviation, predicateName, objectValue.Replace("\"", "'"), quoted?"\"":"");
        }

        /// <summary>
        /// The number is glued to the predicate name, so component ExceptionMessage with number 2
        /// becomes the predicate ExceptionMessage2.
        /// </summary>
        public void AddNumberedComponent(TurtleComponent componentName, int number, string value, bool quoted = false)
        {
            // Not sure if this is the ideal way to separate these entries, but I don't think there is another delineation mechanism for turtle
            _turtle.AppendLine("    {0}{1}{2} {4}{3}{4};", TurtleResources.TerraAbbreviation, componentName, number, value.Replace("\"", "'"), quoted ? "\"" : "");
        }

        public void AddRegion(string value)
        {
            // Unknown or differently cased input is checked in upper case; anything outside the
            // list is logged and replaced by "US".
            if (!_regions.Contains(value.ToUpperInvariant()))
            {
                _logger.Error("Unknown region '{0}' sent in to TurtleBuilder - defaulting to US", value);
                value = "US";
            }
            // The object is a resource named after the predicate, so "eu" writes Region followed
            // by the object RegionEU, both with the abbreviation prefix.
            _turtle.AppendLine("    {0}{1} {0}{1}{2};", TurtleResources.TerraAbbreviation, TurtleComponent.Region, value.ToUpperInvariant());
        }
        
        public void AddTimeStamp()
        {
            AddTimeStamp(TestableTime.UtcNow);
        }

        public void AddTimeStamp(DateTime value)
        {
            AddTimeComponent(TurtleComponent.TimeStamp, value);
        }

        public void AddFeedbackProvidedOn(DateTime value)
        {
            AddTimeComponent(TurtleComponent.FeedbackProvidedOn, value);
        }

        public void AddTimeComponent(TurtleComponent component, DateTime value)
        {
            // SpecifyKind only relabels the kind as Local without shifting the clock value, so the
            // UTC time from AddTimeStamp() is formatted with its UTC digits.
            AddComponent(component, TimeStamp.GetTimeStampStr(DateTime.SpecifyKind(value, DateTimeKind.Local)), true);
        }

        public void AddResult(int resultNumber, object resultValue)
        {
            // Not sure if this is the ideal way to separate these entries, but I don't think there is another delineation mechanism for turtle
            bool isStringValue = resultValue is string;
            // Only string results are quoted, and they are not quote-escaped. Other values use
            // their own string form, e.g. AddResult(1, 5) writes Result1 5;.
            _turtle.AppendLine("    {0}{1}{2} {4}{3}{4};", TurtleResources.TerraAbbreviation, TurtleComponent.Result, resultNumber, resultValue, isStringValue?"\"":"");
        }

        /// <summary>
        /// Writes one predicate with a comma-separated object list, e.g. {"a","b"} quoted gives a
        /// predicate line ending "a", and a continuation line "b",. The final comma is then
        /// switched to ';'.
        /// </summary>
        public void AddMultiElementComponent(TurtleEntry entry, string[] entries, bool quoted)
        {
            if (entries == null)
                return;

            for (var n = 0; n < entries.Length; n++)
            {
                if (n == 0)
                    _turtle.AppendLine("    {0}{1} {3}{2}{3},", TurtleResources.TerraAbbreviation, entry, entries[n].Replace("\"","'"), quoted?"\"":"");
                else
                    _turtle.AppendLine("             {1}{0}{1},", entries[n].Replace("\"", "'"), quoted ? "\"" : "");
            }

            // Replace the last comma with a semicolon to indicate the entry is over
            var lastElementIndex = _turtle.ToString().LastIndexOf(',');
            // LastIndexOf scans the whole buffer, so this targets the comma just written by the
            // loop above.
            _turtle.Replace(',', ';', lastElementIndex, 1);
        }

        /// <summary>
        /// Each exception's facts are numbered by its position in the array. The counter advances
        /// even when nothing is written for an exception, so indexes match array positions. A null
        /// array throws NullReferenceException.
        /// </summary>
        public void AddExceptions(Exception[] exceptions)
        {
            var num = 0;
            foreach (var e in exceptions)
            {
                var ex = e as System.Management.Automation.RuntimeException;
                if (ex != null)
                {
                    if (ex.ErrorRecord != null)
                    {
                        if (ex.ErrorRecord.TargetObject != null)
                        {
                            // The error id is written only when a target object exists, so an
                            // exception can have a category without an id.
                            AddNumberedComponent(TurtleComponent.ExceptionTarget, num, ex.ErrorRecord.TargetObject.ToString(), true);
                            if (!string.IsNullOrWhiteSpace(ex.ErrorRecord.FullyQualifiedErrorId))
                                AddNumberedComponent(TurtleComponent.ExceptionId, num, ex.ErrorRecord.FullyQualifiedErrorId, true);
                        }
                        
                        if (ex.ErrorRecord.CategoryInfo != null)
                            AddNumberedComponent(TurtleComponent.ExceptionCategory, num, ex.ErrorRecord.CategoryInfo.Category.ToString(), true);
                    }
                    // Line breaks, quotes, apostrophes and other control characters become '|',
                    // and tabs and vertical tabs become spaces. This keeps the message one quoted,
                    // single-line literal.
                    if (!string.IsNullOrWhiteSpace(ex.Message))
                        AddNumberedComponent(TurtleComponent.ExceptionMessage, num, ex.Message.Replace(Environment.NewLine, "|").Replace("\v", " ").Replace("\n", "|").Replace("\r", "|").Replace("\f", "|").Replace("\"", "|").Replace("'", "|").Replace("\a", "|").Replace("\t", " ").Replace("\0", "|").Replace("\b", "|"), true);
                }
                else
                    AddNumberedComponent(TurtleComponent.ExceptionMessage, num, e.Message.Replace(Environment.NewLine, "|").Replace("\v", " ").Replace("\n", "|").Replace("\r", "|").Replace("\f", "|").Replace("\"", "|").Replace("'", "|").Replace("\a", "|").Replace("\t", " ").Replace("\0", "|").Replace("\b", "|"), true);

                num ++;
            }
        }

        public void AddResult(Object resultValue)
        {
            // Not sure if this is the ideal way to separate these entries, but I don't think there is another delineation mechanism for turtle
            bool isStringValue = resultValue is string;
            // Same as the numbered overload but with the plain Result predicate.
            _turtle.AppendLine("    {0}{1} {3}{2}{3};", TurtleResources.TerraAbbreviation, TurtleComponent.Result, resultValue, isStringValue?"\"":"");
        }

        public void AddComponentWithIdentifier(string component, TurtleComponent identifier)
        {
            // Writes a whole statement that already ends in '.', with a timestamp predicate on a
            // second line, so it needs no EndEntry.
            _turtle.AppendLine("{0}{1} a {0}{2};\n{3} \"{4}\".",
                    TurtleResources.TerraAbbreviation, component, identifier, "sc:TimeStamp",
                    TimeStamp.GetTimeStampStr());
        }

        public override string ToString()
        {
            return _turtle.ToString();
        }
        
        /// <summary>
        /// The new builder already holds the header line, so the returned text is that header
        /// followed by the file's full content. StreamReader throws FileNotFoundException for a
        /// missing file.
        /// </summary>
        public static TurtleBuilder FromFile(string symptomFile)
        {
            var builder = new TurtleBuilder();
            using (TextReader reader = new StreamReader(symptomFile))
            {
                builder._turtle.Append(reader.ReadToEnd());
            }
            return builder;
        }
    }
}
