/*
 * Startup hook for the contact-and-support module, exported through MEF as one shared IModuleInit.
 * Initialize marks the module initialized and subscribes ParseCommandLine to command-line messages
 * on a background dispatch thread. In the UI host process only, it also starts a background thread
 * that resets the cached update-link URLs and then sleeps. ParseCommandLine handles two switches.
 * -UPDATECONTACT runs the contact XML check, wait, download and update sequence. -VAIOMANUAL hands
 * the manual contact item to the shared IContactAndSupport service. The links object is looked up
 * lazily from the application service locator rather than imported.
 */
using System;
using System.Threading;
using UpdateCheckAPI;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using ContactAndSupportAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;

using System.ComponentModel.Composition;
using System.Windows;

namespace ContactAndSupportBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ContactAndSupportModuleInit : IModuleInit
    {
        #region Localization Service

        [Import]
        private ILocalizationService _localizationService;

        #endregion

        #region Pelvovan Update Links
        // Get an instance of IContactAndSupportPelvovanUpdateLinks from the Service Locator
        private IContactAndSupportPelvovanUpdateLinks _vuLinks;
        /// <summary>
        /// Resolved on first access and cached. A null result is not cached, so the lookup repeats
        /// on the next access.
        /// </summary>
        private IContactAndSupportPelvovanUpdateLinks VuLinks { get { if (null == _vuLinks) { _vuLinks = AppCore.ApplicationService.GetInstanceOf<IContactAndSupportPelvovanUpdateLinks>(); } return _vuLinks; } }

        #endregion

        #region Properties

        #region IModuleInit Members

        /// <summary>
        /// Set at the very start of Initialize, before the subscription and the thread exist.
        /// </summary>
        public bool IsInitialized { get; set; }

        #endregion

        #endregion

        #region Methods

        #region IModuleInit Members

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            // Every published CommandLineParametersXME is delivered to ParseCommandLine on a
            // background dispatch thread, not the UI thread.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.Background);

            // Only process in UI mode.
            if (AppCore.HostProcess == VCHostProcess.UI )
            {
                // A background thread, so it does not keep the process alive at shutdown.
                Thread am = new Thread(AddPelvovanUpdateMenuLinks);
                am.IsBackground = true;
                am.Name = "Contact and Support VU Links thread";
                am.Priority = ThreadPriority.Normal;
                am.Start();
            }
        }

         /// <summary>
         /// The loop runs exactly twice. The first pass sets isFirstCycle, clears the cached URLs
         /// and _isChecked on the links object, then sleeps. On the second pass isFirstCycle is
         /// true, so the else branch ends the loop. uIsInFocus is never changed, so it does not
         /// affect the outcome.
         /// </summary>
         private void AddPelvovanUpdateMenuLinks()
        {
            bool uIsInFocus = false;
            bool readyToClose = false;
            bool isFirstCycle = false;
            while (false == readyToClose)
            {
                if (false == uIsInFocus && false == isFirstCycle)
                {
                    // We wait before doing anything, so the plugin fully loads.
                    isFirstCycle = true;
                    VuLinks.ResetURLandCheckValues();
                    // Blocks only this worker thread for 7.5 seconds before it exits.
                    Thread.Sleep(7500);
                }
                else
                {
                    readyToClose = true;
                }
            }
        }

         /// <summary>
         /// These wrappers forward to the shared links object. It opens a browser only if a
         /// launcher was imported, the connection is allowed and the cached URL is non-empty.
         /// </summary>
         private void LaunchSupportWebsite()
         {
             VuLinks.LaunchSupportWebsite();
         }

         private void LaunchSupportByProduct()
         {
             VuLinks.LaunchSupportByProduct();
         }

         private void LaunchTroubleshooting()
         {
             VuLinks.LaunchTroubleshootingWebsite();
         }

        /// <summary>
        /// Each argument is upper-cased with the invariant culture before matching, so
        /// "-updatecontact" and "-UpdateContact" both hit the first case.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string arg = xme.CommandLineParameters[i];
                switch (arg.ToUpperInvariant())
                {
                    case "-UPDATECONTACT":
                        {
                            if (AppCore.HostProcess == VCHostProcess.UI)
                            {
                                // Blanks the consumed argument in the shared array before doing
                                // the work, so the entry reads as handled.
                                xme.CommandLineParameters[i] = String.Empty;
                                UpdateContactManager updatemanager = new UpdateContactManager();
                                // Each step gates the next: check for new XML, wait on the
                                // manager's handle, download, then update the local file. WaitOne
                                // has no timeout, so this background handler blocks until the
                                // handle is signalled; ContactInformationBL.GetContactInformation
                                // sets that handle after copying the temp contact folder.
                                if (updatemanager.CheckNewContactXml())
                                {
                                    if (updatemanager.EventHandleNet != null)
                                    {
                                        if (updatemanager.EventHandleNet.WaitOne())
                                        {
                                            if (updatemanager.DownlaodContactXml())
                                            {
                                                updatemanager.UpdateLoaclXml();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case "-VAIOMANUAL":
                        {
                            // UI only: opens the MyPELVOVAN manual item as the Help menu's manual item does.
                            if (AppCore.HostProcess == VCHostProcess.UI)
                            {
                                xme.CommandLineParameters[i] = String.Empty;
                                // Picks the first item in the MyPELVOVAN array whose ContactId is
                                // Manual. Array.Find yields null when none matches, which the next
                                // check handles.
                                Contact manual = Array.Find(ContactsInfo.Instance.GetContactItems().MyPELVOVAN, c => c.ContactId == ContactId.Manual);
                                if (manual != null)
                                {
                                    // Goes through the IContactAndSupport service, so the item is
                                    // dispatched by its link the same way as any other contact
                                    // click.
                                    AppCore.ApplicationService.GetInstanceOf<IContactAndSupport>().ExecuteContactAction(manual);
                                }
                            }
                        }
                        break;

                }
            }

        }

        #endregion       

        #endregion
    }
}
