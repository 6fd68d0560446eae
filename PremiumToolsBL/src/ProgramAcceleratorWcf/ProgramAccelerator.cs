/*
 * Exposes the drive-based program optimization tool through one class with two modes. Outside the
 * admin host it reaches the host through VCAdminProgramAcceleratorProxy, which pushes the UI
 * culture, calls VCCommonFunc.Instance.OpenVCAdminServic and opens or rebuilds the named-pipe
 * proxy. Queries and commands then go to the host, and its callbacks arrive here and go to
 * LocalCallback. Inside the admin host it holds a ProgramAcceleratorImpl and answers calls
 * directly. There it sends callbacks to the calling client only while CanCommunicate reports the
 * client channel usable. Non-empty optimization results are written to a file in the admin process
 * instead of being sent.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio.WcfLocalization;
using WelbeLio.Localization;
using WelbeLio.WcfHelper;
using WelbeLio.App;
using PELVOVANIntegrations.Tools;
using System.Collections.Specialized;
using System.ServiceModel;
using JalreZa;
using JalreZa.ProgramAcceleratorWcf;
using WelbeLio;
using WelbeLio.StateManager;
using WelbeLio.Logger;
using MiteVel.Utilities.VCUtilities;
using System.IO;
using System.Xml;
using System.Security.Cryptography;


namespace PremiumToolsBL.ProgramAcceleratorWcf
{
    /// <summary>
    /// Reentrant lets a callback arrive while a call from this object to the host is still waiting
    /// for its reply.
    /// </summary>
    [Export(typeof(IProgramOptimizer))]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgramAccelerator : TalneniaBase, IProgramOptimizer, IProgramOptimizerCallBack
    {

        /// <summary>
        /// Set only in the admin process, to the context of the creating call. CanCommunicate and
        /// the callbacks read its channel.
        /// </summary>
        OperationContext _context;
        private ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

        /// <summary>
        /// Set only in the admin process. A non-null value routes every query and command to it.
        /// </summary>
        ProgramAcceleratorImpl _impl;
        /// <summary>
        /// Latched to true by LostChannel once the client channel starts closing, closes or faults.
        /// It is never reset for this instance.
        /// </summary>
        bool _isClientDown;

        /// <summary>
        /// In the client process this starts as an unopened proxy from the constructor. The first
        /// getter read returns it as is, and the first call through it opens the channel. The
        /// getter rebuilds it only after it closes or faults.
        /// </summary>
        ProgramAcceleratorProxy _proxy;

        #region IOptimizer properties

        /// <summary>
        /// AllowDefault lets composition leave this null. The proxy getter then fetches it from the
        /// application service.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        ILocalizationVCAdminServiceContract _localizationVCAdminService;

        [Import]
        ILocalizationSupport _LocalizationSupport;

        /// <summary>
        /// Returns an opened proxy to the admin service, or null when the service cannot be
        /// reached. The UI culture is pushed before connecting. Every call builds a fresh proxy
        /// only when the current one is closed, closing or faulted. Any exception clears _proxy,
        /// so the next call builds a fresh proxy.
        /// </summary>
        ProgramAcceleratorProxy VCAdminProgramAcceleratorProxy
        {
            get
            {
                try
                {
                    if (_localizationVCAdminService == null)
                    {
                        _localizationVCAdminService = AppCore.ApplicationService.GetInstanceOf<ILocalizationVCAdminServiceContract>();
                    }

                    _localizationVCAdminService.SetUICultureInfo(_LocalizationSupport.GetCurrentCultureName());


                    // When this returns false, nothing is built or rebuilt, and the current
                    // _proxy, which may be non-null, is returned unchanged.
                    if (VCCommonFunc.Instance.OpenVCAdminServic() == true)
                    {
                        if (_proxy == null)
                        {
                            _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
                            // WaitForVCAdminEvent may replace _proxy through its ref parameter, so
                            // the Abort on failure acts on the last instance it built.
                            if (!ProgramAcceleratorProxy.WaitForVCAdminEvent(new InstanceContext(this), ref _proxy))
                            {
                                _proxy.Abort();
                                _proxy = null;
                            }
                        }
                        else
                        {
                            if (_proxy.State == CommunicationState.Closed ||
                            _proxy.State == CommunicationState.Closing ||
                            _proxy.State == CommunicationState.Faulted)
                            {
                                // The dead proxy is aborted rather than closed, because Close on a
                                // faulted WCF channel throws.
                                _proxy.Abort();
                                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
                                if (!ProgramAcceleratorProxy.WaitForVCAdminEvent(new InstanceContext(this), ref _proxy))
                                {
                                    _proxy.Abort();
                                    _proxy = null;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    _proxy = null;
                }
                return _proxy;
            }
        }

        #endregion

        public ProgramAccelerator( )
        {
            // In the client process the proxy is built with this object as callback target but
            // left unopened.
            if (AppCore.HostProcess != WelbeLio.App.VCHostProcess.eVCAdmin)
                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
            else 
            {
                //create service impl part
                _context = OperationContext.Current;
                // In the admin process the instance must be created during a WCF call, because
                // OperationContext.Current is dereferenced here. These three handlers let
                // callbacks stop once the client goes away.
                _context.Channel.Closing += new EventHandler(LostChannel);
                _context.Channel.Closed += new EventHandler(LostChannel);
                _context.Channel.Faulted += new EventHandler(LostChannel);
                // The implementation receives this object as its callback target, so its progress
                // and results pass through the callback methods below.
                _impl = ProgramAcceleratorImpl.GetInstance(this);
            }
            
        }

        void LostChannel(object sender, EventArgs e)
        {
            _isClientDown = true;
        }

        #region IOptimizer Implementations

        public override string ToolName
        {
            get 
            {
                return "ProgramAccelerator";
            }
        }

        public override string ToolDescription
        {
            get 
            {
                return "Program Optimization";
            }
        }

        public bool IsOptimizing()
        {
            // A non-null _impl means this instance is in the admin process, so calls go to _impl.
            if (_impl != null)
                return _impl.IsOptimizing();

            bool result = false;
            // The getter is read once for the test and again for the call. Each read pushes the
            // culture and may reconnect. False is returned when no proxy is available.
            if (VCAdminProgramAcceleratorProxy != null)
                result = VCAdminProgramAcceleratorProxy.IsOptimizing();
            return result;
        }

        public string GetCurrentDrive()
        {
            if (_impl != null)
                return _impl.GetCurrentDrive();

            // An empty string comes back when no proxy is available or when the proxy catches and
            // logs a failure.
            string result = string.Empty;
            if (VCAdminProgramAcceleratorProxy != null)
                result = VCAdminProgramAcceleratorProxy.GetCurrentDrive();
            return result;
        }

        #region IProgramOptimizer Members

        /// <summary>
        /// Must be set in the client process before work starts, because callbacks there use it
        /// without a null check.
        /// </summary>
        public IProgramOptimizerCallBack LocalCallback
        {
            get;
            set;
        }

        public bool StartAnalyze(char drive, StringDictionary options)
        {
            // Returns false when neither the local implementation nor a host proxy is available.
            // In the client process a proxy failure also yields false, because the proxy catches
            // and logs it.
            bool result = false;

            if (_impl != null)
            {
                result = _impl.StartAnalyze(drive, options);
            }
            else if (VCAdminProgramAcceleratorProxy != null)
            {
                result = VCAdminProgramAcceleratorProxy.StartAnalyze(drive, options);
            }

            return result;
        }

        public bool StartOptimize(char drive, StringDictionary options)
        {
            bool result = false;
            if (_impl != null)
            {
                result = _impl.StartOptimize(drive, options);
            }
            else if (VCAdminProgramAcceleratorProxy != null)
            {
                result = VCAdminProgramAcceleratorProxy.StartOptimize(drive, options);
            }

            return result;
        }

        public void Cancel()
        {
            if (_impl != null)
            {
                _impl.Cancel();
            }
            else if (VCAdminProgramAcceleratorProxy != null)
            {
                VCAdminProgramAcceleratorProxy.Cancel();
            }

            // The SelfHelp lock is released after the cancel request in either process, even when
            // no proxy could be reached.
            if(AppCore.StateManager.IsLocked(LockType.SelfHelp))
            {
                AppCore.StateManager.ReleaseLock(LockType.SelfHelp);
            }
        }

        public bool IsAnalyzing()
        {
            if (_impl != null)
                return _impl.IsAnalyzing();

            bool result = false;
            if (VCAdminProgramAcceleratorProxy != null)
                result = VCAdminProgramAcceleratorProxy.IsAnalyzing();
            return result;
        }

        #endregion

        #region IProgramOptimizerCallBack Members

        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            if (_proxy != null)
            {
                LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
            else
            {
                // In the admin process a callback is skipped when the client channel is unusable,
                // instead of being sent on a dead channel.
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnProgress(operation,
                          percent, overallPercent, message, isIndeterminate);

                }
            }            
        }

        public void OnOptimizeComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnOptimizeComplete(result);
            }
            else 
            {
                if (CanCommunicate())
                {
                    try
                    {
                        //save the result to file
                        string strFileResult = string.Empty;
                        // A non-empty result must be well-formed XML. It is saved to
                        // OptimizeResult.xml under VCProgramDataPath and replaced with an empty
                        // string, so the client never receives the XML itself. Example: result
                        // "<r/>" is written to the file, and OnOptimizeComplete("") goes to the
                        // client.
                        if (!string.IsNullOrEmpty(result))
                        {
                            strFileResult = Path.Combine(VCPathManager.VCProgramDataPath, "OptimizeResult.xml").ToString();
                            XmlDocument resultDoc = new XmlDocument();
                            resultDoc.LoadXml(result);
                            resultDoc.Save(strFileResult);
                            result = string.Empty;
                        }

                        // Any failure in parsing, saving or sending is swallowed by the catch
                        // below. When parsing or saving fails, the client gets no completion
                        // callback at all.
                        var callbackChannel = _context.GetCallbackChannel<IProgramOptimizerCallBack>();
                        callbackChannel.OnOptimizeComplete(result);
                    }
                    catch
                    {  
                    }
                }
            }            
        }

        public void OnAnalyzeComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnAnalyzeComplete(result);
            }
            else
            {
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnAnalyzeComplete(result);
                }
            }            
        }

        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolStart(tool, operation);
            }
            else
            {
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnToolStart(tool, operation);
                }
            }            
        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolEnd(tool, operation);
            }
            else
            {
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnToolEnd(tool, operation);
                }
            }            
        }

        /// <summary>
        /// Bitmap payloads can be large, so the OnImage operations get a raised
        /// MaxItemsInObjectGraph on both the host and the proxy.
        /// </summary>
        public void OnImageChanged(byte volume, byte[] bitmap)
        {
            if (_proxy != null)
            {
                LocalCallback.OnImageChanged(volume, bitmap);
            }
            else
            {
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnImageChanged(volume, bitmap);
                }
            }            
        }

        public void OnImageComplete(byte volume, string data)
        {
            if (_proxy != null)
            {
                LocalCallback.OnImageComplete(volume, data);
            }
            else
            {
                if (CanCommunicate())
                {
                    _context.GetCallbackChannel<IProgramOptimizerCallBack>().OnImageComplete(volume, data);
                }
            }
        }

        #endregion

        #endregion

        private void PrepareProxy(ref ProgramAcceleratorProxy _proxy)
        {
            if (_proxy.State == CommunicationState.Closed ||
                _proxy.State == CommunicationState.Closing ||
                _proxy.State == CommunicationState.Faulted)
            {
                _proxy = new ProgramAcceleratorProxy(new InstanceContext(this));
            }
        }

        /// <summary>
        /// Returns true only while the client channel is not faulted, closed or closing and
        /// LostChannel has not fired. It reads _context, so it applies only in the admin process.
        /// </summary>
        private bool CanCommunicate()
        {
            return ((_context.Channel.State != CommunicationState.Faulted &&
               _context.Channel.State != CommunicationState.Closed &&
               _context.Channel.State != CommunicationState.Closing) && !_isClientDown);
        }
    }    
}
