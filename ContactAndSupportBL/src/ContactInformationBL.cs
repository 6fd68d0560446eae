/*
 * Implements the shared IContactAndSupport service. GetContactInformation returns the ContactsInfo
 * singleton's items, then merges files from ContactAssets\Temp into ContactAssets and signals the
 * update manager's handle. ExecuteContactAction dispatches on substrings of the contact's LinkUrl.
 * Transfer-tool paths go to the high-privilege agent through a decrypted batch file. exe, mailto
 * and lnk links go to Process.Start. Manual HTML is published over pub/sub, and everything else
 * goes to the browser. A failed mailto launch shows a localized task dialog. When the contact asks
 * for it, a metrics entry is written whether or not the launch succeeded.
 */
using System;
using System.IO;
using System.Diagnostics;

using Microsoft.WindowsAPICodePack.Dialogs;

using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using WelbeLio.Metrics;

using WelbeLio.HighPrivilegeCommonFunc;

using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;



namespace ContactAndSupportBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IContactAndSupport))]

    public class ContactInformationBL : IContactAndSupport
    {
        #region Const Values

        private const string CHECKBOX_REG_KEY = "IntelligentURL";

        private const string STRING_MAIL_TO = "mailto:";
        private const string STRING_VTS_EXE = "PELVOVANTransfer.exe";
        private const string STRING_HTTP = "http";
        /// <summary>
        /// These are matched with case-sensitive Contains, not suffix or prefix tests. For example,
        /// any URL with "exe" anywhere in it goes to Process.Start, while ".EXE" does not match.
        /// </summary>
        private const string STRING_EXE = "exe";
        private const string STRING_LNK = "lnk";

        #endregion

        #region imports

        /// <summary>
        /// AllowDefault leaves these fields null when no matching export exists, and
        /// AllowRecomposition lets the container replace them later.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        // Highprivilege CommonFunc agent
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _commonFuncAgent;

        // Localization Service
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        #endregion

        #region variables

        //BuGFixID 27617
        private ContactsInfo contactInfoInst;

        #endregion

        #region Constructor

        public ContactInformationBL()
        {
            // Keeps a reference to the ContactsInfo singleton for every GetContactInformation
            // call.
            contactInfoInst = ContactsInfo.Instance;            
        }

        #endregion

        #region IContactAndSupport Members

        /// <summary>
        /// To Get the contact and support information from Content folder in Program data
        /// </summary>
        public ContactInformation GetContactInformation()
        {
            ContactInformation contactInformation = new ContactInformation();
            UpdateContactManager updatemanager = new UpdateContactManager();
            // Items are read before the temp folder is merged below.
            contactInformation = contactInfoInst.GetContactItems();

            #region updateContactInfo

            // Both paths are appended directly to VCProgramDataPath, so that value must already
            // end with a separator.
            string tempfile = MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + "ContactAssets\\Temp\\";
            string contactfile = MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + "ContactAssets\\";
           
            // Copies the top-level files from Temp into ContactAssets, then deletes the Temp
            // folder.
            CopyFolder(tempfile, contactfile);
           
            if (updatemanager.EventHandleNet != null)
            {
                // Signals the same EventHandleNet member that the -UPDATECONTACT command-line path
                // waits on before downloading.
                updatemanager.EventHandleNet.Set();
            }
            #endregion
            return contactInformation;
        }

        /// <summary>
        /// To Execute the selected contact and support action
        /// </summary>
        public bool ExecuteContactAction(Contact contact)
        {
            bool flag = false;

            try
            {
                #region VTS Special Condition
                if (contact.LinkUrl.Contains(STRING_VTS_EXE))
                {
                    string applicationPath = contact.LinkUrl;
                    if (!string.IsNullOrEmpty(applicationPath))
                    {
                        // Working directory is everything before the last backslash. For example,
                        // "C:\A\B\PELVOVANTransfer.exe" gives "C:\A\B". A path with no backslash
                        // makes Substring throw, and the catch returns false.
                        string workingDirectory = applicationPath.Substring(0, applicationPath.LastIndexOf("\\"));
                        // The quoted path is passed as an argument to the batch file rather than
                        // run directly.
                        string arguments = "\"" + applicationPath + "\"";

                        //BugFix 24395 PELVOVAN Transfer
                        if (_commonFuncAgent != null)
                        {
                            FileSecurityManager fsManager = new FileSecurityManager();
                            string decryptFilePath = fsManager.GetDecryptFilePath(MiteVel.Utilities.VCUtilities.VCPathManager.LaunchProcessBatPath);

                            // Runs only when the agent import is present. The batch file path
                            // comes from FileSecurityManager's decrypted copy.
                            _commonFuncAgent.CreateProcessInConsoleSession(decryptFilePath, arguments, workingDirectory, true);
                        }
                        // Set even when the agent is absent, so a missing agent still reports
                        // success.
                        flag = true;
                    }
                    
                }

                #endregion

                else if ( contact.LinkUrl.Contains(STRING_EXE) || contact.LinkUrl.Contains(STRING_MAIL_TO) || contact.LinkUrl.Contains(STRING_LNK))
                {
                    // Process.Start with a single string goes through the shell, so a mailto: link
                    // opens the registered mail handler and a .lnk resolves its shortcut.
                    System.Diagnostics.Process.Start(contact.LinkUrl);
                }
                else
                {
                    bool checkForManual = false;
                    // A manual item flagged for HTML is published instead of opened. Any other
                    // link falls through to the browser.
                    checkForManual = LaunchPELVOVANManualHtml(contact);
                    if(!checkForManual)
                        _launchBrowser.LaunchBrowser(contact.LinkUrl);
                }

                #region flag log
                // Reached only when no step above threw. The catch block leaves or sets flag
                // false.
                flag = true;
                #endregion
            }
            catch
            {
                //MailTo: Exception for Link that has empty email id
                if (contact.LinkUrl.Contains(STRING_MAIL_TO))
                {
                    // Failures on non-mailto links fall through silently with flag false. Only
                    // mailto failures get a dialog.
                    _taskDialog = new TaskDialog();

                    // Drops the first seven characters, the length of "mailto:". For example,
                    // "mailto:a@b" gives "a@b", and a bare "mailto:" gives an empty address in the
                    // message.
                    string emailid = contact.LinkUrl.Substring(7);

                    TaskDialogButton btnOk = new TaskDialogButton("btnOk", GetStringResource("06.30_button_1")/*"Ok"*/);
                    // The OK button closes the dialog through btnOk_click, which uses the
                    // _taskDialog field.
                    btnOk.Click += new System.EventHandler(btnOk_click);

                    _taskDialog.Controls.Add(btnOk);

                    // Owns the dialog with the WPF main window, so this needs Application.Current
                    // and its MainWindow to exist.
                    _taskDialog.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                    _taskDialog.InstructionText = String.Empty;
                    _taskDialog.Caption = GetStringResource("06.30_Logo_1"); //"Contact and support
                    _taskDialog.Text = GetStringResource("06.30_Message_1") + emailid;
                    _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
                    _taskDialog.Show();
                    flag = false;
                }
            }

            // Logged after the try/catch, so failed launches are counted too.
            if (contact.LogToMetrics)
            {

                // We should track note launches and clicks the same way.
                if (contact.LinkUrl.Contains(STRING_EXE))
                {
                    MetricsController.LogItem("Support", contact.LinkUrl, "Launch", null, new string[0]);
                }
                else
                {
                    MetricsController.LogItem("Support", contact.LinkUrl, "Click", null, new string[0]);
                }
            }

            return flag;
        }

        /// <summary>
        /// Returns true only for a Manual item whose HtmlValidate equals "TRUE" ignoring case. For
        /// example, "True" qualifies, while "yes" or null does not.
        /// </summary>
        private bool LaunchPELVOVANManualHtml(Contact contact)
        {
            bool flag = false;

            if ((contact.ContactId == ContactId.Manual) &&
                (!string.IsNullOrEmpty(contact.HtmlValidate) &&
                (contact.HtmlValidate.ToUpperInvariant().Equals("TRUE"))))
            {
                flag = true;
                PublishContactViewToLoadHtml(contact);
            }

            return flag;
        }

        //BugFixID 26841
        private void PublishContactViewToLoadHtml(Contact contact)
        {
            // Carries the link as the HTML file path, with "-openmanualhtml" as the event target
            // for subscribers.
            OpenManualXME manualXME = new OpenManualXME()
            {
                HtmlFilePath = contact.LinkUrl,
                EventTarget = "-openmanualhtml"
            };

            // Only publishes the message. Opening the file is left to whatever subscribes to
            // OpenManualXME.
            CrossModuleCommunication<OpenManualXME>.Publish(manualXME);
        }

        #endregion

        #region private

        /// <summary>
        /// Kept as a field so the OK button handler can close it. Each mailto failure replaces it
        /// with a new dialog.
        /// </summary>
        private Microsoft.WindowsAPICodePack.Dialogs.TaskDialog _taskDialog;

        private void btnOk_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
                _taskDialog.Close(TaskDialogResult.Ok);
        }

        /// <summary>
        /// Falls back to the service locator when the MEF import left the service null. Strings are
        /// looked up under the "ContactAndSupportBL" resource name.
        /// </summary>
        private string GetStringResource(string key)
        {
            if (_localizationService == null)
            {
                _localizationService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            object res = (string)_localizationService.GetLocalizedResource("ContactAndSupportBL", key);

            return res.ToString();
        }

        // BugFixID 27617 
        private void CopyFolder(String sourceDirName, String destDirName)
        {
            // Appends a trailing backslash when missing, because file names are later concatenated
            // directly onto both paths.
            if (sourceDirName.Substring(sourceDirName.Length - 1) != "\\")
                sourceDirName = sourceDirName + "\\";

            if (destDirName.Substring(destDirName.Length - 1) != "\\")
                destDirName = destDirName + "\\";


            if (Directory.Exists(sourceDirName))
            {
                if (!Directory.Exists(destDirName))
                {
                    try
                    {
                        Directory.CreateDirectory(destDirName);
                    }
                    catch
                    {
                        // If the destination cannot be created, the method returns before the
                        // delete step, so the temp files survive for a later call.
                        return;
                    }
                }

                // Only top-level files are copied, and existing files are overwritten.
                // Subdirectories are not copied.
                String[] files = Directory.GetFiles(sourceDirName);
                foreach (String file in files)
                {
                    try
                    {
                        // A file that fails to copy is skipped. It is still removed when the
                        // source folder is deleted below.
                        File.Copy(file, destDirName + Path.GetFileName(file), true);
                    }
                    catch
                    {
                    }
                }

            }

            if (Directory.Exists(sourceDirName))
            {
                try
                {
                    // Recursive delete of the source, including any subdirectories that were not
                    // copied. Errors are ignored, so a locked folder stays for the next call.
                    Directory.Delete(sourceDirName, true);
                }
                catch
                {
                }
            }
            
        }

        #endregion


    }
}
