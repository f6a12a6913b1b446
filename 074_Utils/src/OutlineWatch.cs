/*
 * Measures repeated intervals with Stopwatch timestamps and prints statistics about them. Each
 * timer derives from DeploymentInvoker, which registers it under a unique name in a static map of
 * weak references so the static methods can list or print it by name, and its finalizer removes
 * the entry. A caller calls RemoveView to mark a start and BatchBuildNetwork to record the elapsed
 * ticks through SortForm, while ViewFunction clears the recorded data. IconContext keeps a bounded
 * random sample of intervals, Bitmap adds a minimum and maximum to it, and DeviceSet keeps only a
 * running mean.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class Bitmap : IconContext
    {
        /// <summary>
        /// These sentinels stay until the first sample, so before then the getters pass
        /// Int64.MaxValue and Int64.MinValue on to OutlineEventArgs.ReplaceCondition.
        /// </summary>
        private long _min = Int64.MaxValue, _max = Int64.MinValue;

        public Bitmap(string name, int capacity = 10000)
            : base(name, capacity)
        {
        }

        public float NavigateForm { get { return OutlineEventArgs.ReplaceCondition(_max); } }
        public float PublishActivator { get { return OutlineEventArgs.ReplaceCondition(_min); } }

        public override void ViewFunction()
        {
            base.ViewFunction();
            _min = Int64.MaxValue;
            _max = Int64.MinValue;
        }

        public override void SelectForm(string indent = null)
        {
            base.SelectForm(indent);

            Console.WriteLine("{0}  Min: {1} Max: {2}",
                indent, PublishActivator, NavigateForm);
        }

        public override void SortForm(long elapsed)
        {
            // The base call puts the sample into the reservoir; min and max cover every sample,
            // not only the ones the reservoir keeps.
            base.SortForm(elapsed);

            if (elapsed < _min)
            {
                _min = elapsed;
            }

            if (elapsed > _max)
            {
                _max = elapsed;
            }
        }
    }

    public abstract class DeploymentInvoker
    {
        /// <summary>
        /// Internal mapping between stopwatches and their key for fast updates
        /// </summary>
        private static readonly Dictionary<string, WeakReference<DeploymentInvoker>> queryMap =
                new Dictionary<string, WeakReference<DeploymentInvoker>>();

        private readonly string _name;

        public abstract void ViewFunction();
        public abstract void RemoveView();
        public abstract long BatchBuildNetwork();
        public abstract void SortForm(long elapsed);

        protected DeploymentInvoker(string name)
        {
            _name = name;

            // Get a unique key based on given name
            int v = 1;
            // The suffix is added to the original name each time, so a taken "load" becomes
            // "load1", then "load2", never "load12".
            while (queryMap.ContainsKey(_name))
            {
                _name = name + v;
                v++;
            }

            // Only a weak reference is held, so registration does not keep the timer alive; the
            // entry stays until the finalizer removes it.
            queryMap.Add(BuildAspect, new WeakReference<DeploymentInvoker>(this));
        }

        ~DeploymentInvoker()
        {
            queryMap.Remove(BuildAspect);
        }

        public string BuildAspect
        {
            get { return _name; }
        }

        /// <summary>
        /// Dump the Stopwatch list to Console 
        /// </summary>
        public static void CleanCommand()
        {
            Console.WriteLine("Listing {0} stopwatches:", queryMap.Count);
            // Prints keys only, so a timer that was collected but not yet finalized is still
            // listed, unlike CleanStub, which checks the target.
            foreach (var sw in queryMap.Keys)
            {
                Console.WriteLine(sw);
            }
        }

        /// <summary>
        /// Dump Stopwatch detail to Console
        /// </summary>
        /// <param name="name"></param>
        public static void CleanStub(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            DeploymentInvoker sw;
            WeakReference<DeploymentInvoker> entry;
            if (queryMap.TryGetValue(name, out entry) && entry.TryGetTarget(out sw))
            {
                sw.SelectForm("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }

        public virtual void SelectForm(string indent = null)
        {
            Console.WriteLine("{0}Stopwatch \"{1}\":", indent, BuildAspect);
        }
    }

    public class IconContext : DeploymentInvoker
    {
        private readonly long[] _times;
        private int _count;
        private readonly Random _rand;

        private long _start;

        public IconContext(string name, int capacity = 10000)
            : base(name)
        {
            _times = new long[capacity];
            _rand = new Random(); // Note: not thread safe
        }

        public override void ViewFunction()
        {
            // Only the count is reset; old values stay in the array but are not read, because
            // reads stop at the count and refilling starts at slot 0.
            _count = 0;
        }

        public override void RemoveView()
        {
            _start = Stopwatch.GetTimestamp();
        }

        public override long BatchBuildNetwork()
        {
            // The difference is in Stopwatch ticks; without a prior RemoveView call, _start is
            // still zero and the whole timestamp is recorded.
            long diff = Stopwatch.GetTimestamp() - _start;
            SortForm(diff);
            return diff;
        }

        /// <summary>
        /// Keeps a uniform random sample of at most capacity intervals: the first capacity values
        /// fill the array in order, then the nth value replaces a random slot with probability
        /// capacity/n.
        /// </summary>
        public override void SortForm(long elapsed)
        {
            // Similar to Vitter's Algorithm R
            int capacity = _times.Length;
            if (_count < capacity)
            {
                _times[_count] = elapsed;
            }
            else
            {
                // Next excludes its upper bound, so i ranges over 0 to _count; with capacity 2,
                // the third sample draws i from {0, 1, 2} and is kept with chance 2/3.
                int i = _rand.Next(0, _count + 1);
                if (i < capacity)
                {
                    _times[i] = elapsed;
                }
            }

            _count++;
        }

        public float SplitWindow
        {
            get
            {
                if (_count > 0)
                {
                    int n = Math.Min(_count, _times.Length);
                    long sum = 0;
                    for (int i = 0; i < n; i++)
                    {
                        sum += _times[i];
                    }
                    // Only the first min(count, capacity) slots are summed, and sum / n is integer
                    // division, so samples 3 and 4 give a mean of 3.
                    return OutlineEventArgs.ReplaceCondition(sum / n);
                }
                return 0;
            }
        }

        public float ExtractProcess
        {
            get
            {
                if (_count > 0)
                {
                    int n = Math.Min(_count, _times.Length);
                    long sum = 0;
                    for (int i = 0; i < n; i++)
                    {
                        sum += _times[i];
                    }
                    sum /= n;

                    long sumOfAbsDiffs = 0;
                    for (int i = 0; i < n; i++)
                    {
                        sumOfAbsDiffs += Math.Abs(_times[i] - sum);
                    }
                    // The deviation is taken around the truncated mean: samples 3 and 4 give mean
                    // 3, differences 0 and 1, and 1 / 2 truncates to 0.
                    return OutlineEventArgs.ReplaceCondition((sumOfAbsDiffs / n));
                }
                return 0;
            }
        }

        public int SearchVector
        {
            // Counts every recorded interval, including the ones the reservoir discarded.
            get { return _count; }
        }

        public override void SelectForm(string indent = null)
        {
            base.SelectForm(indent);

            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}",
                indent, SearchVector, SplitWindow, ExtractProcess);
        }
    }

    public class DeviceSet : DeploymentInvoker
    {
        private int _count;
        private long _mean;

        private long _start;

        public DeviceSet(string name)
            : base(name)
        {
        }

        public override void ViewFunction()
        {
            _count = 0;
            _mean = 0;
        }

        public override void RemoveView()
        {
            _start = Stopwatch.GetTimestamp();
        }

        public override long BatchBuildNetwork()
        {
            long diff = Stopwatch.GetTimestamp() - _start;
            SortForm(diff);
            return diff;
        }

        public override void SortForm(long elapsed)
        {
            // Updates the mean without storing samples and truncates at every step, so samples 1
            // and 2 give (1 * 1 + 2) / 2 = 1 rather than 1.5.
            _mean = (_mean * _count + elapsed) / (_count + 1);
            _count++;
        }

        public float SplitWindow
        {
            get
            {
                if (_count > 0)
                {
                    return OutlineEventArgs.ReplaceCondition(_mean);
                }
                return 0;
            }
        }

        public int SearchVector
        {
            get { return _count; }
        }

        public override void SelectForm(string indent = null)
        {
            base.SelectForm(indent);

            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}",
                indent, SearchVector, SplitWindow);
        }
    }
}
