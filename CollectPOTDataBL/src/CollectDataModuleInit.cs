/*
 * Turns two command-line switches, matched without regard to case, into work that runs only in the
 * service host. One starts a background pass that gathers power-on time data from the system event
 * log into an XML file. The other logs that file's saved records as metrics items and then deletes
 * the file. Initialize must run first, since it registers the handler that scans each message's
 * parameters.
 */
using System;
using System.ComponentModel.Composition;
using System.Management;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.Metrics;
using WelbeLio.APIs;
using System.Runtime.CompilerServices;

namespace CollectPOTDataBL
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof ( IModuleInit ) )]
    public class CollectDataModuleInit:IModuleInit
    {
        public void Initialize()
        {
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(GetCollectData, DispatchThread.Background); 
        }

        public void ConfigureLocalization()
        {
           
        }

        public bool IsInitialized { get; set; }

        private void GetCollectData(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++ )
            {
                string str = xme.CommandLineParameters[i];
                switch (str.ToLowerInvariant())
                {
                    // Get Collect Data Function 
                    case "-getcollectdata":
                        if (AppCore.HostProcess != VCHostProcess.Service)
                        {
                            continue;
                        }
                        // Blanking the entry marks the switch as consumed in the shared array. The
                        // collection thread is not awaited, so a repeated switch starts one thread
                        // per occurrence.
                        xme.CommandLineParameters[i] = string.Empty;
                        POTCollection oPOTCollection = new POTCollection();
                        oPOTCollection.StartThreadForPOT();
                        break;
                    // Log collected data as metrics items
                    case "-uploaddata":
                        if (AppCore.HostProcess == VCHostProcess.Service)
                        {
                            CollectPOTDataXML oXmlFile = new CollectPOTDataXML();
                            oXmlFile.WriteLogItem();
                            // The file is deleted after logging even when logging stopped early,
                            // because WriteLogItem swallows its errors.
                            oXmlFile.DeleteXmlFile();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

    }
}
