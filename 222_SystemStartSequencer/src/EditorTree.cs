using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Description;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// This class implements the ISystemStartSequencer ServiceContract.
    /// The service contract is how other clients communicte with this service.
    ///
    /// A single instance of this class serves all the applications.
    /// </summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single, ConcurrencyMode=ConcurrencyMode.Single)]
    public class EditorTree : ISystemStartSequencer
    {
        #region Trace

        private static readonly SeverityTraceSource TraceSource =
           new SeverityTraceSource("SystemStartSequencer", SourceLevels.Information, true, false);

        #endregion

        #region Events

        /// <summary>
        /// raised with the overall percentage started when an application
        /// reports its start progress.
        /// </summary>
        public event Domain rootHandler;

        /// <summary>
        /// raised with the lowest percentage closed when an application
        /// reports its close progress.
        /// </summary>
        public event WindowSite firstGenerator;

        #endregion

        #region Private Members

        /// <summary>
        /// settings of each application, keyed by app id.
        /// </summary>
        private readonly Dictionary<string, ActivatorType> packageQuery = new Dictionary<string, ActivatorType>();

        /// <summary>
        /// stores client notifcation callback channels.
        /// </summary>
        private readonly Dictionary<string, ISystemStartSequencerCallback> bufMap = new Dictionary<string, ISystemStartSequencerCallback>();

        #endregion

        #region Startup/Shutdown
		
        /// <summary>
        /// Protected Constructor
        /// </summary>
        protected EditorTree()
        {
        }

        #endregion

        #region DisposeActivator

        /// <summary>
        /// Ask the client registered with the given app id to print
        /// its stack trace to its log file.
        /// </summary>
        public void DisposeActivator(string lastLine)
        {
            // Connect to the callback of a the client using that appId
            ISystemStartSequencerCallback emitter;
            // The callback is looked up under the lock but invoked outside it, so a slow or
            // blocking client call does not hold up registrations from other clients.
            lock (bufMap)
            {
                bufMap.TryGetValue(lastLine, out emitter);
            }

            // An id that never called in has no callback; that case is only traced, no exception
            // reaches the caller.
            if (emitter != null)
            {
                emitter.PrintStacktraceToLogfile();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "AskAppToDumpStack: failed to find app with App ID {0}", lastLine);
            }
        }

        #endregion

        #region FindConfig

        /// <summary>
        /// Get the settings for the supplied id, creating them
        /// if they don't exist yet.
        /// </summary>
        private ActivatorType FindConfig( string lastLine )
        {
            ActivatorType matcher;

            // Lookup and insert happen under one lock so two concurrent calls for a new id cannot
            // both add it, which would make Dictionary.Add throw.
            lock (packageQuery)
                if (!packageQuery.TryGetValue(lastLine, out matcher))
                {
                    // Settings are created on first contact and never removed here, so every id
                    // ever seen stays in the progress calculations.
                    matcher = new ActivatorType(lastLine);
                    packageQuery.Add(lastLine, matcher);
                }
            return matcher;
        }

        #endregion

        #region NavigateActivator

        /// <summary>
        /// Get an existing activator for the supplied lastLine.
        /// If one doesn't exist, it returns 'null'
        /// (does not create one if one doesn't already exist)
        /// </summary>
        private ActivatorType NavigateActivator( string lastLine )
        {
            ActivatorType ret;

            // Unlike FindConfig this never creates settings, so restart and dump requests for
            // unknown ids are reported rather than registering a new app.
            lock (packageQuery)
            {
                packageQuery.TryGetValue(lastLine, out ret);
            }

            return ret;
        }

        #endregion

        #region DeleteBuilder

        /// <summary>
        /// Stores the calling client's callback channel under the given id, replacing any earlier
        /// one so a reconnecting client gets the newest channel.
        /// </summary>
        private void DeleteBuilder(string lastLine)
        {
            lock (bufMap)
            {
                // Outside a WCF operation there is no current context and no callback to record,
                // so nothing is stored.
                if (OperationContext.Current != null)
                {
                    ISystemStartSequencerCallback emitter =
                        OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>();

                    if (emitter != null)
                    {
                        if (bufMap.ContainsKey(lastLine))
                        {
                            bufMap[lastLine] = emitter;
                        }
                        else
                        {
                            bufMap.Add(lastLine, emitter);
                        }
                    }
                }
            }
        }

        #endregion

        #region Ping

        /// <summary>
        /// Updates that this particular application is being hosted
        /// within this SSS window
        /// </summary>
        public void Ping(string appId, bool is64BitProcess)
        {
            // The callback is recorded before the settings are touched, so the client can be
            // reached by close and dump calls as soon as it has pinged.
            DeleteBuilder(appId);

            ActivatorType settings = FindConfig(appId);

            settings.ProcessBitness = is64BitProcess
                ? IconInfo.fontID
                : IconInfo.userDataID;

            settings.ClearPackage();
        }

        /// <summary>
        /// Records a ping from the GUI of this particular application.
        /// </summary>
        public void PingGui(string appId)
        {
            DeleteBuilder(appId);

            ActivatorType settings = FindConfig(appId);

            settings.SelectDrive();
        }

        #endregion

        #region StartProgress

        /// <summary>
        /// Updates that this particular application has started
        /// </summary>
        public void StartProgress(string appId, bool is64BitProcess, int percent)
        {
            // Ensures the settings exist before the callback is stored; ClearPackage looks them up
            // again itself.
            FindConfig(appId);

            DeleteBuilder(appId);

            ClearPackage(
                appId,
                is64BitProcess ? IconInfo.fontID : IconInfo.userDataID,
                percent);
        }

        #endregion

        #region FlagError

        /// <summary>
        /// Flags that an application has faulted
        /// </summary>
        public void FlagError(
            string appId,
            string ex)
        {
            // The fault flag is set before the callback is recorded and the error is traced.
            FindConfig(appId).Faulted = true;

            DeleteBuilder(appId);

            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Critical Error in application {0}: {1}",
                appId,
                ex);
        }

        #endregion

        #region ClearPackage
        /// <summary>
        /// The parameter names do not match their use: userDataID is the bitness and fontID is the
        /// percentage started.
        /// </summary>
        internal void ClearPackage( string lastLine, IconInfo userDataID, int fontID)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Application {0} reports {1}% started", lastLine, fontID);

            ActivatorType setting = FindConfig(lastLine);

            setting.PercentStarted = fontID;

            // An unknown bitness never overwrites a value already known from an earlier ping or
            // report.
            if (userDataID != IconInfo.lastLine)
            {
                setting.ProcessBitness = userDataID;
            }

            List<ActivatorType> settingsList = EditImage();

            // Averages the percentages of the apps marked IncludeInProgress.
            // With none included no progress is reported.
            int includedCount = settingsList.Count(settings => settings.IncludeInProgress);
            if (includedCount == 0)
            {
                return;
            }
            int percentage = settingsList.Where(settings => settings.IncludeInProgress).Sum(settings => settings.PercentStarted) / includedCount;

            // The event is raised with its subscribers read directly from the field.
            if (rootHandler != null)
            {
                rootHandler(percentage);
            }
        }

        #endregion

        #region CloseProgress

        /// <summary>
        /// updates that the application has completed shutdown
        /// </summary>
        public void CloseProgress(string appId, bool is64BitProcess, int percent)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Application {0} reports {1}% closed", appId, percent);

            DeleteBuilder(appId);

            ActivatorType settings = FindConfig(appId);

            // FindConfig always returns settings, so this test never fails.
            if (settings != null)
            {
                settings.PercentClosed = percent;
            }

            List<ActivatorType> settingsList = EditImage();

            // Overall close progress is the slowest app: apps at 100, 40 and 80 give 40.
            // FindConfig above guarantees the list has at least one entry, so Min does not throw.
            int percentage = settingsList.Min(setting => setting.PercentClosed);

            // The delegate is copied first so a subscriber removed on another thread cannot leave
            // a null between the test and the call.
            WindowSite dg = firstGenerator;
            if (dg != null)
            {
                dg(percentage);
            }
        }

        #endregion

        #region RequestGcDump

        /// <summary>
        /// Mark that a GC dump is required
        /// </summary>
        public virtual void RequestGcDump(string appId)
        {
            // Dump requests are honoured only when one of these two process flags is set;
            // otherwise they are only traced.
            if (!ProcessUtil.ListNetwork && !ProcessUtil.ViewTeltanex)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "RequestGcDump: GC dump request for app with ID \"{0}\" ignored as not on a console.",
                    appId);
                return;
            }

            ActivatorType settings = NavigateActivator(appId);

            if( settings != null)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "RequestGcDump: GC dump request for app with ID \"{0}\" received.",
                    appId);
                settings.GcDumpRequested = true;

                // The flag is set on the settings before the notification so whatever reacts to it
                // sees the request.
                SelectionResolver.ViewTextFile.DisconnectStub(appId);
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestGcDump: no application with ID \"{0}\" was found.",
                    appId);
            }
        }

        #endregion

        #region RequestExit

        /// <summary>
        /// Does nothing here; the hosting subclass overrides it to run its shutdown on a background
        /// task.
        /// </summary>
        public virtual void RequestExit()
        {
        }
        #endregion

        #region RequestExitAndShutdown
        /// <summary>
        /// shutdown this SSS and all outstanding apps
        /// </summary>
        public virtual void RequestExitAndShutdown()
        {
        }

        #endregion

        #region RequestRestart

        /// <summary>
        /// Marks that an sub application wants to restart
        /// </summary>
        public void RequestRestart(
            string appId,
            string reason)
        {
            // Restart requests from ids that never registered are traced and ignored rather than
            // creating settings.
            ActivatorType settings = NavigateActivator(appId);

            if (settings != null)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "RequestRestart: restart request for app with ID \"{0}\" Reason \"{1}\" received.",
                    appId,
                    reason);
                settings.RestartRequested = true;

                SelectionResolver.ViewTextFile.DisconnectStub(appId);
            }
            else
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RequestRestart: no application with ID \"{0}\" was found.",
                    appId);
            }
        }

        #endregion

        #region SelectDrive

        /// <summary>
        /// Get the required settings object.
        /// </summary>
        /// <param name="lastLine">id for configuration to return the settings for</param>
        /// <returns>settings to this configuration</returns>
        public ToolbarSettings SelectDrive( string lastLine )
        {
            // Creates settings for an id not seen before, so callers always get a non-null object.
            return FindConfig(lastLine);
        }

        #endregion

        #region CheckView

        public void CheckView()
        {
            List<ActivatorType> settingsList = EditImage();

            foreach (ActivatorType it in settingsList)
            {
                it.EditImage();
            }
        }

        #endregion

        #region ResolveMethod

        public void ResolveMethod()
        {
            List<ActivatorType> settingsList = EditImage();

            foreach (ActivatorType it in settingsList)
            {
                it.CheckView();
            }
        }

        #endregion

        #region EditTreeNode

        /// <summary>
        /// called to tell the client with the given app id to close
        /// </summary>
        public void EditTreeNode(string lastLine)
        {
            // Connect to the callback of a the client using that appId
            ISystemStartSequencerCallback emitter;
            lock (bufMap)
            {
                bufMap.TryGetValue(lastLine, out emitter);
            }

            if (emitter != null)
            {
                emitter.Close();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "NotifyClose: failed to find app with App ID {0}", lastLine);
            }
        }

        #endregion

        #region NotifyBeginClose

        /// <summary>
        /// called to tell the client with the given app id to begin closing
        /// </summary>
        public void AllocateForm(string lastLine)
        {
            // Connect to the callback of a the client using that appId
            ISystemStartSequencerCallback emitter;
            lock (bufMap)
            {
                bufMap.TryGetValue(lastLine, out emitter);
            }

            if (emitter != null)
            {
                emitter.BeginClose();
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "NotifyBeginClose: failed to find app with App ID {0}", lastLine);
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Get a thread safe copy of the configuraitons list
        /// </summary>
        private List<ActivatorType> EditImage()
        {
            // Callers iterate a copy so they need not hold the dictionary lock while calling into
            // each settings object.
            var list = new List<ActivatorType>();
            lock (packageQuery)
                list.AddRange(packageQuery.Values);

            return list;
        }
        #endregion

        #region Delegates

        public delegate void WindowSite(int closePercent);
        #endregion

        public void EditClient()
        {
            List<ActivatorType> packages = EditImage();

            foreach (ActivatorType package in packages)
            {
                package.DeleteBuilder();
                Console.WriteLine();
            }
        }


    }
}
