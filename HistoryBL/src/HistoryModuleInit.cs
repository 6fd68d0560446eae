/*
 * Registers the History module and turns command-line switches from another process into history
 * refreshes or removals. Initialize marks the module ready and subscribes ParseCommandLine on the
 * UI thread, so the UpdateHistory calls it makes run there.
 */
using System;
using System.Windows;
using System.ComponentModel.Composition;

using WelbeLio;
using WelbeLio.Plugins;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.App;
using WelbeLio.PubSub;
using HistoryAPI;


namespace HistoryBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class HistoryModuleInit : IModuleInit
    {
        #region IPlugin Members

        public void Initialize()
        {
            this.IsInitialized = true;
            this.IsPublished = false;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);
        }

        public void ConfigureLocalization()
        {
        }

        #endregion

        #region IModuleInit Members

        public bool IsInitialized { get; set; }

        public bool IsPublished { get; set; }

        #endregion

        /// <summary>
        /// Scans every parameter case-insensitively. Values consumed after a switch are still
        /// visited by the loop, but they only act if they equal a switch.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string cmd = xme.CommandLineParameters[i];
                switch (cmd.ToLowerInvariant())
                {
                    // Needs the category number in the next parameter; a non-numeric value parses
                    // to 0. The id stays empty, because OnHistoryChanged reloads by category
                    // alone.
                    case "-historychanged":
                        string type = xme.CommandLineParameters[i + 1];
                        int typeResult = 0;
                        int.TryParse(type, out typeResult);
                        string id = string.Empty;

                        HistoryChangedEventArgs xme2 = new HistoryChangedEventArgs();
                        xme2.Type = (HistoryCategory)typeResult;
                        xme2.Id = id;

                        UpdateHistory updateHistory = AppCore.ApplicationService.GetInstanceOf<UpdateHistory>();
                        updateHistory.OnHistoryChanged(xme2);
                        break;
                    // The id after the category is optional. For -historydelete 3 7 the event
                    // carries category 3 and id "7"; a missing id gives an empty one, which
                    // removes nothing.
                    case "-historydelete":
                        string typeDelete = xme.CommandLineParameters[i + 1];
                        int typeDeleteResult = 0;

                        string idDelete = (i + 2 < xme.CommandLineParameters.Length) ?
                            xme.CommandLineParameters[i + 2] : string.Empty;

                        int.TryParse(typeDelete, out typeDeleteResult);

                        HistoryChangedEventArgs xme3 = new HistoryChangedEventArgs();
                        xme3.Type = (HistoryCategory)typeDeleteResult;
                        xme3.Id = idDelete;

                        UpdateHistory updateHistory_Delete = AppCore.ApplicationService.GetInstanceOf<UpdateHistory>();
                        updateHistory_Delete.DeleteDataFromHistoryCollection(xme3);
                        break;
                }
            }
        }
    }
}
