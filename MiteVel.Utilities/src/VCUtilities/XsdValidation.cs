/*
 * Checks an XML file against an XSD schema once, in the constructor, and exposes the outcome
 * through Result. The whole document is read with a schema-validating XmlReader. Result ends true
 * only if both files exist and reading finishes with no exception and no reported validation
 * event.
 */
using System.Xml.Schema;
using System.Xml;
using System.IO;

namespace MiteVel.Utilities.VCUtilities
{
    public class XsdValidation
    {
        private bool m_success = false;

        public bool Result
        {
            get { return m_success; }
        }

        public XsdValidation(string xmlFile, string xsdFile)
        {
            this.XMLReaderValidate(xmlFile, xsdFile);
        }

        /// <summary>
        /// XMLReaderを使ってXSD検証する
        /// </summary>
        private void XMLReaderValidate(string xmlFile, string xsdFile)
        {
            m_success = false;
            XmlReader reader = null;

            // An empty name or a missing file skips validation entirely, so Result stays false.
            if (string.IsNullOrEmpty(xmlFile) != true && string.IsNullOrEmpty(xsdFile) != true
                && File.Exists(xmlFile) == true && File.Exists(xsdFile) == true)
            {
                try
                {
                    // Set to true before reading; the callback or the catch clears it, so it
                    // survives only a pass with no problems.
                    m_success = true;

                    var schemaS = new XmlSchemaSet();
                    // A null namespace argument makes the set use the schema's own
                    // targetNamespace.
                    schemaS.Add(null, xsdFile);

                    var settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    settings.Schemas = schemaS;
                    settings.ValidationEventHandler += ValidationCallBack;

                    reader = XmlReader.Create(xmlFile, settings);
                    // The empty loop reads every node, which drives the validation. With a handler
                    // attached, schema errors go to ValidationCallBack instead of throwing, while
                    // malformed XML still throws and lands in the catch.
                    do
                    {
                    } while (reader.Read() == true);

                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                catch
                {
                    m_success = false;

                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Any reported event marks the validation as failed; nothing in it resets m_success back
        /// to true.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            m_success = false;
            return;
        }

    }
}
