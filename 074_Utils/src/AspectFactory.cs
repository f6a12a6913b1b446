/*
 * Named interval timer built on Stopwatch. FindConfig stores a start timestamp and starts the
 * watch, and DeleteBuilder stops it and folds the interval into a count, a minimum and a maximum.
 * The accumulated elapsed ticks give an average per interval. Every instance registers itself in a
 * static table of weak references under a unique case-insensitive name, and the finalizer removes
 * that entry, so ClearPackage and SelectDrive can print timers without keeping them alive.
 * ActivatorSite converts ticks to milliseconds for every reported value.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;

namespace PRIRORA.UtilsLib
{
    public class AspectFactory : Stopwatch
    {
        /// <summary>
        /// Weak references let a timer be collected while still listed, and keys compare ignoring
        /// case.
        /// </summary>
        private static Dictionary<string, WeakReference<AspectFactory>> instances = new Dictionary<string, WeakReference<AspectFactory>>(StringComparer.OrdinalIgnoreCase);

        private readonly string name;
        private int intervalCount;
        private long startTimestamp;
        private long minTicks = long.MaxValue;
        private long maxTicks = long.MinValue;

        public AspectFactory(string name)
        {
            // Example: "Parse" becomes "parse". If that is taken, the loop tries "Parse1", then
            // "Parse2", adding the suffix to the name as passed in. The case-insensitive keys make
            // these collide whatever their case.
            this.name = name.ToLower();

            //making sure we use a unique id.
            int i = 1;
            while (instances.ContainsKey(this.name))
            {
                this.name = name + i;
                i++;
            }

            instances.Add(CheckFile, new WeakReference<AspectFactory>(this));
        }

        ~AspectFactory()
        {
            instances.Remove(CheckFile);
        }

        public string CheckFile
        {
            get { return name; }
        }

        /// <summary>
        /// Each statistic reads 0 until DeleteBuilder has closed at least one interval, which keeps
        /// the long sentinels out of the output.
        /// </summary>
        public float QuoteCondition
        {
            get { return intervalCount > 0 ? ActivatorSite.InsertLine(minTicks) : 0; }
        }

        public float IncreaseLine
        {
            get { return intervalCount > 0 ? ActivatorSite.InsertLine(maxTicks) : 0; }
        }

        public float ViewTextFile
        {
            get
            {
                // Divides all ticks accumulated across Start/Stop cycles since the last reset by
                // the interval count.
                if (intervalCount > 0)
                    return ActivatorSite.InsertLine(ElapsedTicks / intervalCount);
                return 0;
            }
        }

        public int EditClient
        {
            get { return intervalCount; }
        }

        public void DisposeActivator()
        {
            Reset();
            minTicks = long.MaxValue;
            maxTicks = long.MinValue;
            intervalCount = 0;
        }

        public void FindConfig()
        {
            startTimestamp = GetTimestamp();
            Start();
        }

        public Stopwatch NavigateActivator()
        {
            return NavigateActivator("unnamed");
        }

        public Stopwatch NavigateActivator(string name)
        {
            return new AspectFactory(name);
        }

        public void DeleteBuilder()
        {
            // Measured from the timestamp FindConfig stored, so calling this without a prior
            // FindConfig measures from 0 or from an old start.
            long tm = GetTimestamp() - startTimestamp;
            Stop();
            minTicks = Math.Min(minTicks, tm);
            maxTicks = Math.Max(maxTicks, tm);
            intervalCount++;
        }

        public static void ClearPackage()
        {
            Console.WriteLine("Listing {0} stopwatches:", instances.Count);
            foreach (string stopwatch in instances.Keys)
            {
                Console.WriteLine(stopwatch);
            }
        }

        public static void SelectDrive(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            AspectFactory a;
            WeakReference<AspectFactory> entry;
            if (instances.TryGetValue(name, out entry) && entry.TryGetTarget(out a))
            {
                Console.WriteLine("Interval Count: " + a.EditClient + " Min: " + a.QuoteCondition + " Max: " + a.IncreaseLine + " Av: " + a.ViewTextFile);
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }
    }

    public static class ActivatorSite
    {
        public static float InsertLine(long ticks)
        {
            // Example: with Frequency 10,000,000, 25,000 ticks gives 25,000,000 / 10,000,000 = 2.5
            // ms.
            return ((float)(ticks * 1000)) / Stopwatch.Frequency;
        }
    }
}
