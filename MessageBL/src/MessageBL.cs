/*
 * Keeps two observable message lists, one for important information and one for tips/hot topics,
 * loaded from an encrypted XML file at VCPathManager.VCMessageXmlFilePath, and refreshes that file
 * from hot topics and VU messages on a one-shot timer. GetMessages reloads both lists from the
 * file under _syncRoot, hands one list back, and adds a placeholder entry and a tips summary entry
 * to the important list. On its first call it also arms the timer. CheckForNewMessages runs on the
 * timer thread under the same lock: it merges new data into the loaded XML, drops VU entries no
 * longer reported, saves and re-encrypts the file, mirrors changes into the lists in the tray
 * process, and notifies the user according to config settings. Most list changes go through
 * AppCore.UIDispatcher.Invoke, and most methods swallow exceptions and return their default
 * result.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.Cryptography;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.App;
using System.Collections.ObjectModel;
using WelbeLio.Localization;
using System.Globalization;
using WelbeLio.Logger;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.PubSub;

namespace MessageBL
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(WelbeLio.APIs.IMessageBusiness))]
    public class MessageBL : WelbeLio.APIs.IMessageBusiness
    {
        #region Definition
        /// <summary>
        /// This is the xml file path of storing one client messages.
        /// </summary>
        private string _strMessageXMLPath = VCPathManager.VCMessageXmlFilePath;
        /// <summary>
        /// Hot topic priority value that HotTopicsMsgConvertion maps to MessageLevel.High; every
        /// other priority maps to Medium.
        /// </summary>
        private const string STRING_CRITICAL = "Critical";
        /// <summary>
        /// Process name counted by IsUIOpen in the active session.
        /// </summary>
        private const string NORLALIANAME = "NorlaLia";
        /// <summary>
        /// Name of the type node that DeleteMessage searches; it equals
        /// MessageType.ImportantInformation.ToString(), which the other XML methods use to find the
        /// same node.
        /// </summary>
        private const string IMPORTANTINFORMATION = "ImportantInformation";
        /// <summary>
        /// Attribute names written on each message element. Each element is named MESSAGE and sits
        /// under a node named after its MessageType.
        /// </summary>
        private const string MESSAGE_ID = "Id";
        private const string MESSAGE_RECIEVED = "Recieved";
        private const string MESSAGE_CONTENT = "Message";
        private const string MESSAGE_READ = "Read";
        private const string MESSAGE_ARCHIVE = "Archived";
        private const string MESSAGE_LINKURL = "Link";
        private const string MESSAGE_LEVEL = "MessageLevel";
        private const string MESSAGE_TYPE = "MessageType";
        /// <summary>
        /// Element name given to each new message node by AddLocalMessageNode.
        /// </summary>
        private const string MESSAGE = "message";
        /// <summary>
        /// Attribute holding the VU message id. Important entries are matched, updated and deleted
        /// by this id, while tips entries are matched by message text.
        /// </summary>
        private const string VUMSGID = "VUMsgId";
        
        #region Locks
        /// <summary>
        /// Shared only by GetMessages and CheckForNewMessages; the other public methods change the
        /// lists without taking it.
        /// </summary>
        private object _syncRoot = new object();
        #endregion
        #region Threading variable
        /// <summary>
        /// One-shot timer. It is created disabled, and every Change call passes -1 as the period,
        /// so each arming produces at most one CheckForNewMessages run.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// True until the first GetMessages call has armed the timer, so later calls do not re-arm
        /// it from there.
        /// </summary>
        private bool _bFlag = true;
        private bool _bGeted = false;
        #endregion

        #region MessageManager
        /// <summary>
        /// Important-information list. Besides entries parsed from the file, it also holds the
        /// placeholder from SetFakeImoportantMessages and the tips summary from
        /// SetHottopicsTipsAndTricks.
        /// </summary>
        private ObservableCollection<WelbeLio.APIs.MessageDetail> _workingSet = new ObservableCollection<WelbeLio.APIs.MessageDetail>();
        /// <summary>
        /// Tips/hot topics list, filled from the TipsAndTricks node of the file.
        /// </summary>
        private ObservableCollection<WelbeLio.APIs.MessageDetail> _workingHottopicsSet = new ObservableCollection<WelbeLio.APIs.MessageDetail>();
        #endregion
        /// <summary>
        /// Get the Message Config Setting
        /// </summary>
        public WelbeLio.APIs.MessageConfigSettings _settings;
        #endregion

        #region Import MEF Simple Part
        /// <summary>
        /// MEF fills these fields after construction, so they are null inside the constructor;
        /// _config is set there from the importing parameter instead.
        /// </summary>
        [Import]
        WelbeLio.APIs.IMessageConfigSettingManager _config = null;
        [Import]
        WelbeLio.APIs.INotification _notification = null;
        [Import]
        ILogger _ilogger = null;
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        WelbeLio.App.IConfigManager _iconfigManager;
        #endregion

        #region Constructor
        /// <summary>
        /// MEF builds a single shared instance through this constructor, passing in the config
        /// manager.
        /// </summary>
        [ImportingConstructor]
        public MessageBL(WelbeLio.APIs.IMessageConfigSettingManager imessageConfig)
        {
            _config = imessageConfig;
            // A due time of -1 leaves the timer disabled until StartCheckingForNewMessages calls
            // Change; the instance itself is passed as the callback state.
            _timer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckForNewMessages), this, -1, -1);
        }
        #endregion


        #region IMessageBusiness Membership

        /// <summary>
        /// The ref result is the live collection, not a copy, so later dispatcher-side edits show
        /// up in the caller's view. The last matching entry in types wins. With {TipsAndTricks,
        /// ImportantInformation}, details ends as _workingSet. If no type matches, details is left
        /// untouched.
        /// </summary>
        public void GetMessages(ref ObservableCollection<WelbeLio.APIs.MessageDetail> details, params WelbeLio.APIs.MessageType[] types)
        {
            // Holding the lock keeps a timer run of CheckForNewMessages from rewriting the lists
            // while they are reloaded.
            lock (_syncRoot)
            {
                // These clears and the ParseMessage adds run on the calling thread, not through
                // the dispatcher.
                _workingHottopicsSet.Clear();
                _workingSet.Clear();
                // The ImportantInformation parse returns without adding anything unless the
                // PreInstall config is non-empty and not "false", so _workingSet may stay empty
                // here.
                ParseMessage(WelbeLio.APIs.MessageType.TipsAndTricks, ref _workingHottopicsSet);
                ParseMessage(WelbeLio.APIs.MessageType.ImportantInformation, ref _workingSet);

                // The logged count covers only entries parsed from the file; the placeholder and
                // summary are added afterwards.
                WelbeLio.APIs.BaseMetricEntry metric = new WelbeLio.APIs.BaseMetricEntry
                {
                    Area = MESSAGE_CONTENT,
                    Function = "Count",
                    AggregationType = WelbeLio.APIs.AggregationType.Sum,
                    StartTicks = DateTime.Now.Ticks,
                    EndTicks = DateTime.Now.Ticks,
                    Value = _workingHottopicsSet.Count + _workingSet.Count
                };
                WelbeLio.Metrics.MetricsController.LogItem(metric, false);

                foreach (WelbeLio.APIs.MessageType type in types)
                {
                    if (type == WelbeLio.APIs.MessageType.TipsAndTricks)
                    {
                        details = _workingHottopicsSet;
                    }
                    if (type == WelbeLio.APIs.MessageType.ImportantInformation)
                    {
                        details = _workingSet;
                    }
                }

                //add notification description for fake record
                SetFakeImoportantMessages();

                //add notification description
                SetHottopicsTipsAndTricks();

                //Check new messages  when view message first;
                if (_bFlag)
                {
                    // The first arming waits 5000 ms because _bFirstCheck is still true until
                    // CheckForNewMessages runs.
                    StartCheckingForNewMessages();
                    _bFlag = false;
                }
            }
        }

        /// <summary>
        /// Runs when PreInstall is exactly "false" (a case-sensitive compare) or the important list
        /// is empty. It removes the last existing placeholder and appends a new one, so a single
        /// placeholder is replaced rather than duplicated. The placeholder is Low, Read = true so
        /// UnreadMessageCount skips it, and marked by VUMsgId "fake".
        /// </summary>
        private void SetFakeImoportantMessages()
        {
            // A null config does not equal "false", so in that case only an empty list triggers
            // the placeholder.
            string config = _iconfigManager.GetConfig("MiteVelUpdate", "PreInstall", null);
            if (string.Equals(config, "false") || _workingSet.Count == 0)
            {
                WelbeLio.APIs.MessageDetail fakeMessage = null;
                // The loop keeps the last match, so only one placeholder is removed per call.
                foreach (WelbeLio.APIs.MessageDetail messageDetail in _workingSet.Where(messageDetail =>
                    messageDetail.MessageType == WelbeLio.APIs.MessageType.ImportantInformation &&
                    messageDetail.Level == WelbeLio.APIs.MessageLevel.Low &&
                    string.Equals(messageDetail.VUMsgId, "fake")))
                {
                    fakeMessage = messageDetail;
                }
                if (fakeMessage != null)
                {
                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                        {
                            _workingSet.Remove(fakeMessage);
                        });
                }

                WelbeLio.APIs.MessageDetail messagedetail = new WelbeLio.APIs.MessageDetail();
                messagedetail.Id = Guid.NewGuid();
                // The same localized text is fetched in UpdatePLMessageStatus and
                // UpdatePLMessageStatusForVU to filter placeholders out by Message when those
                // methods rebuild the list.
                messagedetail.Message = (string)_localizationService.GetLocalizedResource("", "02.00_Tooltip_1c");
                messagedetail.Read = true;
                messagedetail.Level = WelbeLio.APIs.MessageLevel.Low;
                messagedetail.MessageType = WelbeLio.APIs.MessageType.ImportantInformation;
                messagedetail.VUMsgId = "fake";
                messagedetail.Recieved = DateTime.Now;

                WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                {
                    _workingSet.Add(messagedetail);
                });
            }
        }

        /// <summary>
        /// Replaces the tips summary in the important list. It removes the last TipsAndTricks entry
        /// there, then adds a new Medium summary when the tips list has items. The summary's
        /// Received is the latest tip time, and its text and Read flag depend on whether any tip is
        /// unread. With tips at T1 &lt; T2 and one unread, the summary gets time T2, the unread
        /// text and Read = false.
        /// </summary>
        private void SetHottopicsTipsAndTricks()
        {
            WelbeLio.APIs.MessageDetail fakeMessage = null;
            foreach (WelbeLio.APIs.MessageDetail messageDetail in _workingSet.Where(messageDetail => messageDetail.MessageType == WelbeLio.APIs.MessageType.TipsAndTricks))
            {
                fakeMessage = messageDetail;
            }
            if (fakeMessage != null)
            {
                WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingSet.Remove(fakeMessage);
                    });
            }
            // With no tips the old summary is removed and none is added.
            if (_workingHottopicsSet.Count() > 0)
            {
                DateTime maxTime = _workingHottopicsSet.Max(t => t.Recieved);
                WelbeLio.APIs.MessageDetail md = new WelbeLio.APIs.MessageDetail();
                md.Id = Guid.NewGuid();
                if (_workingHottopicsSet.Where(t => t.Read == false).Count() > 0)
                {
                    md.Message = (string)_localizationService.GetLocalizedResource(MESSAGE_CONTENT, "04.00_LinkedMessage_4c");
                    md.Read = false;
                }
                else
                {
                    md.Message = (string)_localizationService.GetLocalizedResource(MESSAGE_CONTENT, "04.00_LinkedMessage_4d");
                    md.Read = true;
                }
                md.Level = WelbeLio.APIs.MessageLevel.Medium;
                md.Recieved = maxTime;
                md.MessageType = WelbeLio.APIs.MessageType.TipsAndTricks;
                // This LinkUrl value is how the list rebuilds in the UpdatePL methods recognise
                // and drop the summary entry.
                md.LinkUrl = "TipsAndTricks";
                WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingSet.Add(md);
                    });
            }
        }

        /// <summary>
        /// Update message status when update from VU
        /// </summary>
        public void UpdatePLMessageStatusForVU(WelbeLio.APIs.MessageDetail messageDetail, bool bNewMessage)//update PL messages
        {
            // Mirrors a VU message into the important list. The entry is found by VUMsgId. An
            // existing one is replaced in place at that index. A new one is merged into a sorted
            // copy, with the summary and placeholder filtered out, and the list contents are then
            // replaced on the UI thread. Callers re-add the placeholder and summary afterwards
            // through SetFakeImoportantMessages and SetHottopicsTipsAndTricks.
            string fakemessage = (string)_localizationService.GetLocalizedResource("", "02.00_Tooltip_1c");


            try
            {
                // Ends as the index of the first entry with the same VUMsgId, or as the list count
                // when none matches.
                int iIndexImport = 0;
                foreach (WelbeLio.APIs.MessageDetail msg in _workingSet)
                {
                    if (msg.VUMsgId == messageDetail.VUMsgId)
                    {
                        break;
                    }
                    iIndexImport++;
                }
                if (!bNewMessage)
                {
                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingSet[iIndexImport] = messageDetail;
                    });
                    return;
                }
                // The merge works on a copy so the bound list is only touched inside the
                // dispatcher call.
                ObservableCollection<WelbeLio.APIs.MessageDetail> workingTemp = new ObservableCollection<WelbeLio.APIs.MessageDetail>(_workingSet);
                workingTemp.Add(messageDetail);
                WelbeLio.APIs.MessageDetail[] tempImport = workingTemp.ToArray();
                SortMessageDetailArray(ref tempImport);
                // Summary and placeholder entries are removed here; placeholders are recognised by
                // their localized text, not by the "fake" id.
                List<WelbeLio.APIs.MessageDetail> listTemp = tempImport.Where(p => p.LinkUrl != "TipsAndTricks" && fakemessage != p.Message).ToList();

                WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                {
                    _workingSet.Clear();
                    foreach (WelbeLio.APIs.MessageDetail msg in listTemp)
                    {
                        _workingSet.Add(msg);
                    }
                });
                return;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same merge as UpdatePLMessageStatusForVU, but entries are matched by Message text in
        /// both lists and the target list follows messageDetail.MessageType. When bNewMessage is
        /// false, the matched slot is replaced. When it is true, the entry is inserted by
        /// re-sorting. Only the important-list rebuild filters out the summary and placeholder.
        /// </summary>
        public bool UpdatePLMessageStatus(WelbeLio.APIs.MessageDetail messageDetail, bool bNewMessage)//update PL messages
        {
            bool bRet = false;
            string fakemessage = (string)_localizationService.GetLocalizedResource("", "02.00_Tooltip_1c");

            try
            {
                // Both indexes are computed up front because the list to update is only chosen
                // below from the message type.
                int iIndexImport = 0;
                int iIndexHot = 0;
                foreach (WelbeLio.APIs.MessageDetail msg in _workingSet)
                {
                    if (msg.Message == messageDetail.Message)
                    {
                        break;
                    }
                    iIndexImport++;
                }
                foreach (WelbeLio.APIs.MessageDetail msg in _workingHottopicsSet)
                {
                    if (msg.Message == messageDetail.Message)
                    {
                        break;
                    }
                    iIndexHot++;
                }
                // Existing entries are replaced at the index found by text, so an entry whose
                // Message text changed will not be located.
                if (!bNewMessage)
                {
                    if (messageDetail.MessageType == WelbeLio.APIs.MessageType.TipsAndTricks)
                    {
                        WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                        {
                            _workingHottopicsSet[iIndexHot] = messageDetail;
                        });
                    }
                    else
                    {
                        WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                        {
                            _workingSet[iIndexImport] = messageDetail;
                        });
                    }
                    return bRet;
                }

                if (messageDetail.MessageType == WelbeLio.APIs.MessageType.TipsAndTricks)
                {
                    ObservableCollection<WelbeLio.APIs.MessageDetail> workingTemp = new ObservableCollection<WelbeLio.APIs.MessageDetail>(_workingHottopicsSet);
                    workingTemp.Add(messageDetail);
                    WelbeLio.APIs.MessageDetail[] temp = workingTemp.ToArray();
                    SortMessageDetailArray(ref temp);

                    // The clear and each add are separate dispatcher calls, so a bound view can
                    // see the tips list briefly empty or partly refilled.
                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingHottopicsSet.Clear();
                    });

                    foreach (WelbeLio.APIs.MessageDetail md in temp)
                    {
                        WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                        {
                            _workingHottopicsSet.Add(md);
                        });
                    }
                }
                else
                {
                    ObservableCollection<WelbeLio.APIs.MessageDetail> workingTemp = new ObservableCollection<WelbeLio.APIs.MessageDetail>(_workingSet);
                    workingTemp.Add(messageDetail);
                    WelbeLio.APIs.MessageDetail[] temp = workingTemp.ToArray();
                    SortMessageDetailArray(ref temp);
                    // Placeholders are filtered by their localized text, and the summary by its
                    // LinkUrl.
                    List<WelbeLio.APIs.MessageDetail> listTemp = temp.Where(p => p.LinkUrl != "TipsAndTricks" && fakemessage != p.Message).ToList();

                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingSet.Clear();
                        foreach (WelbeLio.APIs.MessageDetail md in listTemp)
                        {
                            _workingSet.Add(md);
                        }
                    });
                }
            }
            catch
            {
            }
            return bRet;
        }
        /// <summary>
        /// Removes an entry from the list matching its type, found by Message text. The found
        /// indexes are not used; the matched instance itself is passed to Remove. When no text
        /// matches, the fresh MessageDetail created below is what gets passed to Remove.
        /// </summary>
        public void DeletePLMessage(WelbeLio.APIs.MessageDetail messageDetail)
        {
            try
            {
                int iIndexImport = 0;

                WelbeLio.APIs.MessageDetail tempHottopics = new WelbeLio.APIs.MessageDetail();
                WelbeLio.APIs.MessageDetail tempImportant = new WelbeLio.APIs.MessageDetail();
                foreach (WelbeLio.APIs.MessageDetail msg in _workingSet)
                {
                    if (msg.Message == messageDetail.Message)
                    {
                        tempImportant = msg;
                        break;
                    }
                    iIndexImport++;
                }

                int iIndexHot = 0;
                foreach (WelbeLio.APIs.MessageDetail msg in _workingHottopicsSet)
                {
                    if (msg.Message == messageDetail.Message)
                    {
                        tempHottopics = msg;
                        break;
                    }
                    iIndexHot++;
                }

                if (messageDetail.MessageType == WelbeLio.APIs.MessageType.TipsAndTricks)
                {
                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingHottopicsSet.Remove(tempHottopics);
                    });
                }
                else
                {
                    WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                    {
                        _workingSet.Remove(tempImportant);
                    });
                }
            }
            catch
            {
            }
        }

        public int UnreadMessageCount()
        {
            // The delegate writes the captured count synchronously through Invoke, and if Invoke
            // throws the method returns 0.
            int count = 0;
            try
            {
                WelbeLio.App.AppCore.UIDispatcher.Invoke((Action)delegate()
                {
                    // Counts unread entries in the important list other than tips summaries; the
                    // placeholder is marked read. The count is taken on the UI thread, where the
                    // list is changed.
                    count = _workingSet.Where(m => m.MessageType != WelbeLio.APIs.MessageType.TipsAndTricks && !m.Read).Count();
                });
            }
            catch
            {
            }
            return count;
        }


        /// <summary>
        /// Update the selected message status, include reading status and archive status
        /// </summary>
        /// <returns>Returns true if success</returns>
        public bool UpdateMessageState(WelbeLio.APIs.MessageDetail message)
        {
            // Marks the message read and writes it both to the file and to the in-memory list. The
            // second call's result overwrites the file-save result in bRet. The summary is rebuilt
            // even when message is null, so a newly read tip can flip it to the read text.
            bool bRet = false;
            if (message != null)
            {
                // Set messages as read
                message.Read = true;

                bRet = UpdateLocalMessageAttribute(message);
                bRet = UpdatePLMessageStatus(message, false);
            }
            //add notification description
            SetHottopicsTipsAndTricks();
            return bRet;
        }
        /// <summary>
        /// Start polling new messages now
        /// </summary>
        public void StartCheckingForNewMessages()
        {
            // The first arming delays the run by 5000 ms. Once CheckForNewMessages has cleared
            // _bFirstCheck, later calls run it immediately, each once.
            if (_timer != null && _bFirstCheck)
            {
                _timer.Change(5000, -1);
            }
            else if (_timer != null)
            {
                _timer.Change(0, -1);
            }
        }

        #endregion

        #region IDisposable Membership

        /// <summary>
        /// Public entry point of the dispose pattern, forwarding with disposing = true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Stops the timer before disposing it. _disposed makes any repeat call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _timer.Change(-1, -1);
                    _timer.Dispose();
                }
                _disposed = true;
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Cleared at the start of each CheckForNewMessages run, which switches
        /// StartCheckingForNewMessages from a 5000 ms delay to an immediate run.
        /// </summary>
        private bool _bFirstCheck = true;
        /// <summary>
        /// Update message attributes
        /// </summary>
        public bool UpdateLocalMessageAttribute(WelbeLio.APIs.MessageDetail messageDetail, ref XMLWrapper messageXML)//update  messages
        {
            // Updates the first element under the message's type node whose Message text matches,
            // or whose non-empty VUMsgId matches. It works only on the loaded wrapper, and the
            // caller saves. Unlike the private overload it also rewrites the Id attribute. It
            // returns whether a node was found.
            bool isSaved = false;
            // Find out the starting type
            XMLWrapper startNode = messageXML.FindChild(messageDetail.MessageType.ToString());
            if (startNode != null)
            {
                XMLWrapper messageNode = startNode.FirstChild();
                while (messageNode != null)
                {
                    string messageNodeMessage = messageNode.GetAttrValue(MESSAGE_CONTENT);
                    string messageVUId = messageNode.GetAttrValue(VUMSGID);
                    if (String.Equals(messageNodeMessage, messageDetail.Message) || (!string.IsNullOrEmpty(messageVUId) && String.Equals(messageVUId, messageDetail.VUMsgId)))
                    {
                        // The date is stored as year/MM/dd with month and day zero-padded, so
                        // month 3 and day 9 become ".../03/09". ParseMessage reads it back with
                        // the en-US culture.
                        string strRecieved = String.Format("{0}/{1:D2}/{2:D2}", messageDetail.Recieved.Year, messageDetail.Recieved.Month, messageDetail.Recieved.Day);
                        isSaved = true;
                        messageNode.UpdateAttribute(MESSAGE_RECIEVED, strRecieved);
                        messageNode.UpdateAttribute(MESSAGE_CONTENT, messageDetail.Message);
                        messageNode.UpdateAttribute(MESSAGE_LEVEL, messageDetail.Level.ToString());
                        messageNode.UpdateAttribute(MESSAGE_ARCHIVE, messageDetail.Archive.ToString());
                        messageNode.UpdateAttribute(MESSAGE_READ, messageDetail.Read.ToString());
                        messageNode.UpdateAttribute(MESSAGE_LINKURL, messageDetail.LinkUrl);
                        messageNode.UpdateAttribute(MESSAGE_ID, messageDetail.Id.ToString());
                        messageNode.UpdateAttribute(VUMSGID, messageDetail.VUMsgId);
                        break;
                    }
                    messageNode = messageNode.NextSibling();
                }
            }
            return isSaved;
        }

        /// <summary>
        /// Check existed hottopic message
        /// </summary>
        private bool CheckExistedHottopicMessage(ref XMLWrapper messageXML, WelbeLio.APIs.MessageDetail messageDetail)
        {
            // Hot topics are treated as already stored when any element under their type node has
            // the same Message text. Ids are not compared, because HotTopicsMsgConvertion gives
            // every conversion a new Guid.
            bool isSame = false;
            XMLWrapper startNode = messageXML.FindChild(messageDetail.MessageType.ToString());
            if (startNode != null)
            {
                XMLWrapper messageNode = startNode.FirstChild();
                while (messageNode != null)
                {
                    if (messageNode.GetAttrValue(MESSAGE_CONTENT) == messageDetail.Message.ToString())
                    {
                        isSame = true;
                        break;
                    }
                    messageNode = messageNode.NextSibling();
                }
            }
            return isSame;
        }

        /// <summary>
        /// Update local message attributes
        /// </summary>
        private bool UpdateLocalMessageAttribute(WelbeLio.APIs.MessageDetail msgDetail)
        {
            // Loads and decrypts the file, updates the first matching element, then saves and
            // re-encrypts it. Important entries match by VUMsgId, while others match by Message
            // text. The Id attribute is not rewritten here. If the file does not exist, nothing is
            // written and the method returns false.
            bool bRet = false;

            // XML container for storing message data
            XMLWrapper messageXML = new XMLWrapper();

            // Handle exceptions
            try
            {
                if (msgDetail == null)
                {
                    // Nothing to save
                    return bRet;
                }

                // 1. Import local message storage

                // If file exists, load it and try to matching data
                if (File.Exists(_strMessageXMLPath))
                {
                    // The file content is decrypted into a string before parsing, and the save
                    // below writes back to the same path before EncrypteFile runs on it.
                    string fileString = Utilities.DecryptFile(_strMessageXMLPath);
                    messageXML.LoadXml(fileString);

                    // Find out the starting type
                    XMLWrapper startNode = messageXML.FindChild(msgDetail.MessageType.ToString());
                    if (startNode != null)
                    {
                        XMLWrapper messageNode = startNode.FirstChild();
                        while (messageNode != null)
                        {
                            if (msgDetail.MessageType == WelbeLio.APIs.MessageType.ImportantInformation)
                            {
                                if (String.Equals(messageNode.GetAttrValue(VUMSGID), msgDetail.VUMsgId))
                                {
                                    string strRecieved = String.Format("{0}/{1:D2}/{2:D2}", msgDetail.Recieved.Year, msgDetail.Recieved.Month, msgDetail.Recieved.Day);
                                    bRet = true;
                                    messageNode.UpdateAttribute(MESSAGE_RECIEVED, strRecieved);
                                    messageNode.UpdateAttribute(MESSAGE_CONTENT, msgDetail.Message);
                                    messageNode.UpdateAttribute(MESSAGE_LEVEL, msgDetail.Level.ToString());
                                    messageNode.UpdateAttribute(MESSAGE_LINKURL, msgDetail.LinkUrl);
                                    messageNode.UpdateAttribute(MESSAGE_READ, msgDetail.Read.ToString());
                                    messageNode.UpdateAttribute(MESSAGE_ARCHIVE, msgDetail.Archive.ToString());
                                    messageNode.UpdateAttribute(VUMSGID, msgDetail.VUMsgId);
                                    break;
                                }
                            }
                            else
                            {
                                if (String.Equals(messageNode.GetAttrValue(MESSAGE_CONTENT), msgDetail.Message))
                                {
                                    string strRecieved = String.Format("{0}/{1:D2}/{2:D2}", msgDetail.Recieved.Year, msgDetail.Recieved.Month, msgDetail.Recieved.Day);
                                    bRet = true;
                                    messageNode.UpdateAttribute(MESSAGE_RECIEVED, strRecieved);
                                    messageNode.UpdateAttribute(MESSAGE_CONTENT, msgDetail.Message);
                                    messageNode.UpdateAttribute(MESSAGE_LEVEL, msgDetail.Level.ToString());
                                    messageNode.UpdateAttribute(MESSAGE_LINKURL, msgDetail.LinkUrl);
                                    messageNode.UpdateAttribute(MESSAGE_READ, msgDetail.Read.ToString());
                                    messageNode.UpdateAttribute(MESSAGE_ARCHIVE, msgDetail.Archive.ToString());
                                    messageNode.UpdateAttribute(VUMSGID, msgDetail.VUMsgId);
                                    break;
                                }
                            }
                            messageNode = messageNode.NextSibling();
                        }// while
                    }

                    // Save back to file
                    bRet = messageXML.SaveXmlForUpdate(_strMessageXMLPath);
                    if (bRet)
                    {
                        Utilities.EncrypteFile(_strMessageXMLPath);
                    }
                }// if file exists
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Parse XML message file and store them in table.
        /// If duplicate, overwrite existing with latest one
        /// </summary>
        public void ParseMessage(WelbeLio.APIs.MessageType messageType, ref ObservableCollection<WelbeLio.APIs.MessageDetail> details)
        {
            // Appends the entries under the messageType node of the decrypted file to details,
            // sorted by SortMessageDetailArray, without clearing details first. For
            // ImportantInformation it returns at once unless PreInstall is non-empty and not
            // "false" in any letter case. Any exception, such as an Id that is not a Guid, aborts
            // the whole type before anything is added, because the adds happen after the loop.
            if (messageType == WelbeLio.APIs.MessageType.ImportantInformation)
            {
                string preInstalled = string.Empty;
                if (_iconfigManager != null && _iconfigManager is WelbeLio.App.IConfigManager)
                {
                    preInstalled = _iconfigManager.GetConfig("MiteVelUpdate", "PreInstall", null);
                }
                if (string.IsNullOrEmpty(preInstalled) || string.Equals(preInstalled.ToLowerInvariant(), "false"))
                {
                    return;
                }
            }
            try
            {
                CultureInfo usFormat = new CultureInfo("en-US");

                // If file exists, load it and try to matching data
                XMLWrapper messageXML = new XMLWrapper();
                ObservableCollection<WelbeLio.APIs.MessageDetail> messageDetails = new ObservableCollection<WelbeLio.APIs.MessageDetail>();
                if (File.Exists(_strMessageXMLPath))
                {
                    string fileString = Utilities.DecryptFile(_strMessageXMLPath);

                    messageXML.LoadXml(fileString);

                    // Find out the starting type
                    XMLWrapper startNode = messageXML.GetChildWithTag(messageType.ToString());
                    if (startNode != null)
                    {
                        XMLWrapper currentNode = startNode.FirstChild();
                        // Entries go into an array sized by the node's child count, so they can be
                        // sorted before any reach details.
                        WelbeLio.APIs.MessageDetail[] temp = new WelbeLio.APIs.MessageDetail[startNode.NumChildren];
                        int i = 0;
                        while (currentNode != null)
                        {
                            //Fill into message table with a format that parse by the system from command line
                            WelbeLio.APIs.MessageLevel level = WelbeLio.APIs.MessageLevel.Low;
                            DateTime recieved = DateTime.MinValue;
                            string levelStr = currentNode.GetAttrValue(MESSAGE_LEVEL);
                            string idstr = currentNode.GetAttrValue(MESSAGE_ID);
                            string recievedstr = currentNode.GetAttrValue(MESSAGE_RECIEVED);
                            try
                            {
                                if (!String.IsNullOrEmpty(recievedstr))
                                {
                                    // The en-US culture matches the year/MM/dd text written by the
                                    // attribute update methods.
                                    recieved = DateTime.Parse(recievedstr, usFormat);
                                }
                                if (!String.IsNullOrEmpty(levelStr))
                                {
                                    // Level names parse case-insensitively, so "high" and "High"
                                    // give the same level.
                                    level = (WelbeLio.APIs.MessageLevel)Enum.Parse(typeof(WelbeLio.APIs.MessageLevel), levelStr, true);
                                }
                            }
                            catch
                            {
                                // One failure resets both values, so a bad date also discards a
                                // level that parsed: the entry becomes Medium and dated today.
                                level = WelbeLio.APIs.MessageLevel.Medium;
                                recieved = DateTime.Today;
                            }
                            // Read and Archive are true only for the exact text "True", which is
                            // what bool.ToString writes.
                            WelbeLio.APIs.MessageDetail messagedetail = new WelbeLio.APIs.MessageDetail
                            {
                                Id = new Guid(idstr),
                                Recieved = recieved,
                                MessageType = messageType,
                                Message = currentNode.GetAttrValue(MESSAGE_CONTENT),
                                Level = level,
                                Archive = (currentNode.GetAttrValue(MESSAGE_ARCHIVE) == "True") ? true : false,
                                Read = (currentNode.GetAttrValue(MESSAGE_READ) == "True") ? true : false,
                                LinkUrl = currentNode.GetAttrValue(MESSAGE_LINKURL),
                                VUMsgId = currentNode.GetAttrValue(VUMSGID)
                            };
                            temp[i++] = messagedetail;
                            currentNode = currentNode.NextSibling();
                        }

                        SortMessageDetailArray(ref temp);

                        foreach (var item in temp)
                        {
                            details.Add(item);
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Parse XML message file and store them in table.
        /// If duplicate, overwrite existing with latest one
        /// </summary>
        public void ParseMessage(WelbeLio.APIs.MessageType messageType, ref XMLWrapper messageXML, ref ObservableCollection<WelbeLio.APIs.MessageDetail> details)
        {
            // Same parsing as the overload above, but it reads from a wrapper the caller has
            // already loaded and does no file I/O, so it sees unsaved in-memory edits.
            if (messageType == WelbeLio.APIs.MessageType.ImportantInformation)
            {
                string preInstalled = string.Empty;
                if (_iconfigManager != null && _iconfigManager is WelbeLio.App.IConfigManager)
                {
                    preInstalled = _iconfigManager.GetConfig("MiteVelUpdate", "PreInstall", null);
                }
                if (string.IsNullOrEmpty(preInstalled) || string.Equals(preInstalled.ToLowerInvariant(), "false"))
                {
                    return;
                }
            }
            try
            {
                CultureInfo usFormat = new CultureInfo("en-US");
                ObservableCollection<WelbeLio.APIs.MessageDetail> messageDetails = new ObservableCollection<WelbeLio.APIs.MessageDetail>();
                // Find out the starting type
                XMLWrapper startNode = messageXML.GetChildWithTag(messageType.ToString());
                if (startNode != null)
                {
                    XMLWrapper currentNode = startNode.FirstChild();
                    // Sized by the type node's child count; each element fills the next slot in
                    // document order.
                    WelbeLio.APIs.MessageDetail[] temp = new WelbeLio.APIs.MessageDetail[startNode.NumChildren];
                    int i = 0;
                    while (currentNode != null)
                    {
                        //Fill into message table with a format that parse by the system from command line
                        WelbeLio.APIs.MessageLevel level = WelbeLio.APIs.MessageLevel.Low;
                        DateTime recieved = DateTime.MinValue;
                        string levelStr = currentNode.GetAttrValue(MESSAGE_LEVEL);
                        string idstr = currentNode.GetAttrValue(MESSAGE_ID);
                        string recievedstr = currentNode.GetAttrValue(MESSAGE_RECIEVED);
                        try
                        {
                            if (!String.IsNullOrEmpty(recievedstr))
                            {
                                recieved = DateTime.Parse(recievedstr, usFormat);
                            }
                            if (!String.IsNullOrEmpty(levelStr))
                            {
                                level = (WelbeLio.APIs.MessageLevel)Enum.Parse(typeof(WelbeLio.APIs.MessageLevel), levelStr, true);
                            }
                        }
                        catch
                        {
                            recieved = DateTime.Today;
                            level = WelbeLio.APIs.MessageLevel.Medium;
                        }

                        WelbeLio.APIs.MessageDetail messagedetail = new WelbeLio.APIs.MessageDetail
                        {
                            Id = new Guid(idstr),
                            Recieved = recieved,
                            MessageType = messageType,
                            Message = currentNode.GetAttrValue(MESSAGE_CONTENT),
                            Level = level,
                            Archive = (currentNode.GetAttrValue(MESSAGE_ARCHIVE) == "True") ? true : false,
                            Read = (currentNode.GetAttrValue(MESSAGE_READ) == "True") ? true : false,
                            LinkUrl = currentNode.GetAttrValue(MESSAGE_LINKURL),
                            VUMsgId = currentNode.GetAttrValue(VUMSGID)
                        };
                        temp[i++] = messagedetail;
                        currentNode = currentNode.NextSibling();
                    }
                    SortMessageDetailArray(ref temp);
                    foreach (var item in temp)
                    {
                        details.Add(item);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Appends a new MESSAGE element with all attributes under the message's type node in the
        /// loaded wrapper. If the type node is missing, nothing is added. The caller saves the
        /// file.
        /// </summary>
        public bool AddLocalMessageNode(WelbeLio.APIs.MessageDetail messageDetail, ref XMLWrapper messageXML)
        {
            bool isAdded = false;

            try
            {
                XMLWrapper startNode = messageXML.FindChild(messageDetail.MessageType.ToString());
                if (startNode != null)
                {
                    // Same year/MM/dd format used by the update methods, so ParseMessage can read
                    // it back.
                    string strRecieved = String.Format("{0}/{1:D2}/{2:D2}", messageDetail.Recieved.Year, messageDetail.Recieved.Month, messageDetail.Recieved.Day);

                    // Create/Update timestamp
                    startNode = startNode.NewChild(MESSAGE, "");// create a default value
                    startNode.AddAttribute(MESSAGE_RECIEVED, strRecieved);
                    startNode.AddAttribute(MESSAGE_CONTENT, messageDetail.Message);
                    startNode.AddAttribute(MESSAGE_LEVEL, messageDetail.Level.ToString());
                    startNode.AddAttribute(MESSAGE_ARCHIVE, messageDetail.Archive.ToString());
                    startNode.AddAttribute(MESSAGE_READ, messageDetail.Read.ToString());
                    startNode.AddAttribute(MESSAGE_LINKURL, messageDetail.LinkUrl);
                    startNode.AddAttribute(MESSAGE_ID, messageDetail.Id.ToString());
                    startNode.AddAttribute(VUMSGID, messageDetail.VUMsgId);
                }

            }
            catch
            {
                isAdded = false;

            }

            return isAdded;

        }

        /// <summary>
        /// Timer callback; o is the instance passed to the Timer in the constructor. It reads the
        /// settings, optionally fetches hot topics and VU messages, merges them into the file,
        /// rebuilds the lists in the tray process, and decides on a notification. Nothing here
        /// re-arms the timer, so another run needs another StartCheckingForNewMessages call.
        /// </summary>
        private void CheckForNewMessages(object o)
        {
            bool newMsgNotAsHighPriority = false;
            bool newMsgAsHighPriority = false;

            lock (_syncRoot)
            {
                // Clearing this makes later StartCheckingForNewMessages calls run the check
                // immediately.
                _bFirstCheck = false;
                MessageBL This = o as MessageBL;
                // Disables the timer while the run is in progress.
                This._timer.Change(Timeout.Infinite, Timeout.Infinite);

                //get current configs
                _settings = This._config.GetConfigSetting();

                bool isNotifyNewInfo = This._settings.NotifyNewInfoAtRegularIntervals;
                bool isLowNewsPriority = This._settings.NotifyOnlyHighPriorityInformation;
                IEnumerable<TopicMessage> listHotTopicsMessages = null;
                // Hot topics are fetched only when VCCommonFunc reports support; otherwise the
                // list stays null and that merge is skipped.
                if (VCCommonFunc.Instance.SupportHotTopics())
                {
                    HotTopics hottopics = new HotTopics();
                    listHotTopicsMessages = hottopics.GetTopicMessages();
                }
                VUMessageFunction vu = new VUMessageFunction();
                string[] ids = null;
                WelbeLio.APIs.MessageDetail[] vumessages = null;
                ObservableCollection<WelbeLio.APIs.MessageDetail> temporaryImportMessages = new ObservableCollection<WelbeLio.APIs.MessageDetail>();

                string vuState = string.Empty;
                if (_iconfigManager != null && _iconfigManager is WelbeLio.App.IConfigManager)
                {
                    vuState = _iconfigManager.GetConfig("MiteVelUpdate", "PreInstall", null);
                }
                // VU messages are considered only when PreInstall is "true" in any letter case.
                if (!string.IsNullOrEmpty(vuState) && string.Equals(vuState.ToLowerInvariant(), "true"))
                {
                    //“ConfigId = "PreInstall" and Value = "true"”:
                    bool checkingUpdate = false;
                    // The reply callbacks set captured locals that are read right after the Ask
                    // calls, so only replies delivered before that point affect the decisions.
                    Action<CrossModuleCallbackData[]> askReceiveCallback = delegate(CrossModuleCallbackData[] replyData)
                    {
                        if (replyData != null && replyData.Length > 0 && ((bool)replyData[0].PluginReply))
                        {
                            checkingUpdate = true;
                        }
                    };
                    QueryMiteVelSelfUpdateXME xmeRequestCheckingSelfUpdateEXE = new QueryMiteVelSelfUpdateXME
                    {
                        EventTarget = "CheckingSelfUpdate"
                    };
                    CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(xmeRequestCheckingSelfUpdateEXE, askReceiveCallback);
                    bool getSelfUpdate = false;
                    Action<CrossModuleCallbackData[]> askReceiveCallback2 = delegate(CrossModuleCallbackData[] replyData)
                    {
                        if (replyData != null && replyData.Length > 0 && (WelbeLio.APIs.PELVOVANUpdate.SelfUpdateStatus)replyData[0].PluginReply == WelbeLio.APIs.PELVOVANUpdate.SelfUpdateStatus.Available)
                        {
                            getSelfUpdate = true;
                        }
                    };
                    if (!checkingUpdate)
                    {
                        QueryMiteVelSelfUpdateXME xmeRequestCheckSelfUpdateStatusEXE = new QueryMiteVelSelfUpdateXME
                        {
                            EventTarget = "SelfUpdateAvailable"
                        };
                        CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.Ask(xmeRequestCheckSelfUpdateStatusEXE, askReceiveCallback2);
                    }
                    // VU messages are fetched only when neither check reports an update. Otherwise
                    // vumessages and ids stay null, which also skips the deletions and VU merge
                    // below.
                    if (!getSelfUpdate && !checkingUpdate)
                    {//get mid messages from VU
                        vumessages = vu.GetVUMessages(ref ids);
                    }
                }

                // Check for new messages
                XMLWrapper messageXML = new XMLWrapper();

                try
                {
                    // When the file is missing, no merge happens, but the save below still runs on
                    // the empty wrapper.
                    if (File.Exists(_strMessageXMLPath))
                    {
                        string fileString = Utilities.DecryptFile(_strMessageXMLPath);
                        messageXML.LoadXml(fileString);

                        //Add hot topic messages to local storage
                        if (listHotTopicsMessages != null)
                        {
                            foreach (TopicMessage item in listHotTopicsMessages)
                            {
                                // Each hot topic is converted, then stored and counted as new only
                                // when no stored tip has the same title.
                                WelbeLio.APIs.MessageDetail detail = HotTopicsMsgConvertion(item);
                                bool bExisted = CheckExistedHottopicMessage(ref messageXML, detail);
                                if (!bExisted)
                                {
                                    AddLocalMessageNode(detail, ref messageXML);
                                    // The in-memory lists are updated only in the tray process.
                                    if (WelbeLio.App.AppCore.HostProcess == WelbeLio.App.VCHostProcess.VCTray)
                                    {
                                        UpdatePLMessageStatus(detail, true);
                                    }
                                    if (detail.Level == WelbeLio.APIs.MessageLevel.High)
                                    {
                                        newMsgAsHighPriority = true;
                                    }
                                    else
                                    {
                                        newMsgNotAsHighPriority = true;
                                    }
                                }
                            }
                        }

                        // Loads the stored important entries so that any whose VUMsgId is absent
                        // from the VU id list can be removed. With ids {a, b} and stored {a, c},
                        // entry c is deleted from the XML and the list.
                        ParseMessage(WelbeLio.APIs.MessageType.ImportantInformation, ref messageXML, ref temporaryImportMessages);
                        bool exsited = false;
                        for (int j = 0; j < temporaryImportMessages.Count; j++)
                        {
                            exsited = false;
                            if (ids != null)
                            {
                                foreach (string id in ids)
                                {
                                    if (String.Equals(id, temporaryImportMessages[j].VUMsgId))
                                    {
                                        exsited = true;
                                        break;
                                    }
                                }

                                if (!exsited)
                                {
                                    DeleteMessage(temporaryImportMessages[j], ref messageXML);
                                    DeletePLMessage(temporaryImportMessages[j]);
                                }
                            }
                        }
                        // Deletions are saved and re-encrypted before the VU merge; the wrapper is
                        // saved again at the end.
                        bool isSave = messageXML.SaveXml(_strMessageXMLPath);
                        if (isSave)
                        {
                            Utilities.EncrypteFile(_strMessageXMLPath);
                        }

                        temporaryImportMessages.Clear();
                        // Re-parsed after the deletions so the comparisons below see only
                        // surviving entries.
                        ParseMessage(WelbeLio.APIs.MessageType.ImportantInformation, ref messageXML, ref temporaryImportMessages);
                        //Add mid messages to local storage XML file
                        if (vumessages != null)
                        {
                            foreach (WelbeLio.APIs.MessageDetail detail in vumessages)
                            {
                                bool bExisted = false;
                                bool bUpdate = false;
                                for (int i = 0; i < temporaryImportMessages.Count; i++)
                                {
                                    // Same VU id with a newer Received means update, the same id
                                    // otherwise means skip, and no match means add. A stored entry
                                    // at T1 and an incoming one at T2 > T1 is updated; equal times
                                    // are left alone.
                                    if (String.Equals(detail.VUMsgId, temporaryImportMessages[i].VUMsgId) && detail.Recieved > temporaryImportMessages[i].Recieved)
                                    {
                                        bUpdate = true;
                                        break;
                                    }
                                    else if (String.Equals(detail.VUMsgId, temporaryImportMessages[i].VUMsgId))
                                    {
                                        bExisted = true;
                                        break;
                                    }
                                }
                                if (bUpdate)
                                {
                                    UpdateLocalMessageAttribute(detail, ref messageXML);
                                    if (WelbeLio.App.AppCore.HostProcess == WelbeLio.App.VCHostProcess.VCTray)
                                    {
                                        UpdatePLMessageStatusForVU(detail, false);
                                    }
                                    if (detail.Level == WelbeLio.APIs.MessageLevel.High)
                                    {
                                        newMsgAsHighPriority = true;
                                    }
                                    else
                                    {
                                        newMsgNotAsHighPriority = true;
                                    }
                                }
                                else if (!bExisted)
                                {
                                    AddLocalMessageNode(detail, ref messageXML);
                                    if (WelbeLio.App.AppCore.HostProcess == WelbeLio.App.VCHostProcess.VCTray)
                                    {
                                        UpdatePLMessageStatus(detail, true);
                                    }
                                    if (detail.Level == WelbeLio.APIs.MessageLevel.High)
                                    {
                                        newMsgAsHighPriority = true;
                                    }
                                    else
                                    {
                                        newMsgNotAsHighPriority = true;
                                    }
                                }
                            }
                        }
                    }

                    //Save changes
                    bool isSaveLocalFile = false;
                    // Final save of all merges, followed by re-encryption.
                    isSaveLocalFile = messageXML.SaveXml(_strMessageXMLPath);
                    if (isSaveLocalFile)
                    {
                        Utilities.EncrypteFile(_strMessageXMLPath);
                    }
                    //add notification description for hot topics and tips & trick
                    SetFakeImoportantMessages();
                    SetHottopicsTipsAndTricks();
                    // Notify user if authorized
                    string notifiMessageText = GetL10nResource("14.01_Notification_4");
                    bool ifSendNotification = false;
                    // Notify is on and high-only is off: any new message triggers a notification.
                    // Notify and high-only are both on: only a new High message does. With notify
                    // off, nothing is sent.
                    if (isNotifyNewInfo && !isLowNewsPriority)
                    {
                        if (newMsgAsHighPriority || newMsgNotAsHighPriority)
                        {
                            This._notification.NotifyUserAsync(false, notifiMessageText, "ViewMessages", WelbeLio.APIs.NotificationType.Information, WelbeLio.APIs.ToastDuration.Standard, "");
                            ifSendNotification = true;
                        }
                    }
                    if (newMsgAsHighPriority && isNotifyNewInfo && isLowNewsPriority)
                    {
                            This._notification.NotifyUserAsync(false, notifiMessageText, "ViewMessages", WelbeLio.APIs.NotificationType.Information, WelbeLio.APIs.ToastDuration.Standard, "");
                            ifSendNotification = true;
                    }
                    // In the host process, a sent notification also asks the UI to refresh, but
                    // only when exactly one UI process runs in the active session.
                    if (WelbeLio.App.AppCore.HostProcess == WelbeLio.App.VCHostProcess.VCHost)
                    {
                        if (ifSendNotification && IsUIOpen())
                        {
                            System.Diagnostics.Process.Start("norlalia.exe", "-refreshmessagepage");
                        }
                    }
                }
                catch
                {
                }
            }// lock
        }

        /// <summary>
        /// Check whether the shell UI is running in the active session.
        /// </summary>
        /// <returns>true if exactly one shell process is running</returns>
        private bool IsUIOpen()
        {
            // Only a count of exactly one counts as open, so zero or several running processes
            // both give false.
            bool bRet = false;
            int count = VCCommonFunc.Instance.IsProcessExistsInActiveSession(NORLALIANAME);
            if (count == 1)
            {
                bRet = true;
            }
            return bRet;
        }

        private string GetL10nResource(string key)
        {
            // A missing resource falls back to the key in brackets, so "x" shows as "[x]".
            object value = _localizationService.GetLocalizedResource("MessageBL", key) ?? string.Format("[{0}]", key);
            return value.ToString();
        }
        private WelbeLio.APIs.MessageDetail HotTopicsMsgConvertion(TopicMessage msg)
        {
            // Critical maps to High and every other priority to Medium. DatePost is read as four
            // year digits, then two month digits, then two day digits. Other lengths, empty values
            // or unparsable digits give today. Each conversion gets a new Guid and no VUMsgId, so
            // stored tips are recognised by title only.
            CultureInfo usFormat = new CultureInfo("en-US");
            WelbeLio.APIs.MessageLevel messageType = WelbeLio.APIs.MessageLevel.Low;
            if (msg.Priority == STRING_CRITICAL)
            {
                messageType = WelbeLio.APIs.MessageLevel.High;
            }
            else
            {
                messageType = WelbeLio.APIs.MessageLevel.Medium;
            }
            Guid messageId = Guid.NewGuid();

            DateTime datetime = DateTime.MinValue;

            try
            {
                if (!string.IsNullOrEmpty(msg.DatePost) && msg.DatePost.Length == 8)
                {
                    string year = msg.DatePost.Substring(0, 4);
                    string month = msg.DatePost.Substring(4, 2);
                    string day = msg.DatePost.Substring(6, 2);

                    // With an eight-character DatePost these substrings are never empty, so only
                    // the conversions and the DateTime constructor can fail.
                    if (!string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month) && !string.IsNullOrEmpty(day))
                    {
                        int iYear = Convert.ToInt32(year);
                        int iMonth = Convert.ToInt32(month);
                        int iDay = Convert.ToInt32(day);
                        datetime = new DateTime(iYear, iMonth, iDay, 0, 0, 0);
                    }
                }
                else
                {
                    datetime = DateTime.Today;
                }
            }
            catch
            {
                datetime = DateTime.Today;
            }

            WelbeLio.APIs.MessageDetail messagedetail = new WelbeLio.APIs.MessageDetail
            {
                Id = messageId,
                MessageType = WelbeLio.APIs.MessageType.TipsAndTricks,
                Recieved = datetime,
                Message = msg.Title,
                Level = messageType,
                Archive = false,
                Read = false,
                LinkUrl = msg.URL
            };
          
            return messagedetail;
        }

        /// <summary>
        /// Delete the record from local storage based on its VU message id
        /// </summary>
        public bool DeleteMessage(WelbeLio.APIs.MessageDetail md, ref XMLWrapper xmlWrapper)
        {
            bool bRet = false;
            try
            {
                // Deletes the child under the important node whose VUMsgId attribute equals the
                // message's id. Returns false if the node is missing or an exception occurs.
                XMLWrapper startNode = xmlWrapper.FindChild(IMPORTANTINFORMATION);//MessageType.ImportantInformation
                if (startNode != null)
                {
                    //Find tag and delete the specific child
                    bRet = startNode.DeleteChild(VUMSGID, md.VUMsgId);
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Sorts in place. Entries are ordered newest first, then grouped by level, and the groups
        /// are ordered by the enum's underlying value, largest first. GroupBy keeps element order
        /// inside each group, so each level stays newest first. With A(low value, T3), B(high
        /// value, T1) and C(low value, T2), the result is B, A, C.
        /// </summary>
        private void SortMessageDetailArray(ref WelbeLio.APIs.MessageDetail[] msgArray)
        {
            if (msgArray.Length > 0)
            {
                try
                {

                    var sortedByDate = msgArray.OrderByDescending(msg => msg.Recieved);
                    var sortedMessages = sortedByDate.GroupBy(msg => new
                    {
                        Level = msg.Level
                    }).OrderByDescending(g => g.Key.Level)
                    .Select(g => new
                    {
                        Level = g.Key,
                        Numbers = g
                    });


                    int i = 0;
                    foreach (var group in sortedMessages)
                    {
                        foreach (var item in group.Numbers)
                        {
                            // The sorted items are written back into the same array, overwriting
                            // it from index 0.
                            msgArray[i] = item;
                            i++;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion // End of Private Methods 
    }
}
