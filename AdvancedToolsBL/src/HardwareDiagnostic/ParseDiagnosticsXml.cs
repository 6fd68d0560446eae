/*
 * Builds two lists of Diagnostics entries, normal and advanced, from a language-specific XML file
 * next to an installed vhd.exe. The constructor reduces the culture name to a language folder,
 * finds the file path, then parses the file, so both lists are filled once at construction. Each
 * entry's title and description come from a separate per-Id resource XML, whose path is stored in
 * a shared field just before it is read. Entries whose Path file does not exist are dropped, and
 * parse errors are swallowed, which leaves empty or partial lists.
 */
using System;
using System.Collections.Generic;
using AdvancedToolsAPI;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using System.IO;

using WelbeLio.Localization;

namespace AdvancedToolsBL.HardwareDiagnostic
{
    /// <summary>
    /// Paser Diagnostics xml
    /// </summary>
    public class ParseDiagnosticsXml
    {

        #region members
        /// <summary>
        /// The three locations are checked in order and a later match overrides an earlier one, so
        /// VHDpath2 wins when several exist.
        /// </summary>
        private const string VHDpath = @"c:\program files\sony\vaio recovery\plugins\vhd.exe";
        private const string VHDpath1 = @"c:\program files (x86)\sony\vaio recovery\plugins\vhd.exe";
        private const string VHDpath2 = @"c:\windows\sonysys\vaio recovery\plugins\vhd.exe";
        private const string RESCOURCES = @"\Resources\";
        private const string DIAGNOSTICSXML = @"\Diagnostics.xml";
        /// <summary>
        /// Language folder name used in both XML paths; it is set once in the constructor.
        /// </summary>
        private string _language = string.Empty;
        #endregion

        #region properites
        /// <summary>
        /// normal item list
        /// </summary>
        public List<Diagnostics> NormalList
        {
            get { return _normalList; }
            set { _normalList = value; }
        }
        /// <summary>
        /// get advanced item list
        /// </summary>
        public List<Diagnostics> AdvancedList
        {
            get { return _advancedList; }
            set { _advancedList = value; }
        }
        #endregion

        #region private members
        /// <summary>
        /// Start empty, so when the XML is missing or fails to parse, the properties return empty
        /// lists rather than null.
        /// </summary>
        private List<Diagnostics> _normalList = new List<Diagnostics>();
        private List<Diagnostics> _advancedList = new List<Diagnostics>();
        private string _diagFileFullPath = string.Empty;
        /// <summary>
        /// Overwritten for each entry by GetResourcesXmlFilePath and then read by
        /// GetTitleAndDesciption.
        /// </summary>
        private string _diagResourcesFilePath = string.Empty;
        #endregion

        public ParseDiagnosticsXml(ILocalizationSupport localizationSupport)
        {
            string region = string.Empty;
            region = localizationSupport.GetCurrentRegion();
            _language = localizationSupport.GetCurrentCultureName();
            // Region EU with culture pt-BR falls back to English; both comparisons ignore case.
            if (region.ToUpperInvariant().Equals("EU") && _language.ToUpperInvariant().Equals("PT-BR"))
            {
                _language = "en";
            }

            // Only en, fr and es cultures are cut to two letters, so en-GB gives en and fr-CA
            // gives fr; any other culture keeps its full name, such as de-DE.
            if (_language.StartsWith("en"))
            {
                _language = "en";
            }
            else if (_language.StartsWith("fr"))
            {
                _language = "fr";
            }
            else if (_language.StartsWith("es"))
            {
                _language = "es";
            }

            // Must run before GetDiagInfo, which reads the _diagFileFullPath set here; the
            // returned folder is not used.
            GetDiagnosticsXmlFilePath();

            //get diagnostics info
            GetDiagInfo();
        }

        private string GetDiagnosticsXmlFilePath()
        {
            string title = GetVHDFolder();
            // For example, folder C:\P\plugins and language en give
            // C:\P\plugins\Resources\en\Diagnostics.xml.
            _diagFileFullPath = title + RESCOURCES + _language + DIAGNOSTICSXML;

            return title;
        }

        private string GetVHDFolder()
        {
            string result = string.Empty;
            if (File.Exists(VHDpath))
                result = VHDpath;

            if (File.Exists(VHDpath1))
                result = VHDpath1;

            if (File.Exists(VHDpath2))
                result = VHDpath2;

            if (!String.IsNullOrEmpty(result))
            {
                FileInfo vfileInfo = new FileInfo(result);
                // Keeps only the folder that holds vhd.exe; the result stays empty when no
                // candidate exists.
                result = vfileInfo.Directory.ToString();
            }

            return result;
        }

        /// <summary>
        /// get diagViewModel info
        /// </summary>
        private void GetDiagInfo()
        {
            try
            {
                if (!String.IsNullOrEmpty(_diagFileFullPath) && File.Exists(_diagFileFullPath))
                {
                    XMLWrapper doc = new XMLWrapper();
                    if (doc.LoadXmlFile(_diagFileFullPath))
                    {
                        doc.GetRoot2();

                        //create diag collection
                        CreateDiagCollection(doc);
                    }
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// get node info
        /// </summary>
        /// <param name="currentNode"></param>
        /// <returns></returns>
        private List<Diagnostics> GetNodeInfo(XMLWrapper currentNode)
        {
            List<Diagnostics> list = new List<Diagnostics>();
            try
            {
                XMLWrapper child = new XMLWrapper();
                XMLWrapper subNode = null;
                string pairValue = string.Empty;

                // Each child element becomes one entry; a child without an Id attribute is
                // skipped.
                for (int i = 0; i < currentNode.NumChildren; i++)
                {
                    child = currentNode.GetChild(i);
                    Diagnostics diagnosticsItem = new Diagnostics();

                    string Id = child.GetAttrValue("Id");

                    // Order stays 0 when the attribute is missing or not an integer, since
                    // TryParse writes 0 on failure; an Order of abc gives 0.
                    int Order = 0;
                    try
                    {
                        if (!string.IsNullOrEmpty(child.GetAttrValue("Order")))
                        {
                            Int32.TryParse(child.GetAttrValue("Order"), out Order);
                        }
                    }
                    catch
                    {
                        Order = 0;
                    }


                    if (!string.IsNullOrEmpty(Id))
                    {
                        diagnosticsItem.Id = Id;
                        string name = string.Empty;
                        string description = string.Empty;
                        // Sets the shared resource path for this Id, which the next call reads;
                        // swapping these two calls would read the previous entry's file.
                        GetResourcesXmlFilePath(Id);
                        GetTitleAndDesciption(ref name, ref description);

                        diagnosticsItem.Name = name;
                        diagnosticsItem.Description = description;
                        diagnosticsItem.DisplayOrder = Order;
                        diagnosticsItem.IsNeWDiag = true;

                        // Image, Path and Parameter are optional children; a missing one leaves
                        // that property at its default.
                        subNode = child.GetChildWithTag("Image");
                        if (subNode != null)
                        {
                            diagnosticsItem.ImagePath = subNode.GetAttrValue("Value");
                        }

                        subNode = child.GetChildWithTag("Path");
                        if (subNode != null)
                        {
                            diagnosticsItem.Path = subNode.GetAttrValue("Value");
                        }

                        subNode = child.GetChildWithTag("Parameter");
                        if (subNode != null)
                        {
                            diagnosticsItem.Parameters = subNode.GetAttrValue("Value");
                        }
                        // Only entries whose Path names an existing file are kept; an entry with
                        // no Path child fails this check too.
                        if (File.Exists(diagnosticsItem.Path))
                        {
                            list.Add(diagnosticsItem);
                        }
                    }
                }

            }
            catch
            {
            }

            // If an exception occurs, the entries added before it are still returned.
            return list;
        }

        /// <summary>
        /// initialize diag view model
        /// </summary>
        /// <param name="currentNode"></param>
        private void CreateDiagCollection(XMLWrapper currentNode)
        {
            try
            {
                //create normal items
                currentNode = currentNode.FirstChild();
                // The root's first child holds the normal items and its next sibling the advanced
                // items; if the second step throws, the normal list is already set.
                _normalList = GetNodeInfo(currentNode);

                //create advanced items
                currentNode = currentNode.NextSibling();
                _advancedList = GetNodeInfo(currentNode);
            }
            catch
            { }
        }

        /// <summary>
        /// get title and description
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        private void GetTitleAndDesciption(ref string title, ref string description)
        {
            try
            {
                // If the resource file is missing, title and description keep the caller's values,
                // which are empty strings.
                if (!String.IsNullOrEmpty(_diagResourcesFilePath) && File.Exists(_diagResourcesFilePath))
                {
                    XMLWrapper doc = new XMLWrapper();
                    if (doc.LoadXmlFile(_diagResourcesFilePath))
                    {
                        doc = doc.GetRoot();
                        // The resource file must hold the title as the root's first child and the
                        // description as its next sibling, each in a Value attribute.
                        doc = doc.FirstChild();
                        title = doc.GetAttrValue("Value");
                        doc = doc.NextSibling();
                        description = doc.GetAttrValue("Value");
                    }
                }
            }
            catch
            { }
        }

        private void GetResourcesXmlFilePath(string name)
        {
            try
            {
                if (!String.IsNullOrEmpty(name))
                {
                    string title = GetVHDFolder();

                    // For example, Id Memory gives the vhd folder followed by
                    // \Resources\en\Memory.xml; GetVHDFolder probes the disk again for every
                    // entry.
                    _diagResourcesFilePath = title + RESCOURCES + _language + "\\" + name + ".xml";
                }
            }
            catch
            { }
        }

    }
}
