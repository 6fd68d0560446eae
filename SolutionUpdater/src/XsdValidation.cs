/*
 * Validates an XML file against an XSD through a validating XmlReader. IsValid starts from whether
 * both files exist, then reads the whole document. A static flag shared with the event handler is
 * cleared on any validation error. Attaching the handler turns validation errors into events
 * rather than exceptions, and other exceptions still yield false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Solution.Updater
{
    public class XsdValidation
    {
        private static bool _isValid;

        public static bool IsValid(string xmlFile, string xsdFile)
        {
            _isValid = false;

            try
            {
                _isValid = (!String.IsNullOrEmpty(xmlFile) && !String.IsNullOrEmpty(xsdFile) && File.Exists(xmlFile) && File.Exists(xsdFile));

                if (_isValid)
                {
                    var settings = new XmlReaderSettings();

                    settings.Schemas.Add(null, xsdFile);
                    settings.ValidationType = ValidationType.Schema;

                    settings.ValidationEventHandler += XsdSettingsValidationEventHandler;

                    var reader = XmlReader.Create(xmlFile, settings);

                    // Reading to the end of the document is what validates every node. The loop
                    // has no body.
                    do ; while (reader.Read());
                }
            }
            catch
            {
                _isValid = false;
            }

            return _isValid;
        }

        private static void XsdSettingsValidationEventHandler(object sender, ValidationEventArgs e)
        {
            _isValid = false;
        }
    }
  
}
