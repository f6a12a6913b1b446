/*
 * Provides command-interpreter commands that write and show ProcessUtil's global settings, a test
 * of WPF Dispatcher timer latency at each priority, and a wrapper that times a
 * DispatcherOperation. WriteGlobalSettingsCommand builds a "Write" Cmd with an optional file path
 * and reports the result on the console, and ShowGlobalSettingsCommand passes ProcessUtil to a
 * base class that lists public static properties. DispatcherLatencyTest starts a 10 ms
 * DispatcherTimer for each usable priority. Each tick feeds a StubHelper that collects the gaps
 * between ticks, and its "Show" and "Clear" commands print or clear these figures.
 * DispatcherOperationWrapper records Stopwatch timestamps at construction, on pending-state
 * changes and on completion, and reads the operation's non-public Name and _method members through
 * reflection.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
   internal sealed class WriteGlobalSettingsCommand
   {
      public WriteGlobalSettingsCommand()
      {
      }

      private const string FilePathArgName = "filePath";

      /// <summary>
      /// Writes config values back to a file
      /// </summary>
      public CmdBase Command
      {
         get
         {
            // A new Cmd is built on every read of Command; its single argument is optional, so
            // Write may receive no value for it.
            return new Cmd("Write", string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)), Write, new Argument[]
            {
               new OptionalArgument(FilePathArgName,
                  "Optional path of the file to write to; omit to create/overwrite the standard config file.")
            });
         }
      }

      private static void Write(UserArgumentValues args)
      {
         string filePath;
         // When the user omits the path, null is passed on, which the argument's help text
         // describes as the standard config file.
         if(!args.GetValueForArgument(FilePathArgName, out filePath))
         {
            filePath = null;
         }

         if(ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
         {
            // A null path is printed as "standard location".
            Console.WriteLine("Successfully wrote global settings to file at {0}.",filePath??"standard location");
         }
         else
         {
            Console.WriteLine("ERROR: failed to write global settings to file.");
         }
      }
   }

   /// <summary>
   /// All behaviour comes from the base class, which is given the command name "Show" and
   /// typeof(ProcessUtil).
   /// </summary>
   internal sealed class ShowGlobalSettingsCommand : PRIRORA.Diagnostics.Reflection.ShowPublicStaticPropertiesCommand
   {
      public ShowGlobalSettingsCommand() : base("Show", typeof(ProcessUtil))
      {
      }
   }

   internal class DispatcherLatencyTest 
   {
      private readonly Dispatcher m_dispatcher;
      private readonly System.Collections.Generic.Dictionary
         <DispatcherPriority, StubHelper> m_stubHelpers = 
            new System.Collections.Generic.Dictionary<DispatcherPriority, StubHelper>();

      public DispatcherLatencyTest(CmdLevel cmdLevel, Dispatcher dispatcher, int nInstances = 0)
      {
         // With a null dispatcher the Show and Clear commands are still added but CreateStubs
         // makes no timers, so Show prints nothing.
         this.m_dispatcher = dispatcher;
         
         cmdLevel.AddCmd(new Cmd("Show", "Show useful stats from Dispatcher latency test", Show));
         cmdLevel.AddCmd(new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", Clear));

         CreateStubs();
      }


      private void CreateStubs()
      {
         if(m_dispatcher != null)
         {
            foreach(DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
            {
               // Every DispatcherPriority value except Invalid and Inactive gets one timer and one
               // StubHelper, keyed by that priority.
               if(priority != DispatcherPriority.Invalid && priority != DispatcherPriority.Inactive)
               {
                  var helper = new StubHelper();
                  // IsEnabled = true starts each timer at once; the timer is not kept in a field,
                  // and Tag carries the helper so Timer_Tick can find the right priority's stats.
                  var timer = new DispatcherTimer(priority, m_dispatcher)
                  {
                     Tag = helper,
                     Interval = TimeSpan.FromMilliseconds(10),
                     IsEnabled = true
                  };
                  
                  timer.Tick += Timer_Tick;
                  m_stubHelpers.Add(priority, helper);
               }
            }
         }
      }
      
      

      private void Timer_Tick(object sender, EventArgs e)
      {
         try
         {
            ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");
            var timer = sender as DispatcherTimer;
            if(timer != null)
            {
               var helper = timer.Tag as StubHelper;
               if(helper != null)
                  helper.End(Stopwatch.GetTimestamp());
            }
         }
         finally
         {
            ThreadManager.ClearDebugName();
         }
      }

      private void Show()
      {
         foreach(var itr in m_stubHelpers)
         {
            // Each line is the priority followed by StubHelper.ToString's min, max and two
            // averages.
            Console.WriteLine("{0} {1}", itr.Key, itr.Value);
         }
      }
      
      private void Clear()
      {
         foreach(var itr in m_stubHelpers)
         {
            itr.Value.Reset();
         }
      }

      /// <summary>
      /// Stats for one priority: each End call after the first records the gap since the previous
      /// call. For example, calls at timestamps 1000 and 1250 record a duration of 250 ticks, which
      /// updates min, max, the lifetime sum and count, and joins a queue of the last 100 durations.
      /// </summary>
      private class StubHelper
      {
         private long m_lastTimestamp = 0;
         private long m_lifetimeSum = 0;
         private int m_count;
         private long m_min = long.MaxValue;
         private long m_max = long.MinValue;
         private const int MaxHistorySize = 100;
         private System.Collections.Generic.Queue<long>  m_history = new System.Collections.Generic.Queue<long>();

         public long Max
         {
            get { return m_max; }
         }

         public void End(long timestamp)
         {
            // A zero m_lastTimestamp marks "no earlier tick", so the first call only stores its
            // timestamp.
            if(this.m_lastTimestamp != 0)
            {
               var duration = timestamp - this.m_lastTimestamp;
               if(duration < m_min)
               {
                  m_min = duration;
               }

               if(duration > m_max)
               {
                  m_max = duration;
               }

               m_lifetimeSum += duration;
               ++m_count;

               m_history.Enqueue(duration);

               // When a 101st duration is queued, the oldest is dropped, so the rolling window
               // holds at most 100.
               if(m_history.Count > MaxHistorySize)
                  m_history.Dequeue();
            }

            this.m_lastTimestamp = timestamp;
         }

         public void Reset()
         {
            // Min and max go back to their extreme starting values so that the next recorded
            // duration replaces both.
            m_min = long.MaxValue;
            m_max = long.MinValue;
            m_lifetimeSum = 0;
            m_count = 0;
         }

         public override string ToString()
         {
            // Before any duration is recorded, min and max are still long.MaxValue and
            // long.MinValue and are converted as they are; both averages use integer division (for
            // example 25 over 4 gives 6) and use 0 when the count or history is empty.
            return "Min:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_min) + 
               "  Max:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_max) +
               "  Lifetime average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_count == 0 ? 0 : m_lifetimeSum/m_count) +
               "  Rolling average:" + StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_history.Count == 0 ? 0 : m_history.Sum()/m_history.Count);
         }
      }
   }

   /// <summary>
   /// Subscribes to the operation's Completed and Aborted events on construction and unsubscribes
   /// on either event or on Dispose. All timings are Stopwatch timestamps, and -1 (the value of
   /// NotAvailable) marks a figure that is not yet known.
   /// </summary>
   internal sealed class DispatcherOperationWrapper : IDisposable
   {
      private static readonly object[] s_noArgs = new object[0];
      /// <summary>
      /// Name is looked up as a non-public instance property and _method as a non-public field,
      /// once for the whole type; if a member is not found, the lookup yields null.
      /// </summary>
      private static readonly System.Reflection.PropertyInfo s_nameProperty = typeof(DispatcherOperation).GetProperty("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty);
      private static readonly System.Reflection.FieldInfo s_methodField = typeof(DispatcherOperation).GetField("_method", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty);

      public const int NotAvailable = -1;
      /// <summary>
      /// Volatile, so a Dispose on one thread is seen by CheckDisposed on another.
      /// </summary>
      private volatile bool m_disposed;
      private DispatcherOperation m_operation;

      public long? ProcessingPendingTimestamp
      {
         get { return m_processingPendingTimestamp; }
         private set { m_processingPendingTimestamp = value; }
      }

      private long? m_startedTimestamp;
      private long? m_completedTimestamp;
      
      private string m_name;
      private Delegate m_method;
      
      public readonly long ConstructedTimestamp;
      private long? m_processingPendingTimestamp;
      private DispatcherPriority m_priorityAtExecution;
      /// <summary>
      /// Starts as Invalid so that the first UpdatePendingState has a prior priority to compare
      /// with; afterwards it holds the priority seen at the last update.
      /// </summary>
      private DispatcherPriority m_lastPriority = DispatcherPriority.Invalid;

      public DispatcherOperationWrapper([JetBrains.Annotations.NotNull] DispatcherOperation operation)
      {
         // Taken first; it is the base for TicksSinceConstructed and MsSinceConstructed.
         ConstructedTimestamp = Stopwatch.GetTimestamp();

         PriorityAtExecution = DispatcherPriority.Invalid;
         m_operation = operation;
         // If AttachDialog is false for Invalid and true for the operation's starting priority,
         // this stamps ProcessingPendingTimestamp now.
         UpdatePendingState();

         m_operation.Completed += Operation_Completed;
         m_operation.Aborted += Operation_Aborted;
      }

      /// <summary>
      /// DispatcherOperation.Name (including for DispatcherTimer)
      /// </summary>
      public string Name
      {
         get
         {
            CheckDisposed();
            // The value is read once and then cached; a null result is read again on the next
            // call.
            return m_name ?? (m_name = (string)s_nameProperty.GetValue(m_operation, s_noArgs));
         }
      }

      /// <summary>
      /// Method that will be executed
      /// </summary>
      /// <remarks>For DispatcherTimers, <see cref="Target"/> is more useful</remarks>
      public Delegate Method
      {
         get
         {
            CheckDisposed();
            return m_method ?? (m_method = (Delegate)s_methodField.GetValue(m_operation));
         }
      }

      /// <summary>
      /// Object on which the method will be invoked
      /// </summary>
      /// <remarks>Should be DispatcherTimer for DispatcherTimers</remarks>
      public object Target
      {
         get
         {
            CheckDisposed();
            // Goes through Method, so the first call also performs and caches the reflective field
            // read.
            return Method.Target;
         }
      }

      /// <summary>
      /// Operation's current status
      /// </summary>
      public DispatcherOperationStatus Status
      {
         get
         {
            CheckDisposed();
            return m_operation.Status;
         }
      }

      public DispatcherPriority PriorityAtExecution
      {
         get { return m_priorityAtExecution; }
         private set { m_priorityAtExecution = value; }
      }

      private void MarkStarted()
      {
         if(m_startedTimestamp != null)
            throw new InvalidOperationException("Operation already started");

         // Called only from NotifyInvoked; a second call throws, so the start can be marked only
         // once.
         m_startedTimestamp = Stopwatch.GetTimestamp();
      }

      private void MarkCompleted()
      {
         if(m_completedTimestamp != null)
            throw new InvalidOperationException("Operation already completed");

         m_completedTimestamp = Stopwatch.GetTimestamp();
      }

      /// <summary>
      /// Stopwatch Ticks since operation constructed
      /// </summary>
      public long TicksSinceConstructed
      {
         get
         {
            CheckDisposed();
       
            return Stopwatch.GetTimestamp() - ConstructedTimestamp;
         }
      }

      /// <summary>
      /// Milliseconds since operation constructed
      /// </summary>
      public float MsSinceConstructed
      {
         get { return ActivityTreeConditionSet.DeleteStore(TicksSinceConstructed); }
      }

      /// <summary>
      /// Stopwatch Ticks the operation waited before running; -1 if it hasn't begun running yet
      /// </summary>
      public long WaitTicks
      {
         get
         {
            CheckDisposed();
            // Counts from the last time the operation entered a pending priority up to its
            // completion; for example, pending at 5000 and completed at 8000 gives 3000.
            if(m_completedTimestamp == null || ProcessingPendingTimestamp == null)
               return -1;
            return m_completedTimestamp.Value - ProcessingPendingTimestamp.Value;
         }
      }

      /// <summary>
      /// Stopwatch Ticks the operation spent running; -1 if it hasn't completed yet
      /// </summary>
      public long RunTicks
      {
         get
         {
            CheckDisposed();
            // Needs both NotifyInvoked and completion; without NotifyInvoked m_startedTimestamp
            // stays null and this returns -1.
            if(m_completedTimestamp == null || m_startedTimestamp == null)
               return -1;
            return m_completedTimestamp.Value - m_startedTimestamp.Value;
         }
      }

      /// <summary>
      /// Milliseconds the operation waited before running; -1 if it hasn't begun running yet
      /// </summary>
      public float WaitMs
      {
         get
         {
            long ticks = WaitTicks;
            // -1 is passed through unconverted so that callers can still test for it.
            if(ticks == -1)
               return -1;
            return ActivityTreeConditionSet.DeleteStore(ticks);
         }
      }

      /// <summary>
      /// Milliseconds the operation spent running; -1 if it hasn't completed yet
      /// </summary>
      public float RunMs
      {
         get
         {
            long ticks = RunTicks;
            if(ticks == -1)
               return -1;
            return ActivityTreeConditionSet.DeleteStore(ticks);
         }
      }

      /// <summary>
      /// Must be manually called after changing operation's <see cref="T:System.Windows.Threading.DispatcherPriority"/>
      /// </summary>
      public void PriorityChanged()
      {
         CheckDisposed();
         // Priority changes are not observed on their own; this call lets the pending timestamp
         // follow them.
         UpdatePendingState();
      }

      /// <summary>
      /// Must be manually called if <see cref="Method"/> is directly invoked
      /// </summary>
      public void NotifyInvoked()
      {
         CheckDisposed();
         MarkStarted();
      }
      /// <summary>
      /// Compares AttachDialog for the previous and current priority. Going from true to false
      /// clears the pending timestamp while the operation is pending or executing, and keeps it
      /// once the operation has completed or aborted. Going from false to true stamps the current
      /// time, and no change leaves it as it is. Any other status throws
      /// ArgumentOutOfRangeException.
      /// </summary>
      private void UpdatePendingState()
      {
         var currentPriority = m_operation.Priority;
         bool currentPending = ActivityTreeConditionSet.AttachDialog(currentPriority);
         if(ActivityTreeConditionSet.AttachDialog(m_lastPriority))
         {
            if(!currentPending)
            {
               switch(Status)
               {
                  case DispatcherOperationStatus.Pending:
                  case DispatcherOperationStatus.Executing:
                     ProcessingPendingTimestamp = null;
                     break;
                  case DispatcherOperationStatus.Aborted:
                  case DispatcherOperationStatus.Completed:
                     break;
                  default:
                     throw new ArgumentOutOfRangeException();
               }
            }
         }
         else if(currentPending)
         {
            ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
         }
         m_lastPriority = currentPriority;
      }

      private void Unsubscribe()
      {
         m_operation.Completed -= Operation_Completed;
         m_operation.Aborted -= Operation_Aborted;
      }

      private void Operation_Completed(object sender, EventArgs e)
      {
         // Uses the priority last seen by UpdatePendingState rather than reading the operation
         // again.
         PriorityAtExecution = m_lastPriority;

         Unsubscribe();
         // MarkCompleted throws on a second call, but Unsubscribe has already removed this
         // handler.
         MarkCompleted();
      }

      private void Operation_Aborted(object sender, EventArgs e)
      {
         Unsubscribe();
      }

      /// <summary>
      /// Returns a string representing the operation
      /// </summary>
      /// <returns>For DispatcherTimer objects, includes its interval and type of <see cref="Target"/></returns>
      public override string ToString()
      {
         CheckDisposed();

         // Name and Target go through reflection; after Dispose, CheckDisposed throws before any
         // of this runs.
         string ret = string.Format("[{0}][{1}][{2}]", Name, m_operation.Priority, Target);

         switch(Status)
         {
            case DispatcherOperationStatus.Pending:
               ret += string.Format("[posted {0}ms ago]", MsSinceConstructed);
               break;
            case DispatcherOperationStatus.Executing:
               ret += "[executing]";
               break;
            case DispatcherOperationStatus.Completed:
               ret += string.Format("[{0}ms to complete]", WaitMs);
               break;
            case DispatcherOperationStatus.Aborted:
               ret += "[aborted]";
               break;
            default:
               throw new ArgumentOutOfRangeException();
         }

         var timer = Target as DispatcherTimer;
         if(timer != null)
         {
            string timerbase = "DispatcherTimer " + ret;
            // The extra text from ActivityTreeConditionSet.PublishAssistant is added on a new line
            // only when it is not empty.
            string message = ActivityTreeConditionSet.PublishAssistant(timer);
            if(message != string.Empty)
            {
               return string.Format("{0}\n{1}", timerbase, message);
            }
            return timerbase;
         }

         return "DispatcherOperation" + ret;
      }
      /// <summary>
      /// Releases all resources consumed by the current instance of the <see cref="DispatcherOperationWrapper"/> class.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
      }

      private void Dispose(bool disposing)
      {
         if(!m_disposed)
         {
            if(disposing)
            {
               // Unsubscribe needs m_operation, so it has to run before that field is set to null;
               // a second Dispose skips this block because m_disposed is already true.
               Unsubscribe();
               m_operation = null;
               m_name = null;
               m_method = null;
            }
            m_disposed = true;
         }
      }

      [System.Diagnostics.DebuggerStepThrough]
      private void CheckDisposed()
      {
         if(m_disposed)
         {
            throw new ObjectDisposedException(typeof(DispatcherOperationWrapper).ToString());
         }
      }
   }
}
