/*
 * Supplies three support URLs (website, troubleshooting, support-by-product) read from a COM
 * component created by class ID, and opens them through the imported ILaunchBrowser. Each property
 * getter triggers FetchPelvovanUpdateURLs while its field still equals DEFAULT_URL. The fetch runs
 * under a lock and does its work only while _isChecked is false. ResetURLandCheckValues restores
 * the fields and clears _isChecked so the next getter read fetches again. The Launch methods read
 * the fields directly and never fetch, so they open nothing until some getter has populated a URL.
 */
using System;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.APIs;
using System.Runtime.InteropServices;
using WelbeLio.Plugins;
using System.Reflection;
using UpdateCheckAPI;
using ContactAndSupportAPI;


using System.ComponentModel.Composition;

namespace ContactAndSupportBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IContactAndSupportPelvovanUpdateLinks))]
    public class ContactAndSupportPelvovanUpdateLinks : IContactAndSupportPelvovanUpdateLinks
    {

        #region Variables

        // Default URL address string to start with
        private const string DEFAULT_URL = "";

        // Hold the URLs
        private string _supportWebsiteURL;
        private string _supportByProductURL;
        private string _troubleshootingURL;
        /// <summary>
        /// Set once a fetch reaches a conclusion: success, update app disabled, component missing,
        /// or any exception. The no-internet path leaves it false so a later getter read retries.
        /// </summary>
        private bool _isChecked;

        // Get an instance of the ILaunchBrowser from the PluginService
        [Import(typeof(ILaunchBrowser))]
        private ILaunchBrowser _browserLauncher;

        /// <summary>
        /// Serialises FetchPelvovanUpdateURLs. ResetURLandCheckValues writes the same fields
        /// without taking it.
        /// </summary>
        private object _synchObject = new object();

        #endregion

        #region Methods

        /// <summary>
        /// All three URLs start at the marker, so the first read of any property performs a fetch.
        /// </summary>
        public ContactAndSupportPelvovanUpdateLinks()
        {
            _supportWebsiteURL = DEFAULT_URL;
            _supportByProductURL = DEFAULT_URL;
            _troubleshootingURL = DEFAULT_URL;
        }

        /// <summary>
        /// The launcher import may be absent, hence the null check. The field is read rather than
        /// the property, so no fetch happens here.
        /// </summary>
        public void LaunchSupportByProduct()
        {
            // Launch the "Power" button support web site.
            if ((null != _browserLauncher) && (_browserLauncher.IsConnectionAllowed(true, true)))
            {
                // Also skips the launch while the URL is still the unfetched marker.
                if (!String.IsNullOrEmpty(_supportByProductURL))
                {
                    _browserLauncher.LaunchBrowser(_supportByProductURL);
                }
            }
        }

        public void LaunchSupportWebsite()
        {
            // Launch the "Help" button support web site
            if ((null != _browserLauncher) && (_browserLauncher.IsConnectionAllowed(true, true)))
            {
                if (!String.IsNullOrEmpty(_supportWebsiteURL))
                {
                    _browserLauncher.LaunchBrowser(_supportWebsiteURL);
                }
            }
        }

        public void LaunchTroubleshootingWebsite()
        {
            // Launch the "Warning" button support web site
            if ((null != _browserLauncher) && (_browserLauncher.IsConnectionAllowed(true, true)))
            {
                if (!String.IsNullOrEmpty(_troubleshootingURL))
                {
                    _browserLauncher.LaunchBrowser(_troubleshootingURL);
                }
            }
        }

        #endregion

        #region Properties

        #region IContactAndSupportPelvovanUpdateLinks Members

        /// <summary>
        /// Returns whatever the field holds after the optional fetch. Without internet the fetch
        /// returns early, so the getter returns the marker and the next read tries again.
        /// </summary>
        public string SupportWebsiteURL
        {
            get
            {
                if (_supportWebsiteURL == DEFAULT_URL)
                {
                    FetchPelvovanUpdateURLs();
                }

                return _supportWebsiteURL;
            }
        }

        public string SupportByProductURL
        {
            get 
            { 
                if(_supportByProductURL == DEFAULT_URL)
                {
                    FetchPelvovanUpdateURLs();
                }

                return _supportByProductURL; 
            }
        }

        public string TroubleshootingURL
        {
            get 
            { 
                if(_troubleshootingURL == DEFAULT_URL)
                {
                    FetchPelvovanUpdateURLs();
                }
                return _troubleshootingURL; 

            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetch sequence under the lock: exit if already checked or offline, check that the update
        /// app is enabled, create the COM object by class ID, and call GetSupportWebSiteURL
        /// late-bound. If any URL comes back empty, it calls CheckForSoftwareUpdates and queries
        /// once more. The finally block releases the COM object on every path after creation.
        /// </summary>
        private void FetchPelvovanUpdateURLs()
        {
            lock (_synchObject)
            {
                // Callers that were blocked on the lock return here once an earlier fetch has
                // concluded.
                if (_isChecked)
                {
                    return;
                }

                // Test for internet connection
                if (UpdateCheckAPI.CUpdateEnvironmentCheck.IsInternetAvailable() == false)
                {
                    // _isChecked stays false here, so connectivity is rechecked on each later
                    // getter call.
                    return;
                }

                object pelvovanUpdateEngine = null;
                try
                {
                    // If version of pelvovan Update is not compatible, just return
                    if (PELVOVANUpdateCheckMgr.LaunchPELVOVANUpdateAppIsEnbale() == false)
                    {
                        // A disabled or incompatible update app is recorded as checked, so the
                        // fields keep the marker and no further fetch is attempted.
                        _isChecked = true;
                        return;
                    }


                    // Get type from PELVOVAN Update
                    Guid VUAppClass = new Guid("FF400668-95B6-41CA-922E-125E5482B0B7");
                    // If the class cannot be created, CreateInstance throws; the COMException
                    // handler then records the attempt as checked.
                    Type VUType = Type.GetTypeFromCLSID(VUAppClass);
                    if (null != VUType)
                    {
                        // This object is released in the finally block, including on the early
                        // returns that follow creation.
                        pelvovanUpdateEngine = Activator.CreateInstance(VUType);
                        if (pelvovanUpdateEngine == null)
                        {
                            // PELVOVAN Update Class may not exist, because PELVOVAN Update is not installed yet
                            _isChecked = true;
                            return;
                        }
                    }
                    else
                    {
                        // PELVOVAN Update Class may not exist, because PELVOVAN Update is not installed yet
                        _isChecked = true;
                        return;
                    }


                    // BUGFix 25704-08: Always populate to make sure website URL is updated properly.
                    object[] paramsGetSupportWebSiteURL = new object[]{string.Empty,
                                                                       string.Empty,
                                                                       string.Empty,
                                                                      };

                    // mark the by-reference parameters of the method invoked
                    ParameterModifier[] modifiersGetSupportWebSiteURL = new ParameterModifier[1];                    
                    // One modifier with three entries, one per argument, each marked by-reference.
                    // Without them the returned strings would not be copied back into the array.
                    modifiersGetSupportWebSiteURL[0] = new ParameterModifier(3);
                    modifiersGetSupportWebSiteURL[0][0] = true;     // website,                      
                    modifiersGetSupportWebSiteURL[0][1] = true;     // TroubleShooting,
                    modifiersGetSupportWebSiteURL[0][2] = true;     // SupportByProduct

                    // invoke the GetSupportWebSiteURL Method in PELVOVAN Update
                    VUType.InvokeMember("GetSupportWebSiteURL", // Method name
                                                            BindingFlags.InvokeMethod,
                                                            null,
                                                            pelvovanUpdateEngine,
                                                            paramsGetSupportWebSiteURL,     // params to be passed
                                                            modifiersGetSupportWebSiteURL,  // param modifiers 
                                                            null,
                                                            null);

                    // Read back by position. Slot 1 is troubleshooting and slot 2 is
                    // support-by-product, which differs from the field declaration order. A
                    // non-string result makes the cast throw, which the general handler catches.
                    _supportWebsiteURL = (string)paramsGetSupportWebSiteURL[0];
                    _troubleshootingURL = (string)paramsGetSupportWebSiteURL[1];
                    _supportByProductURL = (string)paramsGetSupportWebSiteURL[2];
                    // Marked checked before the retry branch, so an exception during the retry
                    // still leaves the first results in place.
                    _isChecked = true;

                    // The update check and second query run only if at least one of the three URLs
                    // is null or empty.
                    if ((string.IsNullOrEmpty(_supportWebsiteURL)) ||
                        (string.IsNullOrEmpty(_troubleshootingURL)) ||
                        (string.IsNullOrEmpty(_supportByProductURL)))
                    {
                        // Six arguments: two false flags and a zero check type are inputs,
                        // followed by three URL slots. Indexes 2 to 5 are marked by-reference
                        // below, so checkType can also be written back.
                        object[] paramsCheckForSoftwareUpdate = new object[]{false,     // suppressUI
                                                                             false,     // autoDownload
                                                                             0,         // checkType
                                                                             string.Empty,
                                                                             string.Empty,
                                                                             string.Empty,
                                                                            };

                        // mark the by-reference parameters of the method invoked
                        ParameterModifier[] modifiersCheckForSoftwareUpdate = new ParameterModifier[1];

                        modifiersCheckForSoftwareUpdate[0] = new ParameterModifier(6);
                        modifiersCheckForSoftwareUpdate[0][2] = true;   // checkType
                        modifiersCheckForSoftwareUpdate[0][3] = true;   // website,                      
                        modifiersCheckForSoftwareUpdate[0][4] = true;   // TroubleShooting,
                        modifiersCheckForSoftwareUpdate[0][5] = true;   // SupportByProduct

                        // invoke the CheckforSoftwareUpdates Method in PELVOVAN Update
                        VUType.InvokeMember("CheckForSoftwareUpdates", // Method name
                                                                BindingFlags.InvokeMethod,
                                                                null,
                                                                pelvovanUpdateEngine,
                                                                paramsCheckForSoftwareUpdate,     // params to be passed
                                                                modifiersCheckForSoftwareUpdate,  // param modifiers 
                                                                null,
                                                                null);


                        // Clears the slots so the second query does not receive the first call's
                        // results as inputs.
                        paramsGetSupportWebSiteURL[0] = string.Empty;
                        paramsGetSupportWebSiteURL[1] = string.Empty;
                        paramsGetSupportWebSiteURL[2] = string.Empty;

                        // The modifier is rebuilt with the same three by-reference flags as the
                        // first query.
                        modifiersGetSupportWebSiteURL[0] = new ParameterModifier(3);
                        modifiersGetSupportWebSiteURL[0][0] = true;     // website,                      
                        modifiersGetSupportWebSiteURL[0][1] = true;     // TroubleShooting,
                        modifiersGetSupportWebSiteURL[0][2] = true;     // SupportByProduct

                        // invoke the GetSupportWebSiteURL Method in PELVOVAN Update
                        VUType.InvokeMember("GetSupportWebSiteURL", // Method name
                                                                BindingFlags.InvokeMethod,
                                                                null,
                                                                pelvovanUpdateEngine,
                                                                paramsGetSupportWebSiteURL,     // params to be passed
                                                                modifiersGetSupportWebSiteURL,  // param modifiers 
                                                                null,
                                                                null);

                        // Overwrites all three fields, even ones the first call had filled. Empty
                        // values stay empty, and later getter reads return at once because
                        // _isChecked is true.
                        _supportWebsiteURL = (string)paramsGetSupportWebSiteURL[0];
                        _troubleshootingURL = (string)paramsGetSupportWebSiteURL[1];
                        _supportByProductURL = (string)paramsGetSupportWebSiteURL[2];
                        _isChecked = true;
                    }
                }
                catch (COMException)
                {
                    // If PELVOVAN Update is not registered it probably wasn't installed properly, so just return
                    _isChecked = true;
                    return;

                }
                catch (Exception)
                {
                    // Any other failure, such as a bad cast, also ends fetching. The fields keep
                    // whatever was assigned before the failure.
                    _isChecked = true;
                    return;

                }
                finally
                {
                    // Null on the paths that return before creation, so those skip the release.
                    if (null != pelvovanUpdateEngine)
                    {
                        Marshal.ReleaseComObject(pelvovanUpdateEngine);
                    }
                }
            }
        }
    
        /// <summary>
        /// Restores the marker in all three fields and clears _isChecked, so the next getter read
        /// performs a fresh fetch. The module initializer calls this at UI startup.
        /// </summary>
        public void ResetURLandCheckValues()
        {
            _supportWebsiteURL = DEFAULT_URL;
            _troubleshootingURL = DEFAULT_URL;
            _supportByProductURL = DEFAULT_URL;
            _isChecked = false;
        }

        #endregion

        #endregion
    }
}
