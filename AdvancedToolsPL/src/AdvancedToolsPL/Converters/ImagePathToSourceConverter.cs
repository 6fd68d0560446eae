/*
 * Resolves an image reference from a binding into a file path: an existing path is used as is,
 * otherwise the name is looked up in a DiagnosticsAssets folder under the user profile, falling
 * back to DefaultDiag.png there. That profile folder is computed and created once, when the static
 * fields initialize.
 */
using System;
using System.Windows.Data;
using System.IO;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace AdvancedToolsPL.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ImagePathToSourceConverter : IValueConverter
    {
        /// <summary>
        /// FilePath is configured as VAIO Care ProgramFile path
        /// and ProgramData path
        /// </summary>
        static string _VCProgramFilesPath = AppDomain.CurrentDomain.BaseDirectory.ToString()
            + "DiagnosticsAssets\\";

        /// <summary>
        /// Runs during static initialization, so the first use of this converter may create the
        /// folder on disk.
        /// </summary>
        static string _VCProgramDataPath = GetUserDatapath();

        static string _diagXmlFilePath = _VCProgramDataPath;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null, empty or non-string value leaves this empty, and the empty string is
            // returned.
            string imgPath = string.Empty;
            string linkPath = value as string;
            //if the value is not empty
            if (!string.IsNullOrEmpty(linkPath))
            {
                //First, let program find the local value
                if (File.Exists(linkPath))
                {
                    imgPath = linkPath;
                }//Then find the file bin with program
                else
                {
                    imgPath = _diagXmlFilePath + linkPath;
                    if (!string.IsNullOrEmpty(imgPath) && !File.Exists(imgPath))
                    {
                        // The fallback name is returned without checking that the default file
                        // exists.
                        imgPath = _diagXmlFilePath + "DefaultDiag.png";
                    }
                }
            }
            return imgPath;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any exception is swallowed. If the profile lookup fails, the result stays empty and
        /// Convert then combines names with an empty prefix. If only directory creation fails, the
        /// built path is still returned.
        /// </summary>
        public static string GetUserDatapath()
        {
            string _VCProgramDataPath = string.Empty;
            string userPath = string.Empty;
            try
            {
                KnownPathManager _mgr = new KnownPathManager();
                userPath = _mgr.GetKnownPath(KnownPathManager.PathEnum.Profile);
                ///* Check if main Vaio Care data folders exist
                _VCProgramDataPath = userPath + "\\Sony Corporation\\VAIO Care\\DiagnosticsAssets\\";
                if (!Directory.Exists(_VCProgramDataPath))
                {
                    Directory.CreateDirectory(_VCProgramDataPath);
                }
            }
            catch
            { }
            return _VCProgramDataPath;
        }
    }
}
