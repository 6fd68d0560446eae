/*
 * Keeps a rolling history of battery readings in BatteryInfoCollection.xml under the user data
 * path, and reads integer settings from Configuration.xml in the application directory.
 * SaveXMLFile turns one BatteryInfomation value into 18 name/value strings. For each one it adds a
 * timestamped Info entry under a per-field node below the root. DeleteOverTimeXMLInfo removes
 * entries older than iDeleteTimeInterval days before the collect time, and DeleteLastCollectInfo
 * removes the first entry of each field node. Every edit loads the file into an XMLWrapper and
 * saves it back, and the DateTime attribute is the key used to find entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;

namespace BatteryInfoCollection
{
    /// <summary>
    /// An instance holds only the retention interval. Each public method loads and saves the file
    /// on its own, so the methods need no set call order.
    /// </summary>
    internal class CollectionLogic
    {
        #region Constant Values
        /// <summary>
        /// Node name root Info
        /// </summary>
        public const string ROOTNODE = "RootNode";

        /// <summary>
        /// Info 
        /// </summary>
        public const string strInfo = "Info";

        /// <summary> 
        ///  bIsHighTempProtection
        /// </summary>
        public const string strIsHighTempProtection = "IsHighTempProtection";

        /// <summary>
        /// bIsLowTempProtection
        /// </summary>
        public const string strIsLowTempProtection = "IsLowTempProtection";

        /// <summary> 
        /// bIsOverCurrentProtection
        /// </summary>
        public const string strIsOverCurrentProtection = "IsOverCurrentProtection";

        /// <summary> 
        /// bIsOverDischargeProtection
        /// </summary>
        public const string strIsOverDischargeProtection = "IsOverDischargeProtection";

        /// <summary> 
        /// bIsPrecharge
        /// </summary>
        public const string strIsPrecharge = "IsPrecharge";

        /// <summary> 
        /// bIsVoltageProtection
        /// </summary>
        public const string strIsVoltageProtection = "IsVoltageProtection";


        /// <summary> 
        /// bIsDegradationProtection
        /// </summary>
        public const string strIsDegradationProtection = "IsDegradationProtection";

        /// <summary> 
        /// bIsPermanentBreakout
        /// </summary>
        public const string strIsPermanentBreakout = "IsPermanentBreakout";

        /// <summary> 
        /// bIsFuseMeltdown
        /// </summary>
        public const string strIsFuseMeltdown = "IsFuseMeltdown";

        /// <summary>
        /// fAvoidDegradationByHighTemp
        /// </summary>
        public const string strfAvoidDegradationByHighTemp = "AvoidDegradationByHighTemp";

        /// <summary>
        /// fAvoidDegradationByOverDischarge
        /// </summary>
        public const string strfAvoidDegradationByOverDischarge = "AvoidDegradationByOverDischarge";

        /// <summary>
        /// fAvoidDegradationByFullcharge
        /// </summary>
        public const string strfAvoidDegradationByFullcharge = "AvoidDegradationByFullcharge";

        /// <summary>
        /// iCumulativeHours
        /// </summary>
        public const string striCumulativeHours = "CumulativeHours";

        /// <summary>
        /// iCycleCount
        /// </summary>
        public const string striCycleCount = "CycleCount";

        /// <summary>
        /// iCellVoltageUnbalanced
        /// </summary>
        public const string striCellVoltageUnbalanced = "CellVoltageUnbalanced";

        /// <summary>
        /// iOverVoltageProtect
        /// </summary>
        public const string striOverVoltageProtect = "OverVoltageProtect";

        /// <summary>
        /// iOverChargeCurrentProtect
        /// </summary>
        public const string striOverChargeCurrentProtect = "OverChargeCurrentProtect";

        /// <summary>
        /// barcode
        /// </summary>
        public const string strBarcode = "Barcode";

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets DeleteTimeInterval
        /// </summary>
        public int iDeleteTimeInterval
        {
            // Retention in days, read by DeleteOverTimeXMLInfo. There is no range check: 0 puts
            // the cutoff at the collect time, and a negative value moves it later.
            get
            {
                return _iDeleteTimeInterval;
            }

            set
            {
                _iDeleteTimeInterval = value;
            }
        }
        #endregion

        #region Xml Process
        /// <summary>
        /// Returns defaultValue unless Configuration.xml exists, nodeName is non-empty, and a
        /// direct child of the root with that name has a value attribute that parses as an int. Any
        /// exception also yields defaultValue. For example, a child named RSOCCollectTimeInterval
        /// with value "300000" makes a call with default 600000 return 300000.
        /// </summary>
        public int GetIntervalTime(string nodeName, int defaultValue)
        {
            int iIntValue = defaultValue;
            try
            {
                string strXmlPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Configuration.xml";

                if (!(string.IsNullOrEmpty(strXmlPath)) && File.Exists(strXmlPath) && (!(string.IsNullOrEmpty(nodeName))))
                {
                    // Parse Xml node
                    iIntValue = ParseXML(strXmlPath, nodeName, defaultValue);
                }
            }
            catch
            {
                iIntValue = defaultValue;
            }
            return iIntValue;
        }

        /// <summary>
        /// Read the integer value of a node
        /// </summary>
        /// <param name="fileName">fileName</param>
        /// <param name="nodeName">nodeName</param>
        /// <param name="defaultValue">defaultValue</param>
        /// <returns>the node value</returns>
        private int ParseXML(string fileName, string nodeName, int defaultValue)
        {
            int iIntValue = defaultValue;
            try
            {
                XmlDocument mXDoc = new XmlDocument();

                if (!(string.IsNullOrEmpty(fileName)) && File.Exists(fileName))
                {
                    try
                    {
                        XmlNode node = null;
                        XmlNode rootNode = null;
                        mXDoc.Load(fileName); /*Load XML file*/
                        rootNode = mXDoc.DocumentElement; /*Get XML root pointer*/
                        // Only direct children of the document element are searched; deeper nodes
                        // with the same name are not found.
                        node = rootNode.FirstChild;

                        /*The node is saved in the root directory*/
                        /*Traverse Level 2 nodes*/
                        bool bRet = false;
                        // The loop runs once per child and advances by NextSibling. At the last
                        // sibling, node stays where it is, so any remaining passes re-test the
                        // same node. Names are compared exactly and case-sensitively.
                        for (int iIndex = 0; iIndex < rootNode.ChildNodes.Count; iIndex++)
                        {
                            if (node != null)
                            {
                                if (node.Name.Equals(nodeName))
                                {
                                    bRet = true;
                                    break;
                                }

                                if (node.NextSibling != null)
                                {
                                    node = node.NextSibling;
                                }
                            }
                        }

                        // A match without a value attribute keeps defaultValue; a non-numeric or
                        // out-of-range value makes Convert.ToInt32 throw, and the catch returns
                        // defaultValue.
                        if (bRet && (node != null) && (node.Attributes != null))
                        {
                            XmlAttribute attributes = node.Attributes["value"];
                            if (attributes != null)
                            {
                                string valueString = attributes.Value;
                                iIntValue = Convert.ToInt32(valueString);
                            }
                        }
                        else
                        {
                            iIntValue = defaultValue;
                        }
                    }
                    catch (Exception)
                    {
                        iIntValue = defaultValue;
                    }
                }
            }
            catch
            {
                iIntValue = defaultValue;
            }

            return iIntValue;
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Delete oversize xml node
        /// </summary>
        public void DeleteOverTimeXMLInfo(DateTime dtCollectDateTime)
        {
            // The file name is appended directly to GetUserDatapath's result; no separator is
            // added here.
            string xmlFilePath = BatteryCheckBL.VCPathManager.GetUserDatapath() + "BatteryInfoCollection.xml";
            XMLWrapper xmlwrap = new XMLWrapper();
            try
            {
                if (System.IO.File.Exists(xmlFilePath))
                {
                    if (xmlwrap.LoadXmlFile(xmlFilePath))
                    {
                        // The outer loop walks the per-field nodes under the root; the inner loop
                        // walks their Info entries.
                        for (int i = 0; i < xmlwrap.NumChildren; i++)
                        {
                            XMLWrapper xmlNode = xmlwrap.GetChild(i);


                            // Cutoff example: with the default of 30, an entry stamped 31 days
                            // before dtCollectDateTime is older than the cutoff and is deleted,
                            // while one stamped 29 days before is kept. The value is the same for
                            // every field node.
                            DateTime dtCurrentTime = dtCollectDateTime.AddDays(-_iDeleteTimeInterval);
                            for (int j = 0; j < xmlNode.NumChildren; j++)
                            {
                                XMLWrapper node = xmlNode.GetChild(j);
                                DateTime dtSavedTime;
                                // Parsed with the invariant culture to match the text SaveXMLFile
                                // writes. If parsing fails, dtSavedTime stays DateTime.MinValue,
                                // which is before any cutoff, so unreadable entries are deleted as
                                // well.
                                DateTime.TryParse(node.GetAttrValue("DateTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtSavedTime);
                                if (dtSavedTime.CompareTo(dtCurrentTime) < 0)
                                {
                                    // Deletion is by DateTime attribute value, not by index. j is
                                    // then stepped back so the loop tests index j again after the
                                    // child list changes.
                                    xmlNode.DeleteChild("DateTime", node.GetAttrValue("DateTime"));
                                    j--;
                                }
                            }
                        }
                        // Saved even when nothing was deleted. Exceptions from loading, parsing or
                        // saving are ignored, and nothing is written if one occurs before this
                        // call.
                        xmlwrap.SaveXml(xmlFilePath);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delete last info about battery information
        /// </summary>
        public void DeleteLastCollectInfo()
        {

            // Unlike DeleteOverTimeXMLInfo, nothing here catches exceptions, so load, lookup and
            // save errors reach the caller.
            string xmlFilePath = BatteryCheckBL.VCPathManager.GetUserDatapath() + "BatteryInfoCollection.xml";
            XMLWrapper xmlwrap = new XMLWrapper();
            if (System.IO.File.Exists(xmlFilePath))
            {
                if (xmlwrap.LoadXmlFile(xmlFilePath))
                {
                    for (int i = 0; i < xmlwrap.NumChildren; i++)
                    {
                        XMLWrapper xmlNode = xmlwrap.GetChild(i);
                        // Only the first child of each field node is removed, matched by its
                        // DateTime value; the private SaveXMLFile inserts new entries through
                        // NewChildToFirst.
                        XMLWrapper firstChildNode = xmlNode.FirstChild();

                        xmlNode.DeleteChild("DateTime", firstChildNode.GetAttrValue("DateTime"));
                    }
                    xmlwrap.SaveXml(xmlFilePath);
                }
            }
        }

        /// <summary>
        /// Save info to database file.
        /// </summary>
        /// <param name="stBatteryInfomation">the source info.</param>        
        public void SaveXMLFile(BravafenUtilsBatteryInfoWrapper.BatteryInfomation stBatteryInfomation, DateTime dtCollectDateTime)
        {
            // The 18 fields become strings keyed by the node-name constants, using each field's
            // ToString. Keys must stay distinct, because Dictionary.Add throws on a duplicate.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(strIsDegradationProtection, stBatteryInfomation.bIsDegradationProtection.ToString());
            dic.Add(strIsFuseMeltdown, stBatteryInfomation.bIsFuseMeltdown.ToString());
            dic.Add(strIsHighTempProtection, stBatteryInfomation.bIsHighTempProtection.ToString());
            dic.Add(strIsLowTempProtection, stBatteryInfomation.bIsLowTempProtection.ToString());
            dic.Add(strIsOverCurrentProtection, stBatteryInfomation.bIsOverCurrentProtection.ToString());
            dic.Add(strIsOverDischargeProtection, stBatteryInfomation.bIsOverDischargeProtection.ToString());
            dic.Add(strIsPermanentBreakout, stBatteryInfomation.bIsPermanentBreakout.ToString());
            dic.Add(strIsPrecharge, stBatteryInfomation.bIsPrecharge.ToString());
            dic.Add(strIsVoltageProtection, stBatteryInfomation.bIsVoltageProtection.ToString());
            dic.Add(striCellVoltageUnbalanced, stBatteryInfomation.iCellVoltageUnbalanced.ToString());
            dic.Add(strfAvoidDegradationByHighTemp, stBatteryInfomation.fAvoidDegradationByHighTemp.ToString());
            dic.Add(strfAvoidDegradationByOverDischarge, stBatteryInfomation.fAvoidDegradationByOverDischarge.ToString());
            dic.Add(strfAvoidDegradationByFullcharge, stBatteryInfomation.fAvoidDegradationByFullcharge.ToString());
            dic.Add(striCumulativeHours, stBatteryInfomation.iCumulativeHours.ToString());
            dic.Add(striCycleCount, stBatteryInfomation.iCycleCount.ToString());
            dic.Add(striOverChargeCurrentProtect, stBatteryInfomation.iOverChargeCurrentProtect.ToString());
            dic.Add(striOverVoltageProtect, stBatteryInfomation.iOverVoltageProtect.ToString());
            dic.Add(strBarcode, stBatteryInfomation.barcode.ToString());

            string xmlFilePath = BatteryCheckBL.VCPathManager.GetUserDatapath() + "BatteryInfoCollection.xml";
            XMLWrapper xmlwrap = new XMLWrapper();
            bool bReady = false;

            // An existing file is loaded into xmlwrap; when there is no file, a true result from
            // CreateFile marks the wrapper ready instead.
            if (System.IO.File.Exists(xmlFilePath))
            {
                if (xmlwrap.LoadXmlFile(xmlFilePath))
                {
                    bReady = true;
                }
            }
            else
            {
                if (CreateFile())
                {
                    bReady = true;
                }
            }

            // Every pair gets the same dtCollectDateTime, so one collection pass shares one
            // timestamp across all field nodes. The delete methods match on that shared timestamp.
            if (bReady)
            {
                foreach (KeyValuePair<string, string> pair in dic)
                {
                    // Save single information
                    SaveXMLFile(pair.Key, pair.Value, stBatteryInfomation, dtCollectDateTime, xmlwrap);
                }
            }

            //Save file
            if (bReady)
            {
                // Written once after all pairs are added; if loading failed, the file is left
                // untouched.
                xmlwrap.SaveXml(xmlFilePath);
            }

        }

        /// <summary>
        /// Save info to database file once.
        /// </summary>
        /// <param name="strNodeName">Node to be saved.</param>
        /// <param name="strValue">Value to be saved.</param>
        /// <param name="stBatteryInfomation">the source info.</param>        
        private void SaveXMLFile(string strNodeName, string strValue, BravafenUtilsBatteryInfoWrapper.BatteryInfomation stBatteryInfomation, DateTime dtCollectDateTime,
                                 XMLWrapper xmlwrap)
        {
            // The calls run in a fixed order: return to the root, then move onto the field node,
            // creating it and finding it again when FindChild2 reports it absent. A new Info child
            // is then inserted and selected before its attributes are added.
            xmlwrap.GetRoot2();
            if (!xmlwrap.FindChild2(strNodeName))
            {
                xmlwrap.NewChild(strNodeName, "");
                xmlwrap.FindChild2(strNodeName);
            }

            // Add node for every collect info
            xmlwrap.NewChildToFirst(strInfo, "");
            xmlwrap.FindChild2(strInfo);
            // Invariant culture, '/' separators and the 24-hour HH pattern produce text that
            // DeleteOverTimeXMLInfo parses back with the invariant culture.
            xmlwrap.AddAttribute("DateTime", dtCollectDateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
            xmlwrap.AddAttribute("value", strValue);

        }


        /// <summary>
        /// Create xml file.
        /// </summary>
        /// <returns>If create file success.</returns>
        private bool CreateFile()
        {
            // Sets up a new local XMLWrapper with root tag RootNode, UTF-8 encoding, a standalone
            // declaration and a version attribute. Returns true unless one of these calls throws,
            // and writes nothing to disk itself.
            bool bFlag = false;
            XMLWrapper xmlwrap = new XMLWrapper();
            try
            {
                xmlwrap.Clear();
                xmlwrap.Tag = ROOTNODE;
                xmlwrap.Encoding = "utf-8";
                xmlwrap.Standalone = true;
                xmlwrap.AddAttribute("version", "1.0");
                bFlag = true;
            }
            catch
            {
            }

            return bFlag;
        }

        /// <summary>
        /// Default retention of 30 days, applied through AddDays in DeleteOverTimeXMLInfo.
        /// </summary>
        private int _iDeleteTimeInterval = 30;
        #endregion
    }
}
