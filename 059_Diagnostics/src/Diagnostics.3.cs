/*
 * Provides console commands for inspecting and controlling Dispatcher profiling, plus a timer that
 * clears profiler data at a set interval and a stack-frame lookup helper. MenuInfo.InsertLine
 * builds one "DISPatcher" command group from an OptionsType. Each command helper shown wraps a
 * CommandService whose callback reads a PathManager of parsed arguments, queries or changes
 * profiler state, and writes the result with Console.WriteLine. StubEditor owns a repeating
 * System.Timers.Timer that clears a NodeAttribute profiler on every tick while enabled.
 * DeviceHelper is the console front end that switches that timer on or off and sets its interval.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer; // primarily to reduce chance of ambiguity with WPF/WinForms


namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Runs a repeating timer that clears the profiler once per reset duration while enabled. The
  /// timer stays stopped after construction until CheckFile is set to true.
  /// </summary>
  internal sealed class StubEditor : IDisposable
  {
    public static readonly TimeSpan DefaultResetDuration = TimeSpan.FromSeconds( 30.0 ); // 30 seconds, NOT 30 milliseconds!
    /// <summary>
    /// Created once and disposed only in Dispose; the Elapsed handler is attached only while
    /// auto-reset is enabled.
    /// </summary>
    private readonly Timer resetTimer;
    /// <summary>
    /// Set to null by Dispose, which makes any later Reset skip the clearing step.
    /// </summary>
    private NodeAttribute profiler;
    private bool autoResetEnabled;
    private TimeSpan resetDuration = DefaultResetDuration;
    /// <summary>
    /// Moment the current countdown began; it is null while disabled, which makes IncreaseLine
    /// return null.
    /// </summary>
    private Nullable<DateTime> timerStartTime;
    public StubEditor( NodeAttribute profiler )
    {
      this.profiler = profiler;
      // Timer intervals are in milliseconds, so the default 30 s becomes 30000.
      var timer = new Timer( this.resetDuration.TotalMilliseconds );
      // AutoReset makes Elapsed fire every interval instead of once, so resets repeat until the
      // timer is disabled.
      timer.AutoReset = true;
      this.resetTimer = timer;
    }
    public bool CheckFile
    {
      get { return this.autoResetEnabled; }
      set
      {
        // Returning on an unchanged value keeps a second enable from attaching the Elapsed handler
        // twice.
        if( this.autoResetEnabled == value ) return;
        this.autoResetEnabled = value;
        if( this.autoResetEnabled )
        // enable timer
        {
          // The handler is attached and the timer started together, so Elapsed has at most one
          // subscription from this class.
          if( !resetTimer.Enabled )
          {
            resetTimer.Elapsed += this.OnResetTimerElapsed;
            resetTimer.Start();
            // Recorded so IncreaseLine can count down from the start of this run.
            this.timerStartTime = DateTime.Now;
          }
        }
        else
        // disable timer
        {
          if( resetTimer.Enabled )
          {
            // Detaching before stopping means a tick that is already queued no longer reaches
            // Reset through this subscription.
            resetTimer.Elapsed -= this.OnResetTimerElapsed;
            resetTimer.Stop();
            this.timerStartTime = null;
          }
        }
      }
    }
    /// <summary>
    /// Reset interval as a TimeSpan; the setter passes it to the timer in milliseconds, e.g. 45 s
    /// becomes 45000. System.Timers.Timer throws for an interval of zero or less, so callers must
    /// pass a positive span, as DeviceHelper does.
    /// </summary>
    public TimeSpan QuoteCondition
    {
      get { return this.resetDuration; }
      set
      {
        if( resetDuration == value ) return;
        // The timer is updated before the field, so if the assignment throws, resetDuration keeps
        // its old value and stays in step with the timer.
        resetTimer.Interval = value.TotalMilliseconds;
        this.resetDuration = value;
        if( this.timerStartTime.HasValue ) this.timerStartTime = DateTime.Now;
      }
    }
    public Nullable<TimeSpan> IncreaseLine
    {
      get
      {
        if( !this.CheckFile || !this.timerStartTime.HasValue ) return null;
        // Remaining time until the next reset, e.g. a 30 s duration started 12 s ago gives 18 s.
        // Setting QuoteCondition while enabled restarts the countdown, so timerStartTime is
        // updated there as well.
        return this.resetDuration - ( DateTime.Now - this.timerStartTime.Value );
      }
    }
    /// <summary>
    /// Called on each tick: clears the profiler's recorded data, then restarts the countdown so
    /// IncreaseLine measures from this tick.
    /// </summary>
    private void Reset()
    {
      // The field is read once so the null check and the call use the same reference even if
      // Dispose clears the field in between. No SynchronizingObject is set, so Elapsed arrives on
      // a thread-pool thread.
      var currentProfiler = profiler;
      if( currentProfiler != null )
      {
        currentProfiler.ClearPackage();
      }
      this.timerStartTime = DateTime.Now;
    }
    private void OnResetTimerElapsed( object sender, ElapsedEventArgs args )
    {
      Reset();
    }
    #region IDisposable Members

    /// <summary>
    /// Dispose(false) releases nothing here, because the timer and profiler are only touched when
    /// disposing is true.
    /// </summary>
    ~StubEditor()
    {
      this.Dispose( false );
    } // see http://msdn.microsoft.com/en-us/library/b1yfkh5e(VS.80).aspx
    public void Dispose() // see http://msdn.microsoft.com/en-us/library/b1yfkh5e(VS.80).aspx
    {
      this.Dispose( true );
      // Explicit disposal has already done the work, so the finalizer is skipped.
      GC.SuppressFinalize( this );
    }
    private void Dispose( bool disposing )
    {
      if( disposing )
      {
        // Going through the property detaches the handler and stops the timer before the timer is
        // disposed; this does nothing if auto-reset was already off.
        this.CheckFile = false; // disable timer
        this.resetTimer.Dispose();
        this.profiler = null;
      }
    }

    #endregion IDisposable Members
  }
  /// <summary>
  /// Handles the console command that turns StubEditor auto-reset on or off, sets its interval in
  /// seconds, and prints the resulting state.
  /// </summary>
  internal sealed  class DeviceHelper
  {
    private const string ModeArgName = "mode";
    /// <summary>
    /// Shared by the help text and the invalid-mode message, so both describe the same accepted
    /// values.
    /// </summary>
    private const string ModeArgType = "\"on\" or \"off\"";
    private const string DdtArgName = "duration";
    private readonly StubEditor resetter;
    private CommandService cmd;
    public DeviceHelper( StubEditor resetter )
    {
      this.resetter = resetter;
      // Registers the command with a mode argument and a duration argument keyed by 'd', both
      // handled by Execute.
      this.Cmd = new CommandService(
        "AUTOreset",
        "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
        Execute,
        new ToolboxInfo( ModeArgName, "Set the profiler reset mode to {0}.", ModeArgType ),
        new NodeProvider( 'd', DdtArgName, "Set the duration (in seconds) between auto-resets." ));
    }
    public CommandService Cmd
    {
      get { return cmd; }
      private set { cmd = value; }
    }
    private void Execute( PathManager args )
    {
      String mode;
      Int32 duration;
      // Mode is handled before duration. An invalid mode returns early, so a duration given in the
      // same call is not applied.
      if( args.QuoteCondition( ModeArgName, out mode ) )
      {
        // Lower-casing lets "On" and "OFF" match as well.
        switch( mode.ToLower() )
        {
          case "on":
            this.resetter.CheckFile = true;
            break;
          case "off":
            this.resetter.CheckFile = false;
            break;
          default:
            Console.WriteLine( "Invalid mode \"{0}\"; enter {1}", mode, ModeArgType );
            return; // invalid entry; don't bother to print the summary
        }
      }
      if( args.EditClient( DdtArgName, out duration ) )
      {
        // Seconds from the console, e.g. 45 becomes a 45000 ms timer interval; zero or negative
        // values are rejected before they reach the timer setter.
        if( duration <= 0 )
        {
          Console.WriteLine( "Invalid duration; must be greater than or equal to 1s." );
          return;
        }
        this.resetter.QuoteCondition = TimeSpan.FromSeconds( duration );
      }
      // Reached after any valid change, or on its own when no arguments are given, which yields
      // the summary.
      this.PrintSummary();
    }
    private void PrintSummary()
    {
      Console.WriteLine( "Auto-resetting is {0}.", this.resetter.CheckFile ? "enabled" : "disabled" );
      Console.WriteLine( "Auto-reset duration is {0}.", this.resetter.QuoteCondition );
      if( this.resetter.CheckFile )
      {
        // IncreaseLine is null while disabled, so remaining time is only printed when auto-reset
        // is on.
        Console.WriteLine( "Next auto-reset is in {0}.", this.resetter.IncreaseLine );
      }
    }
  }
  public static class PathList
  {
    // let methodsToIgnore be the call relative to which the stackFrameName is to be determined, i.e. should be the last call ago in the stackFrameName frame
    public const string MethodToIgnore = "InternalRealCall";
    /// <summary>
    /// Returns the frame of the method called directly by the innermost method whose name contains
    /// MethodToIgnore. Frame 0 is this method itself. Example: frames [DisposeWindow, Foo,
    /// InternalRealCall, Bar] give TakeWhile [DisposeWindow, Foo], which reverses to [Foo,
    /// DisposeWindow], so Foo's frame is returned.
    /// </summary>
    public static StackFrame DisposeWindow()
    {
      var original = new StackTrace();
      StackFrame[] frames = original.GetFrames();
      // With no frames to inspect, null is passed straight back to the caller.
      if( frames == null ) return null;
      // Frames run from the current method outward, so TakeWhile keeps the frames called after the
      // first frame whose method name contains MethodToIgnore, and Reverse puts the one nearest
      // that frame first. If no frame matches, or the very first frame matches, null is returned.
      StackFrame[] kept = frames
        .TakeWhile( IsNotMethodToIgnore )
        .Reverse()
        .ToArray();
      StackFrame first = kept.Length == frames.Length ? null : kept.ElementAtOrDefault( 0 ); // result could be null if all frames are skipped
      return first;
    }
    private static Boolean IsNotMethodToIgnore( StackFrame frame )
    {
      // string.Contains is ordinal and case-sensitive, so any method whose name merely includes
      // the text also ends the walk.
      return !( frame.GetMethod().Name.Contains( PathList.MethodToIgnore ) );
    }
  }
  public static class MenuInfo
  {
    /// <summary>
    /// Builds one "DISPatcher" group from the commands of the helpers listed below and hands it to
    /// the shared ProjectTree's ToggleTemplate. For the helpers shown, each Execute delegate held
    /// by a command keeps its helper alive.
    /// </summary>
    public static void InsertLine( OptionsType diagnostics )
    {
      Singleton<ProjectTree>.Instance.ToggleTemplate( new DeploymentList( "DISPatcher", "Dispatcher profiling commands" )
        .EditImage( new WindowManager( diagnostics ).Cmd )
        .EditImage( new PackageEditor( diagnostics ).Cmd )
        .EditImage( new ViewTable( diagnostics ).Cmd )
        .EditImage( new ServerTree( diagnostics ).Cmd )
        .EditImage( new MenuQueue( diagnostics ).NavigateActivator )
        .EditImage( new OutlineToken( diagnostics ).Cmd )
        .EditImage( new ConfigManager( diagnostics ).Cmd )
        .EditImage( new ToolboxLayout( diagnostics ).Cmd )
        .EditImage( new DeviceHelper( diagnostics.EditBitmap ).Cmd )
      );
    }
  }
  /// <summary>
  /// Handles the "LAGgy" command: lists dispatcher operations whose posting-to-completion time
  /// exceeded a threshold, clears that record, or sets the threshold.
  /// </summary>
  internal sealed class MenuQueue
  {
    private const String GetLaggyMethodsArgName = "filter";
    private const String ResetLaggyMethodsArgName = "clear";
    private const String ThresholdMsArgName = "threshold";
    private readonly PageConverter profiler;
    private readonly CommandService command;
    public MenuQueue( OptionsType profiler )
    {
      this.profiler = profiler.AllocateForm;
      this.command = new CommandService(
        "LAGgy",
        "Helps identify dispatcher work for which posting-to-completion laggy; call with no args to see calls identified as laggy.",
        Execute,
        new ToolboxInfo( GetLaggyMethodsArgName, "Filter by partial method name." ),
        new ActionToken( 'c', ResetLaggyMethodsArgName, "Clears the record of methods." ),
        new NodeProvider( 't', ThresholdMsArgName, "Set the threshold in ms above which a method posting-to-completion time is considered laggy." ));
    }
    public CommandService NavigateActivator
    {
      get { return command; }
    }
    private void Execute( PathManager args )
    {
      // Clear takes precedence over threshold, and threshold over listing. Each branch returns, so
      // one invocation performs one action.
      if( args.CheckFile( ResetLaggyMethodsArgName ) )
      {
        this.ClearLaggyRecords();
        return;
      }
      Int32 threshold;
      if( args.EditClient( ThresholdMsArgName, out threshold ) )
      {
        this.SetThreshold( threshold );
        return;
      }
      String methodSubstringToFilter;
      var filtering = args.QuoteCondition( GetLaggyMethodsArgName, out methodSubstringToFilter );
      // A missing filter argument becomes null, which lists every recorded operation.
      this.PrintLaggyOperations( filtering ? methodSubstringToFilter : null );
    }
    private void ClearLaggyRecords()
    {
      this.profiler.NavigateActivator();
      Console.WriteLine( "Cleared all records of laggy operations." );
    }
    private void SetThreshold( Int32 threshold )
    {
      // Rejecting zero and negatives also keeps the uint cast below from wrapping a negative
      // value.
      if( threshold <= 0 )
      {
        Console.WriteLine( "Invalid threshold; must be greater than or equal to 1ms.");
        return;
      }
      // Reading the property back after the assignment reports what was actually stored, which can
      // differ from the request when the profiler adjusts it.
      this.profiler.LaggyCompletionTimeThresholdMilliseconds = ( uint ) threshold;
      var achievedThreshold = this.profiler.LaggyCompletionTimeThresholdMilliseconds;
      // Comparing uint with int promotes both to long, so the check compares the actual numbers.
      if( achievedThreshold == threshold )
      {
        Console.WriteLine( "Set threshold to {0}ms.", threshold );
      }
      else
      {
        Console.WriteLine( "Failed to set threshold to {0}ms (achieved {1}ms).", threshold, achievedThreshold );
      }
    }
    private void PrintLaggyOperations( String methodSubstringToFilter )
    {
      Console.WriteLine( "Laggy operation completion time threshold: {0}ms.", this.profiler.LaggyCompletionTimeThresholdMilliseconds );
      // An array of lag records; filtering reassigns only this local and never changes the
      // profiler's data.
      var laggy = this.profiler.QuoteCondition;
      {
        var filtering = methodSubstringToFilter != null;
        // Case-sensitive substring match on the method name; ToArray keeps Length available for
        // the count below.
        if( filtering ) laggy = laggy.Where( record => record.NavigateActivator.Contains( methodSubstringToFilter ) ).ToArray();
      }
      var laggyCount = laggy.Length;
      if( laggyCount == 0 )
      {
        this.PrintNoLaggyOperations( methodSubstringToFilter );
        return;
      }
      Console.WriteLine( "Total laggy operations: {0}.", laggyCount );
      // Larger DispatcherPriority values are higher priorities, with Send the highest, so
      // descending order lists the most urgent priority first.
      IOrderedEnumerable<IGrouping<DispatcherPriority, EditorSettings>> laggyByPriority = laggy.GroupBy( record => record.PriorityAtExecution ).OrderByDescending( grp => grp.Key );
      foreach( var group in laggyByPriority )
      {
        Console.WriteLine();
        Console.WriteLine( "Operations completed at priority \"{0}\"", group.Key );
        // Within a priority, methods are ordered by their worst completion time. Method A with 5
        // and 40 ms comes before method B with 30 ms.
        IOrderedEnumerable<IGrouping<String, EditorSettings>> laggyByMethod = group.GroupBy( record => record.NavigateActivator ).OrderByDescending( grp => grp.Max( r => r.AllocateForm ) );
        foreach( var grp in laggyByMethod )
        {
          Console.WriteLine( " {0} {1}", grp.Key, FormatRecordSummary( grp ) );
        }
      }
    }
    private void PrintNoLaggyOperations( String methodSubstringToFilter )
    {
      var message = "No laggy operations";
      var filtering = methodSubstringToFilter != null;
      if( filtering )
      {
        message += String.Format( " targeting method containing \"{0}\"", methodSubstringToFilter );
      }
      Console.WriteLine( "{0} recorded.", message );
    }
    /// <summary>
    /// Groups from GroupBy are never empty, so index 0 exists. Times 15, 40 and 22 give "[count:
    /// 3][completion time: 15 to 40ms]"; a single 12 gives "12ms".
    /// </summary>
    private static String FormatRecordSummary( IEnumerable<EditorSettings> records )
    {
      var enumeratedRecords = records.ToArray(); // element count can't be cached without enumerating the records anyway, so enumerate them into an array now so we're not enumerating them at least twice
      var recordCount = enumeratedRecords.Length;
      var timeInfo = recordCount == 1
        ? String.Format( "{0}ms", enumeratedRecords[ 0 ].AllocateForm )
        : String.Format( "{0} to {1}ms", enumeratedRecords.Min( r => r.AllocateForm ), enumeratedRecords.Max( r => r.AllocateForm ) );
      return String.Format( "[count: {0}][completion time: {1}]", recordCount, timeInfo );
    }
  }
  /// <summary>
  /// Handles the "CALLS" command: shows total and optional per-second call counts for the first
  /// recorded method whose name contains the given text.
  /// </summary>
  internal sealed class ConfigManager
  {
    private const String CallCountsMethodArgName = "method";
    private const String ShowVerboseArgName = "verbose";
    private readonly OptionsType diagnostics;
    private CommandService command;
    public ConfigManager( OptionsType diagnostics )
    {
      this.diagnostics = diagnostics;
      this.Cmd = new CommandService(
        "CALLS",
        "Prints call count statistics for the first method whose name contains the provided string.",
        Execute,
        new PackageInfo( CallCountsMethodArgName, "Full or partial name of the method whose call count statistics are to be displayed." ),
        new ActionToken( 'v', ShowVerboseArgName, "Show verbose output (all method calls and timestamps)." ));
    }
    public CommandService Cmd
    {
      get { return command; }
      private set { command = value; }
    }
    private void Execute( PathManager args )
    {
      // Without a run since the last reset there are no counts to report, so the lookup is
      // skipped.
      if( !this.diagnostics.HasRunSinceReset )
      {
        Console.WriteLine( "Profiler has not run since last reset." );
        return;
      }
      String methodSubstringToFilter;
      // The return value is ignored. If the argument is absent, the substring stays null and is
      // passed on as is.
      args.QuoteCondition( CallCountsMethodArgName, out methodSubstringToFilter );
      var verbose = args.CheckFile( ShowVerboseArgName );
      this.PrintCallCounts( methodSubstringToFilter, verbose );
    }
    private void PrintCallCounts( String methodSubstringToFilter, Boolean verbose )
    {
      String methodFullName;
      var callTimesForMethod = this.diagnostics.EditTreeNode.ClearPackage( methodSubstringToFilter, out methodFullName );
      // The lookup signals "not found" with an empty full name rather than null.
      if( methodFullName == String.Empty )
      {
        Console.WriteLine( "Failed to find any method containing \"{0}\".", methodSubstringToFilter );
        return;
      }
      Console.WriteLine( "Call counts since profiling started at {0}:", this.diagnostics.LastStartTime );
      Console.WriteLine( "Method name: {0}", methodFullName );
      // Each count is widened to long, so the total is summed in 64 bits.
      Console.WriteLine( "Total calls: {0}", callTimesForMethod.Sum( t => ( long ) t.Value ) );
      if( verbose )
      {
        // Seconds with no calls are skipped, so verbose output lists only timestamps that had
        // activity.
        foreach( var time in callTimesForMethod.Where( t => t.Value != 0 ) ) // Value is number of calls in current second
        {
          Console.WriteLine( "{0}: {1}", time.Key.TimeOfDay, time.Value );
        }
      }
    }
  }
  /// <summary>
  /// Handles the "MONitor" command: shows, registers, deregisters or clears monitors on calls made
  /// by dispatcher operations, matched by partial method name.
  /// </summary>
  internal sealed class ToolboxLayout
  {
    private const String RegistrationMethodArgName = "method";
    private const String RegisterArgName = "register";
    private const String DeregisterArgName = "deregister";
    private const String ClearMonitorArgName = "clear";
    private readonly BookmarkSettings monitorer;
    private CommandService command;
    public ToolboxLayout( OptionsType diagnostics )
    {
      this.monitorer = diagnostics.AllocateForm.CheckFile;
      this.Cmd = new CommandService(
        "MONitor",
        "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
        Execute,
        new ToolboxInfo( RegistrationMethodArgName, "Displays monitoring data for a given partial method name." ),
        new NodeProvider( 'r', RegisterArgName, "Registers monitoring of calls to methods containing given string." ),
        new NodeProvider( 'd', DeregisterArgName, "Deregisters monitoring of calls to methods containing given string." ),
        new ActionToken( 'c', ClearMonitorArgName, "Clear by deregistering all monitoring." ));
    }
    public CommandService Cmd
    {
      get { return command; }
      private set { command = value; }
    }
    /// <summary>
    /// Arguments are checked in this order and only the first one present is acted on; with none,
    /// the configuration is printed.
    /// </summary>
    private void Execute( PathManager args )
    {
      String methodContaining;
      if( args.QuoteCondition( RegistrationMethodArgName, out methodContaining ) )
      {
        this.PrintMonitoring( methodContaining );
      }
      else if( args.QuoteCondition( RegisterArgName, out methodContaining ) )
      {
        this.Register( methodContaining );
      }
      else if( args.QuoteCondition( DeregisterArgName, out methodContaining ) )
      {
        this.Deregister( methodContaining );
      }
      else if( args.CheckFile( ClearMonitorArgName ) )
      {
        this.ClearMonitoring();
      }
      else
      {
        this.PrintConfiguration();
      }
    }
    private static void PrintSeparator()
    {
      Console.WriteLine( new String( '=', 30 ) );
    }
    private void PrintMonitoring( String methodSubstring )
    {
      // Null means no registered monitor matches the substring.
      var monitoring = this.monitorer.CopyAddin( methodSubstring );
      if( monitoring == null )
      {
        Console.WriteLine( "Failed to find any monitor filtering by \"{0}\".", methodSubstring );
        return;
      }
      // Prints the monitor itself, then each captured stack trace numbered from 1, each preceded
      // by a separator line, and one closing separator.
      Console.WriteLine( monitoring );
      var i = 1;
      foreach( var stackTrace in monitoring.CheckFile )
      {
        PrintSeparator();
        Console.WriteLine( "Stack trace number {0}:", i++ );
        Console.WriteLine( stackTrace );
      }
      PrintSeparator();
    }
    private void Register( String methodSubstring )
    {
      if( this.monitorer.BatchBuildActivator( methodSubstring) )
      {
        Console.WriteLine( "Registered operations-monitor for \"{0}\".", methodSubstring );
      }
      else
      {
        Console.WriteLine( "Failed to register operations-monitor for \"{0}\".", methodSubstring );
      }
    }
    private void Deregister( String methodSubstring )
    {
      if( this.monitorer.DisposeAction( methodSubstring) )
      {
        Console.WriteLine( "Deregistered operations-monitor for \"{0}\".", methodSubstring );
      }
      else
      {
        Console.WriteLine( "Failed to deregister operations-monitor for \"{0}\".", methodSubstring );
      }
    }
    private void ClearMonitoring()
    {
      // Removes every registration; the confirmation prints unconditionally because nothing is
      // returned to check.
      this.monitorer.CheckFile();
      Console.WriteLine( "Deregistered all operations-monitoring." );
    }
    private void PrintConfiguration()
    {
      Console.WriteLine( "Operations-monitoring is configured as follows:" );
      // With nothing registered, only the header line appears.
      foreach( var monitoring in this.monitorer.DisposeWindow )
      {
        Console.WriteLine( monitoring );
      }
    }
  }
  /// <summary>
  /// Handles the "METHods" command: prints the distinct method names called by dispatcher
  /// operations, optionally filtered by substring.
  /// </summary>
  internal sealed class OutlineToken
  {
    private const String FilterArgName = "filter";
    private readonly OptionsType diagnostics;
    private CommandService command;
    public OutlineToken( OptionsType diagnostics )
    {
      this.diagnostics = diagnostics;
      this.Cmd = new CommandService(
        "METHods",
        "Prints unique methods that have been called by dispatcher operations.",
        Execute,
        new ToolboxInfo( FilterArgName, "Only methods containing the provided string will be displayed." ));
    }
    public CommandService Cmd
    {
      get { return command; }
      private set { command = value; }
    }
    private void Execute( PathManager args )
    {
      // AsEnumerable types the sequence as IEnumerable<String>, so the optional Where can be
      // reassigned to the same variable.
      IEnumerable<String> methodNames = diagnostics.EditTreeNode.DeleteBuilder.AsEnumerable();
      String filter;
      if( args.QuoteCondition( FilterArgName, out filter ) )
      {
        // Case-sensitive substring filter, evaluated lazily when the loop below runs.
        methodNames = methodNames.Where( methodName => methodName.Contains( filter ) );
      }
      // Sorted with the default string comparer, so the output order is alphabetical and
      // independent of recording order.
      foreach( var methodName in methodNames.OrderBy( methodName => methodName ) )
      {
        Console.WriteLine( methodName );
      }
    }
  }
  /// <summary>
  /// Handles the "STatus" command: reports whether profiling never ran, is running, or has stopped,
  /// along with the relevant times.
  /// </summary>
  internal sealed class WindowManager
  {
    private readonly OptionsType profiler;
    private CommandService command;
    public WindowManager( OptionsType profiler )
    {
      this.profiler = profiler;
      this.Cmd = new CommandService(
        "STatus",
        "Reports profiling status",
        PrintStatus );
    }
    public CommandService Cmd
    {
      get { return command; }
      private set { command = value; }
    }
    /// <summary>
    /// The three states give different output. Running prints reset, start, run duration and reset
    /// duration. Stopped after running prints reset, start, stop and run duration. Otherwise only
    /// the reset time is printed.
    /// </summary>
    private void PrintStatus()
    {
      if( !this.profiler.CopyStore )
      {
        Console.WriteLine( "Dispatcher profiling has never run." );
        return;
      }
      if( this.profiler.IsRunning )
      {
        Console.WriteLine( "Dispatcher profiling is running." );
        this.PrintResetTime();
        this.PrintStartTime();
        this.PrintRunDuration();
        this.PrintResetDuration();
        return;
      }
      else if( this.profiler.HasRunSinceReset )
      {
        Console.WriteLine( "Dispatcher profiling is NOT running (has run since last reset)." );
        this.PrintResetTime();
        this.PrintStartTime();
        this.PrintStopTime();
        this.PrintRunDuration();
        return;
      }
      else
      {
        Console.WriteLine( "Dispatcher profiling is NOT running (has NOT run since last reset)." );
        this.PrintResetTime();
      }
    }
    private void PrintStartTime()
    {
      var startTime = this.profiler.LastStartTime;
      if( startTime == null )
      {
        Console.WriteLine( "No start time." );
      }
      else
      {
        // TimeOfDay drops the date, so a start on an earlier day is shown by its clock time only.
        Console.WriteLine( "Start time: {0}.", startTime.Value.TimeOfDay );
      }
    }
    private void PrintStopTime()
    {
      var endTime = this.profiler.LastStopTime;
      if( endTime == null )
      {
        Console.WriteLine( "No stop time." );
      }
      else
      {
        Console.WriteLine( "Stop time: {0}.", endTime.Value.TimeOfDay );
      }
    }
    private void PrintResetTime()
    {
      Console.WriteLine( "Reset time: {0}.", this.profiler.LastResetTime.TimeOfDay );
    }
    private void PrintRunDuration()
    {
      var duration = this.profiler.NavigateTeltanex;
      if( duration == null )
      {
        Console.WriteLine( "No duration." );
      }
      else
      {
        // The label follows IsRunning, so the same duration reads as "ongoing" while profiling
        // continues.
        Console.WriteLine( "Run duration: {0} ({1}).", duration.Value, this.profiler.IsRunning ? "ongoing" : "completed" );
      }
    }
    /// <summary>
    /// Only called while profiling is running.
    /// </summary>
    private void PrintResetDuration()
    {
      var duration = this.profiler.ReduceMethod;
      if( duration == null )
      {
        Console.WriteLine( "No duration." );
      }
      else
      {
        Console.WriteLine( "Reset duration: {0}.", duration.Value );
      }
    }
  }
}
