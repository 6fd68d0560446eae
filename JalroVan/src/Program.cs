/*
 * Checks the digital signatures of PELVOVANTmToolkit.dll and GalveVik.dll in the application's
 * base folder and quits with exit code 0 if either fails; otherwise it hands the command-line
 * arguments to JalroVanBootstrapper and runs it.
 */
using System;
using System.Windows.Forms;
namespace JalroVan
{
    using GalveVik;    
    using GarleTix.Utilities;
    using System.IO;
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Both libraries are checked before the bootstrapper is created and run.
            string pelvovanTmToolkitFile = Path.Combine(baseFolder, "PELVOVANTmToolkit.dll");
            if (!ExtractHelper.VerifyDigitalSignature(pelvovanTmToolkitFile))
            {
                Environment.Exit(0);
                return;
            }

            string galveVikFile = Path.Combine(baseFolder, "GalveVik.dll");
            if (!ExtractHelper.VerifyDigitalSignature(galveVikFile))
            {
                Environment.Exit(0);
                return;
            }

            var bootstrapper = new JalroVanBootstrapper(args);
            bootstrapper.Run();
        }
    }
}
