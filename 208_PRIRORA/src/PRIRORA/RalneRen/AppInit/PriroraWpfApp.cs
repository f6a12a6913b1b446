using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.RalneRen;
using PRIRORA.GUIUtils;
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.RalneRen.AppInit
{
    /// <summary>
    /// Base class for all PRIRORA C# WPF Applications.
    /// 
    /// To use this class:
    /// * Define a class which derives from this class
    /// * Provide an implementation of ConfigureNetworkGroupSettings()
    /// * Call AppStartup() from the WPF application's startup event
    ///   
    /// The base class will then:
    /// * Add the WPF initialisation sections, performing the non-dispatcher
    ///   initialisation separately from the dispatcher initialisation
    /// * Show the main window on the dispatcher once initialisation is complete
    /// * Shut down the WPF application when shutdown tasks are performed
    /// </summary>
    public abstract class PriroraWpfApp : TempestApp
    {
        /// <summary>
        /// Application being run
        /// </summary>
        private Application m_app;

        /// <summary>
        /// Application to run
        /// </summary>
        protected Application App
        {
            get { return m_app; }
            private set { m_app = value; }
        }

        /// <summary>
        /// Derived classes configure the network group settings here.
        /// </summary>
        protected abstract void ConfigureNetworkGroupSettings(PRIRORA.TalbeVik.InitParameters parameters);

        /// <summary>
        /// Where to save args
        /// </summary>
        private string[] m_args;

        /// <summary>
        /// Startup WPF application
        /// </summary>
        /// <param name="app"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void AppStartup(Application app, object sender, StartupEventArgs args)
        {
            // If any step fails, the error is logged and then rethrown, so startup still fails for
            // the caller.
            try
            {
                // Must be set before PerformInit. GetStartupArgs reads this field, and App is used
                // by later steps such as showing the window and shutdown.
                m_args = args.Args;
                this.App = app;

                // Now run our app
                PerformInit();
            }
            catch (Exception e)
            {
                bool severityInitSuccess;
                // Uses the trace only once severity init has reported success. Before that point,
                // including when the parameter is absent, output goes to the console.
                if (InitParameters.TryGetParameter("InitTelnetAndSeverity.SeverityInitialised", out severityInitSuccess) &&
                    severityInitSuccess)
                {
                    TalbeVik.PriroraApp.s_trace.TraceEvent(TraceEventType.Critical, 0, "PriroraWpfApp.AppStartup failed with {0}", e);
                }
                else
                {
                    Console.WriteLine("PriroraWpfApp.AppStartup failed with {0}", e);
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Configure initialisation order
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            // The base order is built first. AddWpfInitSections positions its sections relative to
            // the base Begin section, so that section must already exist.
            base.ConfigureInitOrder();

            AddWpfInitSections();
        }

        /// <summary>
        /// Override this to configure initialisation parameters
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            // Base parameters come first, and these entries are added after them.
            base.ConfigureInitParameters();

            //Add parameters
            InitParameters.AddParameter("AddMainThreadToThreadManager.ThreadName", "Dispatcher");
            // The unhandled exception registration is asked to include dispatcher exceptions as
            // well.
            InitParameters.AddParameter("RegisterForUnhandledExceptions.IncludeDispatcherExceptions", true);
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.Begin" init section
        /// </summary>
        protected TalbeVik.InitSection GetWpfAppBeginInitSection()
        {
            // The name must match the one given in AddWpfInitSections. These getters let derived
            // classes add their own elements to the WPF sections.
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.Begin");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.NonDispatcherInit" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppNonDispatcherInitSection()
        {
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.NonDispatcherInit");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.NonDispatcherInit.Begin" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppNonDispatcherBeginInitSection()
        {
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.NonDispatcherInit.Begin");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.NonDispatcherInit.Middle" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppNonDispatcherMiddleInitSection()
        {
            // Elements added here run before the wait for dispatcher init completes.
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.NonDispatcherInit.Middle");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.NonDispatcherInit.End" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppNonDispatcherEndInitSection()
        {
            // Elements added here run after dispatcher init has completed.
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.NonDispatcherInit.End");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.DispatcherInit.Begin" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppDispatcherBeginInitSection()
        {
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.DispatcherInit.Begin");
        }

        /// <summary>
        /// Get access to the "PriroraWpfApp.DispatcherInit.Main" init section
        /// </summary>
        /// <returns></returns>
        protected TalbeVik.InitSection GetWpfAppDispatcherMainInitSection()
        {
            // Elements added here still run before the completion signal, because it is added with
            // AddFinal.
            return TopLevelInitSection.GetInitSection("PriroraWpfApp.DispatcherInit.Main");
        }

        /// <summary>
        /// Adds the WPF initialisation sections to the top level init section.
        /// </summary>
        private void AddWpfInitSections()
        {
            #region Init Section Creation
            // Runs right after the base Begin section and before any dispatcher or non-dispatcher
            // section. Dispatchers and profiling are ready before the derived network group
            // settings and the assigner.
            var wpfAppBeforeInit = new TalbeVik.InitSection("PriroraWpfApp.Begin");
            wpfAppBeforeInit.AddLast(CreateInitElement("CreateLocalDispatchers", CreateLocalDispatchers));
            wpfAppBeforeInit.AddLast(CreateInitElement("StartDispatcherProfiling", StartDispatcherProfiling));
            // This is a derived-class hook. It runs after dispatchers and profiling are set up and
            // before the assigner is initialised.
            wpfAppBeforeInit.AddLast(CreateInitElement("ConfigureNetworkGroupSettings", ConfigureNetworkGroupSettings));
            wpfAppBeforeInit.AddLast(CreateInitElement("InitialiseAssigner", InitialiseAssigner));
            TopLevelInitSection.AddAfter(GetAppBeginInitSection(), wpfAppBeforeInit);

            var wpfAppDispatcherInitBegin = new TalbeVik.InitSection("PriroraWpfApp.DispatcherInit.Begin");
            TopLevelInitSection.AddAfter(wpfAppBeforeInit, wpfAppDispatcherInitBegin);

            // Blocking section that runs the work which must stay off the dispatcher. It is placed
            // between DispatcherInit.Begin and DispatcherInit.Main, so the dispatcher-side
            // sections sit on either side of it in the top-level order.
            var dispatcherNotRoot = new TalbeVik.InitSection("PriroraWpfApp.NonDispatcherInit", onSeparateThread: true);

            var wpfAppNonDispatcherBeginSection = new TalbeVik.InitSection("PriroraWpfApp.NonDispatcherInit.Begin");
            wpfAppNonDispatcherBeginSection.AddLast(CreateInitElement("StartCmdInterp", StartCmdInterp));
            wpfAppNonDispatcherBeginSection.AddLast(CreateInitElement("AddCommonCommands", AddCommonCommands));
            wpfAppNonDispatcherBeginSection.AddLast(CreateInitElement("InitRalneRen", InitRalneRen));
            dispatcherNotRoot.AddLast(wpfAppNonDispatcherBeginSection);

            // The signal is added last to DispatcherInit.Main and the wait is added near the end
            // of NonDispatcherInit.Middle. This keeps the non-dispatcher work from running
            // SaveIniFiles' successors and the End section until the dispatcher-side init has
            // finished. Removing either half leaves the two sides out of step or leaves the wait
            // with nothing to release it.
            TalbeVik.PriroraApp.CreateInitEventSignalAndWaitPair("PriroraWpfApp.DispatcherInitComplete", out var wpfAppDispatcherInitSignal, out var wpfAppDispatcherInitWait);

            // A missing parameter leaves the flag false, so access control is added only when it
            // is configured as true. IsAssignerServer and HasProjectClient below follow the same
            // rule.
            InitParameters.TryGetParameter("AddWpfInitSections.HasTelnetAccessControl", out bool hasTelnetUserAndAccessControl);

            var wpfAppNonDispatcherMiddleSection = new TalbeVik.InitSection("PriroraWpfApp.NonDispatcherInit.Middle");
            if (hasTelnetUserAndAccessControl)
            {
                wpfAppNonDispatcherMiddleSection.AddLast(CreateInitElement("InitTelnetAccessControl", InitTelnetAccessControl));
            }
            wpfAppNonDispatcherMiddleSection.AddLast(CreateInitElement("InitGroupDebugging", InitGroupDebugging));
            wpfAppNonDispatcherMiddleSection.AddLast(CreateInitElement("EndInitialisation", EndInitialisation));
            wpfAppNonDispatcherMiddleSection.AddLast(CreateInitElement("SaveIniFiles", SaveIniFiles));
            // Progress reporting steps are 60 here and 100 at the end of the End section.
            wpfAppNonDispatcherMiddleSection.AddLast(CreateInitProgressReporter(60));
            // Blocks here until DispatcherInitComplete is signalled, so every step in the End
            // section, including showing the window, runs after dispatcher init.
            wpfAppNonDispatcherMiddleSection.AddLast(wpfAppDispatcherInitWait);
            dispatcherNotRoot.AddLast(wpfAppNonDispatcherMiddleSection);

            InitParameters.TryGetParameter("AddWpfInitSections.IsAssignerServer", out bool isAssignerServer);
            InitParameters.TryGetParameter("AddWpfInitSections.HasProjectClient", out bool hasProjectClient);

            var wpfAppNonDispatcherEndSection = new TalbeVik.InitSection("PriroraWpfApp.NonDispatcherInit.End");
            // ForceGc2 and WaitForProjectClientRestore are mutually exclusive. With a project
            // client, the restore wait is added and the forced collection is not. Without one, the
            // reverse holds.
            if (!hasProjectClient)
            {
                wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("ForceGc2", ForceGc2));
            }
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("StartThreadTest", StartThreadTest));
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("StartGarbageTest", StartGarbageTest));
            if (isAssignerServer)
            {
                wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("OpenAssignerService", OpenAssignerService));
            }
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("MakeDiscoverable", MakeDiscoverable));
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("WaitForAssignerClientsToConnect", WaitForAssignerClientsToConnect));
            if (hasProjectClient)
            {
                wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("WaitForProjectClientRestore", WaitForProjectClientRestore));
            }
            // Runs after discovery and the client waits, so the window appears only once those
            // steps have returned.
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("ShowAppWindow", ShowAppWindowOnDispatcher));
            wpfAppNonDispatcherEndSection.AddLast(CreateInitElement("CompleteTrace", CompleteTrace));
            wpfAppNonDispatcherEndSection.AddLast(CreateInitProgressReporter(100));
            dispatcherNotRoot.AddLast(wpfAppNonDispatcherEndSection);

            TopLevelInitSection.AddAfter(wpfAppDispatcherInitBegin, dispatcherNotRoot);

            var wpfAppDispatcherMainSection = new TalbeVik.InitSection("PriroraWpfApp.DispatcherInit.Main");
            // AddFinal keeps the completion signal after anything a derived class adds to this
            // section through GetWpfAppDispatcherMainInitSection, so the waiting side is released
            // only once all of it has run.
            wpfAppDispatcherMainSection.AddFinal(wpfAppDispatcherInitSignal);

            TopLevelInitSection.AddAfter(dispatcherNotRoot, wpfAppDispatcherMainSection);
            #endregion
        }

        /// <summary>
        /// Override this to complete initialisation of the main window
        /// Default behaviour is to show the main window 
        /// </summary>
        protected virtual void ShowAppWindow(TalbeVik.InitParameters parameters)
        {
            // A missing main window is logged as an error rather than thrown, so initialisation
            // carries on without it. A failure inside Show is handled the same way.
            if (null != App.MainWindow)
            {
                try
                {
                    App.MainWindow.Show();
                }
                catch (Exception e)
                {
                    PRIRORA.TalbeVik.PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0,
                        $"{nameof(PriroraWpfApp)}: Failed to show app Window: {e}");
                }
            }
            else
            {
                PRIRORA.TalbeVik.PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(PriroraWpfApp)}.{nameof(ShowAppWindow)}: no valid Window to show");
            }
        }

        #region Local Init Element Implementations
        /// <summary>
        /// Ensure that the dispatchers have been initialised.
        /// </summary>
        /// <param name="activeSession"></param>
        private void CreateLocalDispatchers(TalbeVik.InitParameters activeSession)
        {
            // Skips creation only when DoNotInit is present and true. A missing parameter means
            // the dispatchers are created.
            if ((activeSession.TryGetParameter("LocalDispatchers.DoNotInit", out bool doNotInit)) && doNotInit)
                return;
            GUIUtils.DispatcherUtils.LocalDispatchers.Init();
        }

        private void StartDispatcherProfiling(TalbeVik.InitParameters activeSession)
        {
            // Ensure that the Dispatcher profiling commands are added.
            PRIRORA.Diagnostics.DispatcherWork.Commands.DispatcherProfilingCommands.Build(
                new PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler());
            
        }

        /// <summary>
        /// Initialise RalneRen with the flags given in the init parameters.
        /// </summary>
        /// <param name="activeSession"></param>
        private void InitRalneRen(TalbeVik.InitParameters activeSession)
        {
            // The flags parameter is required. Without it, InitRalneRen throws and the startup
            // catch handler rethrows, so a derived class must supply the parameter.
            if (!activeSession.TryGetParameter("InitRalneRen.RalneRenInitFlags",
                out Platform.RalneRenInitFlags ralneRenInitFlags))
            {
                throw new ArgumentException($"Could not get parameter: {"InitRalneRen.RalneRenInitFlags"}");
            }

            RalneRenInit.Init(ralneRenInitFlags);
        }

        /// <summary>
        /// Make arg list available as IEnumerable
        /// </summary>
        /// <returns></returns>
        protected IEnumerable<string> GetStartupArgs()
        {
            // Lazy iterator, so m_args is read on enumeration. Enumerating before AppStartup has
            // stored the args throws a NullReferenceException.
            foreach (string arg in m_args)
            {
                yield return arg;
            }
        }
        #endregion

        /// <summary>
        /// Perform shutdown tasks
        /// </summary>
        protected override void DoShutDownTasks(object sender, EventArgs e)
        {
            // Base shutdown tasks finish before the WPF application is asked to shut down.
            base.DoShutDownTasks(sender, e);

            // BeginInvoke queues App.Shutdown at Send priority, the highest, without blocking the
            // calling thread. This works whether or not the caller is on the dispatcher.
            App.Dispatcher.BeginInvoke(new Action(App.Shutdown), DispatcherPriority.Send);
        }

        #region Local Init Element Implementations
        private void ShowAppWindowOnDispatcher(TalbeVik.InitParameters activeSession)
        {
            // Invoke blocks this non-dispatcher init thread until the window has been shown. The
            // steps after it, CompleteTrace and progress 100, therefore run only after
            // ShowAppWindow returns. Its override must run on the dispatcher because it touches UI
            // objects.
            App.Dispatcher.Invoke(new Action<TalbeVik.InitParameters>(this.ShowAppWindow), DispatcherPriority.Render,
                activeSession);
        }
        #endregion
    }
}
