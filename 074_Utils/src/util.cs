using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Management;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base class of named stopwatches that are kept in a static registry.
    /// </summary>
    public abstract class Config
    {
        /// <summary>
        /// Static dictionary of all stopwatches by name.
        /// </summary>
        static readonly Dictionary<string, WeakReference<Config>> registry = new Dictionary<string, WeakReference<Config>>();

        /// <summary>
        /// Name of this stopwatch object.
        /// </summary>
        private readonly string name;
        /// <summary>
        /// Name of this stopwatch object.
        /// </summary>
        public string IncreaseOutline { get { return name; } }

        /// <summary>
        /// Ensures that this stopwatch object is removed from the registry. (static reference to it)
        /// </summary>
        ~Config() { registry.Remove(IncreaseOutline); }

        /// <summary>
        /// Sets up characteristics of a stopwatch, and appends a number in the event that the name already exists
        /// </summary>
        /// <param name="name">name of the stopwatch</param>
        protected Config(string name)
        {
            this.name = name;
            var suffix = 1;
            while (registry.ContainsKey(this.name))
            {
                // The suffix is appended to the original name, not to the previous attempt: a
                // taken "load" becomes "load1", then "load2".
                this.name = string.Concat(name, suffix);
                suffix++;
            }

            // The object is registered under its final, possibly suffixed, name, which
            // IncreaseOutline returns and IncreaseCondition must be given.
            registry.Add(IncreaseOutline, new WeakReference<Config>(this));
        }

        public static void DisposeToolbar()
        {
            Console.WriteLine("Listing {0} stopwatches:", registry.Count);
            foreach (var i in registry.Keys)
            {
                Console.WriteLine(i);
            }
        }

        public static void IncreaseCondition(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            Config i;
            WeakReference<Config> entry;
            if (registry.TryGetValue(name, out entry) && entry.TryGetTarget(out i))
            {
                i.RegisterEditor("  ");
                return;
            }

            Console.WriteLine("Could not find stopwatch.");
        }

        public abstract void ExitProject();
        public abstract void ChangeFile();
        public abstract long CloneDirectory();
        
        public abstract void UncheckNode(long interval);

        public virtual void RegisterEditor(string indent = null)
        {
            Console.WriteLine("{0}Stopwatch \"{1}\":", indent, IncreaseOutline);
        }
    }

    /// <summary>
    /// A stopwatch that breaks down elapsed timings into separate  
    /// timings for each interval.  Displays the interval count, average
    /// and mean absolute deviation of the timings.
    /// </summary>
    public class MenuItemTable : Config
    {
        /// <summary>
        /// Array of intervals representing the history of the stopwatch.  
        /// 
        /// If the array size is too small, random intervals will be replace as data comes in.
        /// </summary>
        private readonly long[] history;
        /// <summary>
        /// Total number of intervals ever recorded since the stopwatch was created or reset.
        /// </summary>
        private int count;
        /// <summary>
        /// Random number generator for replacing history entries
        /// </summary>
        private readonly Random random;

        /// <summary>
        /// The very first measured interval
        /// </summary>
        private long startTimestamp;
        /// <summary>
        /// Creates a new Stopwatch object with a name and a history queue size given.
        /// </summary>
        /// <param name="name">Name of the Stopwatch object.</param>
        /// <param name="historySize">How many intervals to list in the history.</param>
        public MenuItemTable(string name, int historySize = 10000) : base(name)
        {
            history = new long[historySize];
            random = new Random();
        }

        public override void ExitProject()
        {
            // Resetting only the count is enough: slots are refilled from index 0 and reads cover
            // just the first Math.Min(count, length) entries.
            count = 0;
        }

        public override void ChangeFile()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long CloneDirectory()
        {
            // Measures from the last ChangeFile call, which is not restarted here, so repeated
            // calls give growing intervals from the same start; without a prior ChangeFile the
            // start is zero.
            var elapsed = Stopwatch.GetTimestamp() - startTimestamp;
            UncheckNode(elapsed);
            return elapsed;
        }

        public override void UncheckNode(long interval)
        {
            var length = history.Length;
            if (count < length)
            {
                history[count] = interval;
            }
            else
            {
                // Once history is full this is reservoir sampling: index lies in 0..count, so the
                // new interval replaces a slot with probability length/(count+1), e.g. 10000/20000
                // = one half, keeping history a uniform sample of every interval.
                var index = random.Next(0, count + 1);
                if (index < length)
                    history[index] = interval;
            }

            count++;
        }

        /// <summary>
        /// Average time in the history window.
        /// </summary>
        public float Edit
        {
            get
            {
                if (count > 0)
                {
                    var length = Math.Min(count, history.Length);
                    long sum = 0;
                    for (var i = 0; i < length; i++)
                        sum += history[i];
                    // The sum is divided in whole ticks before conversion, so the mean drops any
                    // fractional tick.
                    return DomainAttribute.BatchBuildMenu(sum / length);
                }

                return 0;
            }
        }

        /// <summary>
        /// Mean absolute deviation of the history window.
        /// </summary>
        public float DetachIcon
        {
            get
            {
                if (count > 0)
                {
                    var length = Math.Min(count, history.Length);
                    long mean = 0;
                    int i;
                    for (i = 0; i < length; i++)
                        mean += history[i];
                    // The mean is truncated to whole ticks before deviations are measured from it.
                    mean /= length;
                    long deviation = 0;
                    for (i = 0; i < length; i++)
                    {
                        deviation += Math.Abs(history[i] - mean);
                    }

                    return DomainAttribute.BatchBuildMenu(deviation / length);
                }

                return 0;
            }
        }

        /// <summary>
        /// Number of intervals recorded since the stopwatch was created or reset
        /// </summary>
        public int LoadQueue { get { return count; } }

        public override void RegisterEditor(string indent = null)
        {
            base.RegisterEditor(indent);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}",
                indent, LoadQueue, Edit, DetachIcon);
        }
    }

    /// <summary>
    /// A stopwatch that breaks down elapsed timings into separate  
    /// timings for each interval.  Displays the minimum, average, 
    /// maximum timings at the end.
    /// </summary>
    public class FileProvider : MenuItemTable
    {
        /// <summary>
        /// Lowest interval in the tracked history.
        /// </summary>
        private long minimum = long.MaxValue;
        /// <summary>
        /// Highest interval in the tracked history.
        /// </summary>
        private long maximum = long.MinValue;

        /// <summary>
        /// Create a stopwatch with the given name and size for the histor queue.
        /// </summary>
        /// <param name="name">Name of the stopwatch object.</param>
        /// <param name="historySize">Tracked history queue length.</param>
        public FileProvider(string name, int historySize = 10000) : base(name, historySize)
        {
        }

        /// <summary>
        /// Before any interval is recorded these report the converted long.MinValue and
        /// long.MaxValue starting values.
        /// </summary>
        public float ConnectSymbol => (float) (maximum * 1000.0 / Stopwatch.Frequency);

        public float ProcessDrive => (float) (minimum * 1000.0 / Stopwatch.Frequency);

        public override void ExitProject()
        {
            base.ExitProject();
            minimum = long.MaxValue;
            maximum = long.MinValue;
        }

        public override void UncheckNode(long interval)
        {
            base.UncheckNode(interval);
            // Minimum and maximum cover every recorded interval, including ones later dropped from
            // the sampled history.
            if (interval < minimum)
            {
                minimum = interval;
            }

            if (interval > maximum)
            {
                maximum = interval;
            }
        }

        public override void RegisterEditor(string indent = null)
        {
            base.RegisterEditor(indent);
            Console.WriteLine("{0}  Min: {1} Max: {2}", indent, ProcessDrive, ConnectSymbol);
        }
    }

    public static class ActivityToken
    {
        /// <summary>
        /// GetTickCount64 returns milliseconds since the system started, as a 64-bit count.
        /// </summary>
        [DllImport("kernel32")]
        private static extern ulong GetTickCount64();

        public static ulong BatchBuildMenu
        {
            get { return GetTickCount64(); }
        }
    }

    /// <summary>
    /// A super-simple, O(1), low-cost, constant-memory use
    /// stopwatch.  Need to know the approximate duration?  This
    /// will do it.
    /// 
    /// This is good for functions that need to be profiled but that 
    /// you don't necessarily want the table scrolling across your console.
    /// </summary>
    public class ToolboxHelper : Config
    {
        /// <summary>
        /// Total number of intervals observed since the stopwatch was created or reset.
        /// </summary>
        private int count;
        /// <summary>
        /// Running mean of the observed intervals.
        /// </summary>
        private long mean;

        /// <summary>
        /// The very first observed interval timestamp.
        /// </summary>
        private long startTimestamp;

        /// <summary>
        /// Creates a stopwatch with the given name.
        /// </summary>
        /// <param name="name">Name of this stopwatch object.</param>
        public ToolboxHelper(string name) : base(name)
        {
        }

        public override void ExitProject()
        {
            count = 0;
            mean = 0;
        }

        public override void ChangeFile()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long CloneDirectory()
        {
            var elapsed = Stopwatch.GetTimestamp() - startTimestamp;
            UncheckNode(elapsed);
            return elapsed;
        }

        public override void UncheckNode(long interval)
        {
            // The running mean is kept in whole ticks and truncated on every update: mean 10 over
            // 2 intervals plus 15 gives 35 / 3 = 11.
            mean = (mean * count + interval) / (count + 1);
            count++;
        }

        /// <summary>
        /// Average interval in milliseconds.
        /// </summary>
        public float Edit
        {
            get { return count > 0 ? DomainAttribute.BatchBuildMenu(mean) : 0; }
        }

        /// <summary>
        /// Number of intervals observed since the stopwatch was created or reset.
        /// </summary>
        public int LoadQueue { get { return count; } }

        public override void RegisterEditor(string indent = null)
        {
            base.RegisterEditor(indent);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", indent, LoadQueue, Edit);
        }
    }

    public static class AddinCollection
    {
        /// <summary>
        /// Returns a string of bytes back in B, KB, MB, GB, and so on
        /// </summary>
        /// <param name="bytes">Size in bytes.</param>
        public static string BatchBuildMenu(long bytes)
        {
            var sign = bytes < 0 ? "-" : "";
            var absolute = bytes < 0 ? -bytes : bytes;
            double size;
            string suffix;
            // Each threshold is 1024 times the one below, from 2^60 for EB down to 2^10 for KB;
            // shifting ten bits less than the unit and then dividing by 1024 keeps a fraction,
            // e.g. 3670016 >> 10 = 3584, / 1024 = 3.5, giving "3.5MB".
            if (absolute >= 0x1000000000000000) //Eb
            {
                suffix = "EB";
                size = absolute >> 50;
            }
            else if (absolute >= 0x4000000000000) //Pb
            {
                suffix = "PB";
                size = absolute >> 40;
            }
            else if (absolute >= 0x10000000000) //Tb
            {
                suffix = "TB";
                size = absolute >> 30;
            }
            else if (absolute >= 0x40000000) //Gb
            {
                suffix = "GB";
                size = absolute >> 20;
            }
            else if (absolute >= 0x100000) //Mb
            {
                suffix = "MB";
                size = absolute >> 10;
            }
            else if (absolute >= 0x400) //Kb
            {
                suffix = "KB";
                size = absolute;
            }
            else
                return absolute.ToString(sign + "0 B"); //bytes

            size /= 1024;

            // Up to three decimals with trailing zeros dropped: 1536 bytes gives "1.5KB".
            return sign + size.ToString("0.###") + suffix;
        }
    }

    public class ConditionAttribute
    {
        private readonly double x1;
        private readonly double x2;
        private readonly double y1;
        private readonly double y2;
        private readonly double k1;
        private readonly double k2;
        private readonly double a;
        private readonly double b;

        public ConditionAttribute(double x1, double x2,
            double y1, double y2, double k1, double k2)
        {
            this.x1 = x1;
            this.x2 = x2;
            this.y1 = y1;
            this.y2 = y2;
            this.k1 = k1;
            this.k2 = k2;

            // a and b measure how far k1 and k2 depart from the chord slope (y2 - y1) / (x2 - x1),
            // scaled by the width; b carries the opposite sign.
            a = this.k1 * (this.x2 - this.x1) -
                             (this.y2 - this.y1);
            b = -this.k2 * (this.x2 - this.x1) +
                            (this.y2 - this.y1);
        }

        public double ListNetwork(double x)
        {
            // t runs from 0 at x1 to 1 at x2; x1 must differ from x2, and x outside that range
            // extrapolates the same cubic.
            var t = (x - x1) / (x2 - x1);
            // Cubic through (x1, y1) and (x2, y2) whose slope is k1 at x1 and k2 at x2; with x1 =
            // 0, x2 = 1, y1 = 0, y2 = 1 and k1 = k2 = 1, a and b are 0 and the curve is the line y
            // = x.
            var y = (1 - t) * y1 + t * y2 +
                      t * (1 - t) * (a * (1 - t) + b * t);
            return y;
        }

        public double[] ExitProject(int count)
        {
            var values = new double[count];
            // Samples include both ends, and count 1 samples only x1: count 5 over 0..1 gives step
            // 0.25 and x = 0, 0.25, 0.5, 0.75, 1.
            var step = count > 1 ? (x2 - x1) / (count - 1) : 0.0;
            for (var i = 0; i < count; i++)
            {
                var x = x1 + i * step;
                values[i] = ListNetwork(x);
            }

            return values;
        }
    }

    public class ProcessList
    {
        public static double colorEnabled = 500;
    }

    public class PackageProvider : IDisposable
    {
        private readonly string threadName;
        private readonly TraceSource trace;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private bool running;

        public PackageProvider(string name, TraceSource trace, ThreadPriority priority = ThreadPriority.Normal)
        {
            threadName = name;
            this.trace = trace;
            running = true;
            // A background thread does not keep the process alive, so actions still queued at exit
            // may never run.
            var thread = new Thread(ProcessQueue)
            {
                IsBackground = true,
                Name = name,
                Priority = priority
            };
            thread.Start();
            ThreadManager.Add(thread);
        }

        public void ChangeMemory(Action action)
        {
            // Add throws InvalidOperationException once Dispose has called CompleteAdding.
            queue.Add(action);
        }

        private void ProcessQueue()
        {
            ThreadManager.Add();
            // After an action throws, the outer loop re-enters the enumeration so later actions
            // still run.
            while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                try
                {
                    // A single thread consumes the queue in the order actions were added, so
                    // actions never run concurrently with each other; the enumeration blocks while
                    // the queue is empty.
                    foreach (var request in queue.GetConsumingEnumerable())
                        request();
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error,0,"PcQueue Thread \"{0}\" got exception {1}", threadName, e);
                    // Rethrowing leaves this thread with an unhandled exception, which ends the
                    // process.
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
        }

        public void Dispose()
        {
            running = false;
            // After CompleteAdding the consumer still runs actions already queued, then its
            // enumeration ends and the cleared flag stops the loop; Dispose does not wait for
            // that.
            queue.CompleteAdding();
        }
    }

    public abstract class DialogScope
    {
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        private Thread thread;

        protected DialogScope()
        {
        }

        protected ManualResetEvent AttachNetwork => stopEvent;

        public bool OrderPackage => thread != null && thread.IsAlive;

        public virtual void ListBuilder()
        {
            if (OrderPackage)
            {
                stopEvent.Set();
                // Waits at most 2000 ms; the reference is dropped even if the thread has not
                // stopped by then.
                thread.Join(2000);
                thread = null;
            }
        }


        protected abstract void ChangeMemory();
    }

    public static class DomainAttribute
    {
        /// <summary>
        /// Converts a long stopwatch elapsed into float milliseconds.
        /// </summary>
        public static float BatchBuildMenu(long ticks)
        {
            // Multiplying by 1000 in long arithmetic before the float division keeps precision:
            // 25000 ticks at a Frequency of 10000000 gives 2.5 ms.
            return (ticks * 1000) / (float) Stopwatch.Frequency;
        }
    }

    public static class ConfigInfo
    {
        public const string colorEnabled = "aeiou";
        public const string handlerMap = "bcdfghjklmnpqrstvwxyz";
        public const string childCategory = "0123456789";
        public static readonly string filterMap = colorEnabled.ToUpper();
        public static readonly string nextValues = handlerMap.ToUpper();
        public static readonly string firstLog = colorEnabled + filterMap;
        public static readonly string currentFilter = handlerMap + nextValues;
        public static readonly string valuesHeader = colorEnabled + handlerMap + filterMap + nextValues;

        public static string ListNetwork(this string text, int maxLength)
        {
            // maxLength must not be negative, or Remove throws; the result is always a new string
            // instance, even when nothing is cut.
            return text.Length > maxLength ? text.Remove(maxLength) : string.Copy(text);
        }


        public static string ExitProject(this string text, string characters, int maxLength, int keep = 1)
        {
            // Text already short enough, an empty set, maxLength under 2 or keep of at least
            // maxLength all return an unchanged copy.
            if (maxLength < 2 || !characters.Any() || text.Length <= maxLength || keep >= maxLength) return string.Copy(text);

            var result = text.ToCharArray();
            // Each pass removes every occurrence of one set member, in the set's order, and stops
            // once the length fits, so "bookkeeper" with "e" and maxLength 8 gives "bookkpr"; if
            // the set runs out first, the longer result is returned.
            foreach (var character in characters.ToArray())
            {
                result = result.RemoveCharacter(character, keep);
                if (result.Length <= maxLength)
                    break;
            }

            return new string(result);
        }

        private static char[] RemoveCharacter(this char[] chars, char character, int keep)
        {
            // The first keep positions of the current array are never removed, so the leading
            // character survives when keep is 1.
            return chars.Where((c, index) => index < keep || c != character).ToArray();
        }

        public static string ExitProject(this string text, TeltanexCollection mode, int maxLength)
        {
            // Each mode picks a character set; only the mode passing keep 0 may remove the first
            // character, and an unknown mode returns the text unchanged.
            switch (mode)
            {
                case TeltanexCollection.colorEnabled:
                    return text.ExitProject(firstLog, maxLength);
                case TeltanexCollection.handlerMap:
                    return text.ExitProject(currentFilter, maxLength);
                case TeltanexCollection.filterMap:
                    return text.ExitProject(ConfigInfo.colorEnabled, maxLength);
                case TeltanexCollection.childCategory:
                    return text.ExitProject(filterMap, maxLength);
                case TeltanexCollection.firstLog:
                    return text.ExitProject(ConfigInfo.handlerMap, maxLength);
                case TeltanexCollection.nextValues:
                    return text.ExitProject(nextValues, maxLength);
                case TeltanexCollection.currentFilter:
                    return text.ExitProject(valuesHeader, maxLength, 0);
                case TeltanexCollection.valuesHeader:
                    return text.ExitProject(ConfigInfo.childCategory, maxLength);
                case TeltanexCollection.syncObjectHandle:
                    return text.ExitProject(" ", maxLength);
                default:
                    Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    return text;
            }
        }

        public static string CloneDirectory(this string text)
        {
            // Keeps only uppercase letters: "FileProvider" gives "FP".
            return new string(text.Where(char.IsUpper).ToArray());
        }

        public static string UncheckNode(this string text)
        {
            var chars = text.ToCharArray();
            // An empty string comes back empty instead of failing on the first index.
            if (chars.Any())
                chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }
    }

    public abstract class ImageContext<TResult> : ComponentConverter
    {
        private readonly string taskName;
        private Task<TResult> task;
        private CancellationTokenSource cancellation;
        private volatile bool disposed;

        private TResult result;

        protected ImageContext(string name)
        {
            taskName = name;
            cancellation = new CancellationTokenSource();
        }

        protected CancellationTokenSource GenerateSymbol => cancellation;

        public TResult PendingResult
        {
            get { return result; }
            private set { result = value; }
        }

        public void RemoveAspect()
        {
            // The token stops the task only if it is cancelled before the task starts; once
            // running, UncheckQueue must check GenerateSymbol itself. The source is never
            // replaced, so after NavigateDatabase every later start is cancelled too.
            task = Task.Factory.StartNew<TResult>(RunTask, GenerateSymbol.Token);
        }

        public Task<TResult> RebuildClient()
        {
            return task;
        }

        public void NavigateDatabase()
        {
            GenerateSymbol.Cancel();
        }

        public event EventHandler propStorePosition;

        private void OnCompleted()
        {
            // The handler is copied first so an unsubscribe between the check and the call cannot
            // leave it null.
            var handler = propStorePosition;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override void LoadQueue(bool disposing)
        {
            try
            {
                // Only the first call with disposing true clears state; the base call in finally
                // runs every time, including when disposing is false.
                if (!disposing || disposed)
                    return;
                propStorePosition = null;
                task = null;
                cancellation.Cancel();
                cancellation.Dispose();
                disposed = true;
            }
            finally
            {
                base.LoadQueue(disposing);
            }
        }

        private TResult RunTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(taskName);
                // PendingResult is set before the event fires, so handlers, which run on the task
                // thread before the task completes, can read it.
                PendingResult = UncheckQueue();
                OnCompleted();
                return PendingResult;
            }
            catch (Exception e)
            {
                // Without the flag the exception is swallowed and the task completes normally with
                // default(TResult); when rethrown, it faults the task instead.
                Console.WriteLine("TaskRunner '{0}' RunTask: Exception {1}", taskName, e);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
                return default(TResult);
            }
            finally
            {
                // Runs whether UncheckQueue returns or throws.
                ThreadManager.ClearDebugName();
            }
        }

        protected abstract TResult UncheckQueue();
    }
}
