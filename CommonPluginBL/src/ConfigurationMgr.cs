/*
 * Answers feature-availability queries from an encrypted XML file. IsFeatureAvailable loads the
 * file on first use through FromXmlReader, which decrypts it into memory and copies each child of
 * the Features element into a static bool dictionary. The file is looked up in the localization
 * language folder under the application base directory. Unknown names, and names whose element had
 * empty text, report false. The class is exported to MEF as a single shared part, and because the
 * dictionary is static, all instances see the same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.Localization;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;


namespace CommonPluginBL
{
    /// <summary>
    /// Implementation of <see cref="WelbeLio.APIs.IConfigurationMgr"/>
    /// </summary>
    [Export(typeof(WelbeLio.APIs.IConfigurationMgr))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigurationMgr :  WelbeLio.APIs.IConfigurationMgr
    {
        /// <summary>
        /// The XML attribute value
        /// </summary>
        private const string XML_ATTRIBUTE_VALUE = "Value";

        /// <summary>
        /// The Configuration file name
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = "Configuration.xml";

        private const string XML_ELEMENT_CONFIG_OPTION = "ConfigOptions";

        /// <summary>
        /// The XML element features
        /// </summary>
        private const string XML_ELEMENT_FEATURES = "Features";

        /// <summary>
        /// Locates the features XML.
        /// </summary>
        /// <returns>return path of configuration file.</returns>
        private string LocateFeaturesXml()
        {
            ILocalizationSupport localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            // The path is the base directory, then the language path, then Configuration.xml. A
            // missing file yields null rather than a path.
            string retVal = AppDomain.CurrentDomain.BaseDirectory;

            retVal = Path.Combine(retVal, localizationSupport.GetLangPath());
            retVal = Path.Combine(retVal, CONFIGURATION_FILE_NAME);

            if (File.Exists(retVal))
            {
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Deserialize XML data source
        /// </summary>
        /// <example>
        /// Simple XML Data
        /// <![CDATA[
        /// <Features>
        ///     <Gateway>true</Gateway> 
        /// </Features>
        /// ]]>
        /// </example>
        private void FromXmlReader()
        {
            bool flag = false;

            string configurationFile = LocateFeaturesXml();

            MemoryStream stream = new MemoryStream();

            try
            {
                    // Parsing happens only when Aes.DecryptFile reports success; the decrypted XML
                    // it produces is read from the memory stream.
                    if (stream != null && MiteVel.Utilities.KeyUtilities.Aes.DecryptFile(configurationFile, ref stream))
                    {
                        StreamReader reader = new StreamReader(stream);
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.IgnoreComments = true;
                        settings.IgnoreWhitespace = true;

                        if (reader != null)
                        {
                            XmlReader xmlRead = XmlReader.Create(reader);
                    
                            // ReadInnerXml below already moves the reader past the element it
                            // read, so advanced skips the next Read. Calling Read again would skip
                            // the sibling element that follows.
                            bool advanced = false;
                            while (advanced || xmlRead.Read())
                            {
                                advanced = false;
                                // Only children of the first Features element are collected; its
                                // end tag breaks out of the loop.
                                if ((xmlRead.NodeType == XmlNodeType.Element) && (xmlRead.Name == XML_ELEMENT_FEATURES))
                                {
                                    flag = true;
                                    continue;
                                }

                                if ((xmlRead.NodeType == XmlNodeType.EndElement) && (xmlRead.Name == XML_ELEMENT_FEATURES))
                                {
                                    flag = false;
                                    break;
                                }

                                if (flag && (xmlRead.NodeType == XmlNodeType.Element))
                                {
                                    string key = xmlRead.Name;
                                    // Example: <Gateway>TRUE</Gateway> stores Gateway = true,
                                    // <Gateway>yes</Gateway> stores false, and <Gateway/> stores
                                    // nothing. Nested markup arrives as raw inner XML and so
                                    // counts as false.
                                    string innerText = xmlRead.ReadInnerXml();
                                    advanced = true;
                                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(innerText))
                                    {
                                        if (innerText.ToLowerInvariant() == "true")
                                        {
                                            // Dictionary.Add throws on a repeated element name;
                                            // the outer catch then ends parsing, keeping the
                                            // entries added before it.
                                            _settings.Add(key, true);
                                        }
                                        else
                                        {
                                            _settings.Add(key, false);
                                        }
                                    }
                                }
                            }   //ReadXml

                        }

                        reader.Close();
                    }
            }
            catch
            {
                //Nothing to do
            }
            finally
            {
                // Runs on every path, including a failed decrypt.
                stream.Dispose();
                stream = null;
            }

        }

        /// <summary>
        /// This API is used to check if the environment contains a certain functionality.
        /// </summary>        
        /// <param name="configName"> A configuration feature name </param>
        /// <returns> True if <paramref name="configName"/> exists </returns>
        public bool IsFeatureAvailable(string configName)
        {
            string name = configName;

            // _settings is never null, so its count decides whether to load. A file that produced
            // no entries is decrypted and parsed again on every call.
            if (_settings == null || _settings.Count <= 0)
            {
                FromXmlReader();
            }

            if (!_settings.ContainsKey(name))
            {
                return false;
            }

            return _settings[name];
        }

        /// <summary>
        /// Lookup table of the user configurable settings
        /// </summary>
        private static readonly Dictionary<string, bool> _settings = new Dictionary<string, bool>();
    }
}
