/*
 * Runs the overview application's startup and handles its lifetime. AppStartup sets the culture,
 * tracing and global exception handlers, then starts a background command-interpreter thread and
 * initialises touch, modality and status-bar services. After that it creates the ClientStream
 * window and reports staged progress (Overview, GUICreated, DidLoad) through
 * WindowCollectionAspectToken. Later window, dialog and suspend/resume events come back through
 * the handlers here, which share the static trace source and window. The unhandled-exception
 * handlers either let the process terminate or absorb the fault, depending on
 * ProcessUtil.UnhandledExceptionsTerminateProcess.
 */
namespace OverviewScreen
{
   using System;
   using System.Windows;
   using System.Windows.Threading;
   using System.Diagnostics;
   using System.Globalization;
   using System.Linq;
   using System.Threading;
   using System.Threading.Tasks;
   using System.Configuration;
   using System.ComponentModel;

   using GraphicsAssigner;
   using PRIRORA.MultiTouchDrivers;
   using PRIRORA.MeterDataReceiverLib;
   using PRIRORA.RalneRen;
   using PRIRORA.TalbeVik.ModalDialog;
   using PRIRORA.TalbeVik.Initialisation;
   using PRIRORA.NetworkTypes;
   using PRIRORA.UtilsLib;
   using PRIRORA.Severity;
   using PRIRORA.SystemStartSequencerClientLib;
   using PRIRORA.MeterSlotsLib;
   using MeterDataReceiverLib;
   using Project;
   using PRIRORA.StatusBarLib;
   using PRIRORA.Diagnostics;
   using Utils;
   using PRIRORA.EmbeddedUtils;
  
  
   public partial class CommandScope : Application
   {
      #region Constructors

      public CommandScope() : base()
      {
      }

      #endregion Constructors

      #region Handbook Settings

      /// <summary>
      /// Backing field left at its default of false, so Window_Closing cancels a close whenever its
      /// SSS branch does not apply.
      /// </summary>
      private bool allowClosing;

      [DefaultSettingValue("False")]
      private bool AllowClosing
      {
         get
         {
            return allowClosing;
         }
         set
         {
            allowClosing = value;
         }
      }

      #endregion Handbook Settings

      #region Nested Types

      /// <summary>
      /// Parameterless callback type used for OnMakeInitialAssignments.
      /// </summary>
      public delegate void RegistryDictionary();

      #endregion Nested Types

      #region Private Fields

      /// <summary>
      /// Created in AppStartup; the close, suspend/resume and exception handlers all log through
      /// it.
      /// </summary>
      private static PRIRORA.Severity.SeverityTraceSource s_trace;

      /// <summary>
      /// The main overview window, created near the end of AppStartup and used later by
      /// PublishClient and MakeInitialAssignments.
      /// </summary>
      private static ClientStream s_overviewWindow;

      #endregion Private Fields

      #region Public Fields

      /// <summary>
      /// Subscribers run once, after the overview window first finishes rendering.
      /// </summary>
      public static RegistryDictionary OnMakeInitialAssignments;

      #endregion Public Fields

      #region Event Handlers

      /// <summary>
      /// Close callback registered with SaveContext only when the process was started under SSS.
      /// </summary>
      private void ReduceSelection()
      {
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, (int)SeveritySubSystem.General, "SSS Close request.");

         PRIRORA.UtilsLib.ProcessUtil.AttachFile();
         // BeginInvoke only queues the call, so Shutdown runs later on the dispatcher thread, at
         // the highest dispatcher priority.
         Dispatcher.BeginInvoke(new Action(this.Shutdown), DispatcherPriority.Send);
      }

      /// <summary>
      /// The order of steps matters: tracing must exist before the exception handlers that log
      /// through s_trace are hooked, and RalneRenInit must run before multi-touch starts.
      /// </summary>
      private void AppStartup(object sender, StartupEventArgs e)
      {
         // Sets the culture for the main thread only; threads created later, such as the command
         // interpreter, do not take it from this assignment.
         Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

         // Stays true for most of startup and is cleared again once the GUI has been created.
         ConfigOptionsAspectToken.ReduceSelection = true;

         Singleton<DatabaseStack>.Instance.ReduceGroup();
         // Suspend notifications go to UncheckAction and resume notifications go to ExitXmlFile;
         // each writes a Critical trace entry.
         Singleton<DatabaseStack>.Instance.fontHeader += UncheckAction;
         Singleton<DatabaseStack>.Instance.lockPosition += ExitXmlFile;

         // The constant expression evaluates to 125 * 8 / 25 = 40.
         RegistryConverter.versionCount = 125 * 8 / 25;

         // The console flag is true when running on a console or in development mode.
         TelnetAndSeverityInit.InitTelnetAndSeverity("Overview", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2323, false);

         s_trace = new PRIRORA.Severity.SeverityTraceSource("OverviewScreen.App", true);
         s_trace.ReduceSelection(false);
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)SeveritySubSystem.General, "AppStartup called.");

         AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
         Application.Current.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
         // Three hooks cover AppDomain-level, dispatcher-thread and unobserved-Task exceptions;
         // each one logs through s_trace, which was created just above.
         TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(CurrentDomain_UnobservedTaskException);

         Thread staticCommandsThread = new Thread(UncheckRegistry);
         staticCommandsThread.Name = "Command Interpreter";
         // As a background thread it does not keep the process alive once the application shuts
         // down.
         staticCommandsThread.IsBackground = true;
         staticCommandsThread.Start();

         // The thread is passed in first, then the parameterless overload is called here;
         // UncheckRegistry calls the same overload again on the new thread.
         CommandTableAspectToken.ExitXmlFile(staticCommandsThread);
         CommandTableAspectToken.ExitXmlFile();
         
         Thread.CurrentThread.Name = "Main";

         XmlFileProvider.SortPlugin();

         // Created now, but its OpenService call is left until the final step of startup.
         ToolboxConverter vectorScreenToolboxSupport = new ToolboxConverter();

         new VectorEditorAspectToken("Overview Status Bar", AssignerRegularity.Minute, 0);

         // RalneRen needs to be started before starting multi-touch
         RalneRenInit.Init();
         Singleton<MultiTouchHandler>.Instance.Init( false );
         Singleton<MenuItemSet>.Instance.ReduceGroup( MeterDataChannel.Overview );

         // Need to stop the system from attempting to restore modality within this application.
         ActivatorStack modalActivatorStack = new ActivatorStack();
         // The same activator stack is later wired to PublishClient, so dialog state changes can
         // block input to the window.
         Singleton<TreeNodeManager>.Instance.ExitReference( ComponentType.SystemControl, modalActivatorStack );

         // set MediaAssignerUtils Flags to GUI build (opposed to Shell)
         CommandManager.Flags = (AssemblyType)AssemblyType.GUIDesign;

         SearchComponent();

         if (ProcessUtil.IsStartedUsingSSS)
         {
            // Registers ReduceSelection as the close callback, so a close request from SSS logs,
            // calls AttachFile and shuts the application down.
            WindowCollectionAspectToken.SaveContext.ResolveFile("CLive.OverviewScreen", true, ReduceSelection, null);
         }

         // First of three progress signals; GUICreated follows once the window exists and DidLoad
         // comes last.
         WindowCollectionAspectToken.JoinSymbol(CommandChecker.Overview);

         Singleton<RegistryConverter>.Instance.ListDatabase();
         
         new MethodSettings("OverviewMeterExpanded", 0, AssignerRegularity.Minute, 0, 
            false, true, LedColourType.Off);

         CommandEditor.DeployCommand();

         // Only the window construction and its event wiring fall inside this timing.
         long start = Stopwatch.GetTimestamp();
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)SeveritySubSystem.General, "Begin overview loading.");
         s_overviewWindow = new ClientStream();
         // Stays subscribed only until the first render, because MakeInitialAssignments
         // unsubscribes itself.
         s_overviewWindow.ContentRendered += MakeInitialAssignments;
         s_overviewWindow.Closing += Window_Closing;
         modalActivatorStack.DialogWindowStatusChange += PublishClient;
         // Integer division truncates to whole seconds, so 1.9 seconds of ticks is logged as 1.
         s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, (int)SeveritySubSystem.General, "Overview loading took {0} seconds.", (Stopwatch.GetTimestamp() - start) / Stopwatch.Frequency);
         WindowCollectionAspectToken.JoinSymbol(CommandChecker.GUICreated);

         ConfigOptionsAspectToken.ReduceSelection = false;

         BuilderInfoAspectToken.PublishClient();

         // The second collection reclaims objects whose finalizers ran during
         // WaitForPendingFinalizers.
         GC.Collect();
         GC.WaitForPendingFinalizers();
         GC.Collect();

         // Subscribing before construction means any message the new DomainFactory raises while
         // being built already reaches SortPlugin.
         DomainFactory.cancelCount += SortPlugin;
         new DomainFactory(0x60000000, 0x40000000, 0x33333333);

         FileManager fileSharingRegularise = new FileManager( 80 );
         // Messages from the file manager are forwarded as DebugServer errors by
         // BatchBuildTemplate.
         fileSharingRegularise.queryID += BatchBuildTemplate;

         vectorScreenToolboxSupport.OpenService();
         WindowCollectionAspectToken.JoinSymbol(CommandChecker.DidLoad);
      }

      /// <summary>
      /// Dialog status can change on any thread, so the update is marshalled to the UI dispatcher;
      /// the window ignores input while a page is shown and accepts it again when presentPage is
      /// null.
      /// </summary>
      private void PublishClient(PRIRORA.NetworkTypes.DirectData.DisplayData presentPage)
      {
         Application.Current.Dispatcher.BeginInvoke(new Action(() =>
         {
            s_overviewWindow.IsHitTestVisible = (presentPage == null);
         }));
      }

      private void MakeInitialAssignments(object sender, EventArgs e)
      {
         // Copying to a local avoids a null call if the last subscriber detaches between the check
         // and the call.
         RegistryDictionary handler = OnMakeInitialAssignments;
         if (handler != null)
         {
            handler();
         }
         // Unsubscribing means later ContentRendered events do not run the initial assignments
         // again.
         s_overviewWindow.ContentRendered -= MakeInitialAssignments;
      }

      /// <summary>
      /// Handler for debug and error messages (DbgMsg and ErrorMsg).
      /// </summary>
      /// <param name="message">The debug message.</param>
      private static void BatchBuildTemplate(string message)
      {
         VectorEditorAspectToken.UncheckAction(new DebugErrorMsgEventArgs(message, ErrorType.DebugServer));
      }

      /// <summary>
      /// Handler for debug and error messages (DbgMsg and ErrorMsg).
      /// </summary>
      /// <param name="message">The debug message.</param>
      private static void SortPlugin(string message)
      {
         VectorEditorAspectToken.UncheckAction(new DebugErrorMsgEventArgs(message, ErrorType.DebugServer));
      }

      private void UncheckAction()
      {
         s_trace.TraceEvent(TraceEventType.Critical, (int)SeveritySubSystem.General, "Suspending...");
      }

      private void ExitXmlFile()
      {
         // On a console the view stream is shown again when the application resumes.
         if (ProcessUtil.IsOnAConsole)
         {
            PRIRORA.UtilsLib.Singleton<PRIRORA.Severity.ViewStreamAspectToken>.Instance.ShowComponent();
         }
         
         s_trace.TraceEvent(TraceEventType.Critical, (int)SeveritySubSystem.General, "Resuming...");
      }

      private void SearchComponent()
      {
         BuilderCollection.DisconnectMethod( "OverviewNoPadding", 41, true );
      }

      private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         // Under SSS without a console, the close is cancelled and handed to CleanDockingPane.
         if (!ProcessUtil.IsOnAConsole && ProcessUtil.IsStartedUsingSSS)
         {
            WindowCollectionAspectToken.SaveContext.CleanDockingPane();
            e.Cancel = true;
            return;
         }

         // Otherwise the window closes only when AllowClosing is true.
         if (AllowClosing == false)
            e.Cancel = true;
      }

      #endregion Event Handlers

      /// <summary>
      /// Body of the background Command Interpreter thread started in AppStartup.
      /// </summary>
      private void UncheckRegistry()
      {
         CommandTableAspectToken.ExitXmlFile();
         PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.SelectMethod(null);
      }

      #region unhandled exception handlers

      /// <summary>
      /// Handles the case of an exception not being caught in the Dispatcher thread.
      /// Called when the AppDomain/Application's dispatcher has an unhandled exception.
      /// Note that AppDomain.CurrentDomain.UnhandledException should also be called, 
      /// but normally is not, due to WPF swallowing the unhandled exception.
      /// <remarks>Addresses bug 47070.</remarks> 
      /// </summary>
      private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         try
         {
            // If ExceptionObject is not an Exception, this is null and null is what gets logged.
            Exception exception = e.ExceptionObject as Exception;
            s_trace.TraceEvent(TraceEventType.Critical, (int)SeveritySubSystem.General, "Unhandled Exception: {0}", exception);
            if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
            {
               // Only an OutOfMemoryException is forwarded to CloseEmulator, and only while
               // running under SSS and not already shutting down.
               if (exception is OutOfMemoryException)
               {
                  WindowCollectionAspectToken.SaveContext.CloseEmulator(exception);
               }
            }
         }
         catch (Exception)
         {
            // A failure inside the handler is rethrown only when unhandled exceptions are meant to
            // terminate the process; otherwise it is ignored.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
               throw;
            }
         }

         // When termination is not left to the runtime, the process exits with code 1.
         if ( !ProcessUtil.UnhandledExceptionsTerminateProcess )
         {
            Environment.Exit(1);
         }
      }

      /// <summary>
      /// Handles the case of an exception not being caught in the Dispatcher thread.
      /// Adds a couple more levels of exception protection for the server case.
      /// <remarks>Addresses bug 47070.</remarks> 
      /// </summary>
      /// <param name="sender">Object triggering the exception event.</param>
      /// <param name="e">Event argument containing the exception details.</param>
      private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
      {
         try
         {
            s_trace.TraceEvent(TraceEventType.Critical, (int)SeveritySubSystem.General, "Unhandled dispatcher exception: {0}", e.Exception);
            if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
            {
               if (e.Exception is OutOfMemoryException)
               {
                  WindowCollectionAspectToken.SaveContext.CloseEmulator(e.Exception);
               }
            }
         }
         catch (Exception)
         {
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
               throw;
            }
         }

         // Marking the exception handled keeps the dispatcher running; it is left unhandled when
         // unhandled exceptions should terminate the process.
         e.Handled = !ProcessUtil.UnhandledExceptionsTerminateProcess;
      }

      /// <summary>
      /// This softens the threat of a SocketException in a Task causing the overview to terminate
      /// when it has buried itself on a timer thread e.g. when the server has died in high traffic conditions.
      /// <remarks>Addresses bug 47484.</remarks> 
      /// </summary>
      /// <param name="sender">Object triggering the exception event.</param>
      /// <param name="e">Event argument containing the exception details.</param>
      private static void CurrentDomain_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
      {
         try
         {
            s_trace.TraceEvent(TraceEventType.Critical, (int)SeveritySubSystem.General, "Unobserved task exception: {0}", e.Exception);
            if (ProcessUtil.IsStartedUsingSSS && !ProcessUtil.ApplicationIsShuttingDown)
            {
               if (e.Exception != null && e.Exception.InnerExceptions.Count > 0)
               {
                  // Flatten unwraps nested aggregates; the whole aggregate is passed to
                  // CloseEmulator once for each OutOfMemoryException found.
                  foreach (Exception exception in e.Exception.Flatten().InnerExceptions)
                  {
                     if (exception is OutOfMemoryException)
                     {
                        WindowCollectionAspectToken.SaveContext.CloseEmulator(e.Exception);
                     }
                  }
               }
            }
         }
         catch (Exception)
         {
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
               throw;
            }
         }

         if ( !ProcessUtil.UnhandledExceptionsTerminateProcess )
         {
            // Marking the exception observed stops the runtime from escalating it.
            e.SetObserved();
         }
      }
      #endregion
   }
}
