/*
 * Fetches notification messages from a COM update agent and turns them into MessageDetail objects.
 * GetVUMessages checks internet access, creates the agent by CLSID, and asks it through a
 * late-bound CheckForSoftwareUpdates call for a comma-separated list of notification IDs. It then
 * calls GetNotificationInfo for each ID with the current culture folder and hands each returned
 * XML text to ParseXMLStream. The agent is released in a finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;

namespace MessageBL
{
    public class VUMessageFunction
    {
        #region Variable Declaration
        private const string UPDATE_MODULE_INFO = "UpdateModuleInfo";
        private const string NOTIFICATION_INFO = "NotificationInfo";
        private const string HIGHESTPRIORITY = "highest";
        private const string HIGHPRIORITY = "high";
        #endregion
        /// <summary>
        /// Returns an empty array with no internet or no agent. On a COM or other error it returns
        /// the messages collected so far, so a failure partway through yields a partial list.
        /// </summary>
        public MessageDetail[] GetVUMessages(ref string[] vuMsgIds)
        {
            #region Variable Declaration
            string strAvailableNotification = string.Empty;
            string strNotification = string.Empty;
            List<MessageDetail> liMessageDetail = new List<MessageDetail>();
            object vuLinkVar = null; 
            #endregion

            if (!UpdateCheckAPI.CUpdateEnvironmentCheck.IsInternetAvailable())
            {
                return liMessageDetail.ToArray();
            }

            try
            {
                Guid vuLinkGuid = new Guid("FF400668-95B6-41CA-922E-125E5482B0B7");
                Type vuLinkType = Type.GetTypeFromCLSID(vuLinkGuid);

                if (null != vuLinkType)
                {
                    vuLinkVar = Activator.CreateInstance(vuLinkType);
                    if (null == vuLinkVar)
                    {
                        return liMessageDetail.ToArray();
                    }
                }
                else
                {
                    return liMessageDetail.ToArray();
                }                               

                //Get Available Notification Information
                strAvailableNotification = GetAvailableNotification(vuLinkVar, vuLinkType);
                //Get Notification Detail Information
                string[] tmpArray = strAvailableNotification.Split(new Char[]{','});
                // Set before details are fetched, so the caller gets every listed ID even when
                // some details are empty or a later call throws. An empty list string splits into
                // one empty ID, which is still stored and still queried.
                vuMsgIds = tmpArray;
                
                for (int j = 0; j < tmpArray.Length; j++)
                {
                    strNotification = GetDetailNotification(vuLinkVar, vuLinkType,  tmpArray[j]);
                    // IDs whose detail comes back empty produce no MessageDetail, so the returned
                    // array can be shorter than vuMsgIds.
                    if (!string.IsNullOrEmpty(strNotification))
                    {
                        MessageDetail messageDetail =  new MessageDetail();
                        messageDetail.VUMsgId = tmpArray[j]; //保存VU的消息ID
                        ParseXMLStream(NOTIFICATION_INFO,strNotification, ref messageDetail);
                        liMessageDetail.Add(messageDetail);
                    }
                }                
            }
            catch (COMException)
            {
                return liMessageDetail.ToArray();
            }
            catch (Exception)
            {
                return liMessageDetail.ToArray();
            }
            finally
            {
                if (vuLinkVar != null)
                {
                    Marshal.ReleaseComObject(vuLinkVar);
                    vuLinkVar = null;
                }
            }

            return liMessageDetail.ToArray();
        }

        public void ParseXMLStream(string rootNodeName, string strDataFlow, ref MessageDetail messageDetail)
        {
            XMLWrapper entryXml = new XMLWrapper();
            if (entryXml.LoadXml(strDataFlow))
            {
                if (entryXml != null)
                {
                    string strMsgContent = entryXml.GetChildContent("Name");
                    string strMsgSummary = entryXml.GetChildContent("Summary");
                    string strMsgPriority = entryXml.GetChildContent("Priority");
                    string strMsgReleaseDate = entryXml.GetChildContent("ReleaseDate");
                    string strMsgDetailURL = entryXml.GetChildContent("DetailURL");

                    MessageLevel emMsgLevel = MessageLevel.INFO;
                    // Priority text "high" or "highest", in any case, maps to IMPORTANT; any other
                    // value maps to INFO.
                    if (string.Equals(strMsgPriority.ToLowerInvariant(), HIGHPRIORITY) || string.Equals(strMsgPriority.ToLowerInvariant(), HIGHESTPRIORITY))
                    {
                        emMsgLevel = MessageLevel.IMPORTANT;
                    }
                    else
                    {
                        emMsgLevel = MessageLevel.INFO;
                    }

                    DateTime dtMsgReleaseDate = DateTime.MinValue;
                    try
                    {
                        // Only a 10-character value is read: characters 0-3 as year, 5-6 as month
                        // and 8-9 as day, with the characters at 4 and 7 ignored. Any other
                        // length, or parts that do not form a valid date, fall back to today.
                        if (!string.IsNullOrEmpty(strMsgReleaseDate) && strMsgReleaseDate.Length == 10)
                        {
                            string strMsgYear = strMsgReleaseDate.Substring(0, 4);
                            string strMsgMonth = strMsgReleaseDate.Substring(5, 2);
                            string strMsgDay = strMsgReleaseDate.Substring(8, 2);

                            dtMsgReleaseDate = new DateTime(Convert.ToInt32(strMsgYear), Convert.ToInt32(strMsgMonth), Convert.ToInt32(strMsgDay));
                        }
                        else
                        {
                            dtMsgReleaseDate = DateTime.Today;
                        }
                    }
                    catch
                    {
                        dtMsgReleaseDate = DateTime.Today;
                    }
                    
                    // A fresh Guid is made on every parse, so the same agent message gets a
                    // different Id each time; the agent's own ID stays in VUMsgId.
                    Guid vuMsgGuid = Guid.NewGuid();

                    messageDetail.MessageType = MessageType.ImportantInformation;
                    messageDetail.Id = vuMsgGuid;
                    messageDetail.Recieved = dtMsgReleaseDate;
                    messageDetail.Message = strMsgContent;
                    messageDetail.Level = emMsgLevel;
                    messageDetail.LinkUrl = strMsgDetailURL;
                    messageDetail.Archive = false;
                    messageDetail.Read = false;
                }
            }
        }
        #region Get Notifications information from VUCore
        /// <summary>
        /// Get available notification info from VUCore
        /// </summary>
        private string GetAvailableNotification(object vuLinkObject, Type vucore)
        {
            string strRetInformation = string.Empty;

            // Six arguments in the order the agent method expects; the last four are marked
            // by-reference below, so the agent can write outputs back into oParams.
            object[] oParams = new object[]
            {
                false, // bForceUpdateCheck
                true, // bGetLargeIcon
                0, // updatemode
                string.Empty, // updatemodulecsv
                string.Empty, //newsoftwarecsv
                string.Empty// notification
            };
            ParameterModifier[] oParamMods = new ParameterModifier[1];
            oParamMods[0] = new ParameterModifier(6);
            oParamMods[0][2] = true;
            oParamMods[0][3] = true;
            oParamMods[0][4] = true;
            oParamMods[0][5] = true;

            vucore.InvokeMember("CheckForSoftwareUpdates",
                           BindingFlags.InvokeMethod,
                           null,
                           vuLinkObject,
                           oParams,
                           oParamMods,
                           null,
                           null);

            
            // Index 5 carries the comma-separated notification IDs; a null or empty output leaves
            // the result empty.
            if ((oParams[5] != null && !string.IsNullOrEmpty((string)oParams[5])))
            {
                strRetInformation = (string)oParams[5];
            }
           

            return strRetInformation;
        }

        /// <summary>
        /// Get notification detail information from VUCore
        /// </summary>
        private string GetDetailNotification(object vuLinkObject, Type vucore, string notificationID)
        {
            string strRetInformation = string.Empty;
            VCCommonFunc vcCommonFunc = VCCommonFunc.Instance;
            // The culture folder name is passed as the locale, so the details come back for the
            // current UI culture.
            string strCultureName = vcCommonFunc.CultureFolder;

            object[] oParams = new object[]
            {
                notificationID, // notificationID
                strCultureName, // locale
                string.Empty// output
            };
            ParameterModifier[] oParamMods = new ParameterModifier[1];
            oParamMods[0] = new ParameterModifier(3);
            oParamMods[0][0] = true;
            oParamMods[0][1] = true;
            oParamMods[0][2] = true;
            vucore.InvokeMember("GetNotificationInfo",
                           BindingFlags.InvokeMethod,
                           null,
                           vuLinkObject,
                           oParams,
                           oParamMods,
                           null,
                           null);

            
            // Index 2 is the by-reference output holding the notification XML; null or empty
            // yields an empty string, which GetVUMessages skips.
            if ((oParams[2] != null && !string.IsNullOrEmpty((string)oParams[2])))
            {
                strRetInformation = (string)oParams[2];
            }

            return strRetInformation;
        }
        #endregion

        /// <summary>
        /// Apart from the zero no-update value, each member is a distinct bit, so members can be
        /// combined with bitwise OR.
        /// </summary>
        enum RetrieveInfoType
        {
            RIT_NOUPDATE = 0,
            RIT_NOTIFICATION = 0x1,
            RIT_AUTOUPDATE = 0x2,
            RIT_UPDATEMODULE = 0x4,
            RIT_NEWSOFTWARE = 0x8
        }
    }
}
