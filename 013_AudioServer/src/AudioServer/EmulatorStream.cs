/*
 * Collects pending coefficient writes, one per writer instance and callback index, and flushes
 * them when the MenuItemType singleton raises its fontPosition event. Queueing in QuoteActivity
 * and flushing share one lock-protected set, which a flush takes and replaces with null under the
 * lock, so each flush owns its batch and writes queued meanwhile go into the next one. A flush
 * either processes entries in set order or, when the event asks for order, sorts them by gain
 * change factor and inserts at most one interpolator barrier before the first increase that
 * follows a decrease.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    /// <remarks>
    /// When setting a DSP coeff, this collator collates all updates with the same callback index, which prevents double
    /// callbacks which could send duplicate commands to the DSP.
    /// </remarks>
    internal class EmulatorStream
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspCoeffWriteCollator");
        /// <summary>
        /// Shared instance, created by the static constructor and exposed through
        /// PathDspWriteCollator.
        /// </summary>
        private static EmulatorStream instance;
        private readonly object syncObject = new object();
        private HashSet<ActivatorFactory> pending;

        static EmulatorStream()
        {
            PathDspWriteCollator = new EmulatorStream();
        }

        /// <summary>
        /// Every instance subscribes to the singleton's event in its constructor, so each one
        /// flushes on that event.
        /// </summary>
        public EmulatorStream()
        {
            Singleton<MenuItemType>.Instance.fontPosition += OnProcess;
        }

        public static EmulatorStream PathDspWriteCollator
        {
            get
            {
                return instance;
            }

            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Returns the singleton's InsertDockingPane flag directly.
        /// </summary>
        public static bool SortVector()
        {
            return Singleton<MenuItemType>.Instance.InsertDockingPane;
        }

        private void OnProcess(object sender, MenuItemType.ImageList e)
        {
            ProcessPending(e.NonPercentageThingsWereFired);
        }

        /// <summary>
        /// The set is created lazily; adding an entry equal to one already queued (same writer
        /// instance and callback index) has no effect, which is how repeated writes collapse into
        /// one.
        /// </summary>
        public void QuoteActivity(DriveInfo writer, int callbackIndex = 0)
        {
            lock (syncObject)
            {
                if (this.pending == null)
                {
                    this.pending = new HashSet<ActivatorFactory>();
                }

                ActivatorFactory entry = new ActivatorFactory(writer, callbackIndex);
                this.pending.Add(entry);
            }
        }

        /// <summary>
        /// Magnitude of new over old coefficient; zeros become 1e-20 so the division is defined.
        /// E.g. old 0.5, new 1.0 gives 2; old 0, new 0 gives 1; old 0, new 1 gives 1e20.
        /// </summary>
        private double GetGainChangeFactor(ActivatorFactory entry)
        {
            DriveInfo writer = entry.CoeffWriter;
            int callbackIndex = entry.CoeffWriterCallbackIndex;

            double oldValue = writer.HideComponent(callbackIndex);
            double newValue = writer.RebuildWindow(callbackIndex);

            if (oldValue == 0.0)
            {
                oldValue = 1e-20;
            }

            if (newValue == 0.0)
            {
                newValue = 1e-20;
            }

            return Math.Abs(newValue / oldValue);
        }

        /// <summary>
        /// The ordered flag comes from the event arguments and chooses between plain and sorted
        /// processing.
        /// </summary>
        private void ProcessPending(bool ordered)
        {
            HashSet<ActivatorFactory> entries;

            lock (syncObject)
            {
                entries = pending;
                pending = null;
            }

            if (entries != null)
            {
                if (!ordered)
                {
                    // Process as-is
                    foreach (ActivatorFactory entry in entries)
                    {
                        entry.CoeffWriter.ProcessGroup(entry.CoeffWriterCallbackIndex);
                    }
                }
                else
                {
                    // Sort into order of who needs to snap first.
                    // Actually do the sorting per-coeff rather than on the full object so any changes since accumulation
                    // are accounted for.
                    var sorted = entries.Select(CreateEntry).ToArray().OrderBy(i => i.GainChangeFactor);

                    // Insert a sync barrier before the first increase that follows a decrease
                    bool seenDecrease = false;
                    bool seenIncrease = false;

                    // Factors are computed from the writers' current values at flush time and
                    // sorted ascending, so decreases run before increases. E.g. factors 0.5, 1, 2:
                    // 0.5 marks a decrease, 1 is neither, 2 gets the barrier before its write;
                    // with 1, 2, 3 no barrier is added.
                    foreach (MenuItemResolver<ActivatorFactory, double> item in sorted)
                    {
                        if (!seenIncrease)
                        {
                            seenDecrease = seenDecrease || item.GainChangeFactor < 1;
                            bool isIncrease = item.GainChangeFactor > 1;

                            if (seenDecrease && isIncrease)
                            {
                                PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.InsertLevelInterpolatorBarrier();
                                trace.TraceEvent(TraceEventType.Verbose, 0, "Applied DSP interpolate sync point");
                            }

                            // After the first increase, checks stop, so a flush adds one barrier
                            // at most.
                            seenIncrease = isIncrease;
                        }

                        ActivatorFactory entry = item.ObjectToWrite;
                        entry.CoeffWriter.ProcessGroup(entry.CoeffWriterCallbackIndex);
                    }
                }
            }
        }

        private MenuItemResolver<ActivatorFactory, double> CreateEntry(ActivatorFactory entry)
        {
            return new MenuItemResolver<ActivatorFactory, double>(entry, GetGainChangeFactor(entry));
        }

        /// <summary>
        /// Queue entry keyed on the writer's reference identity and the callback index, not on the
        /// writer's own Equals.
        /// </summary>
        private class ActivatorFactory
        {
            private DriveInfo coeffWriter;
            private int callbackIndex;

            public ActivatorFactory(DriveInfo coeffWriter, int callbackIndex)
            {
                this.CoeffWriter = coeffWriter;
                this.CoeffWriterCallbackIndex = callbackIndex;
            }

            public DriveInfo CoeffWriter
            {
                get
                {
                    return coeffWriter;
                }

                private set
                {
                    coeffWriter = value;
                }
            }

            public int CoeffWriterCallbackIndex
            {
                get
                {
                    return callbackIndex;
                }

                private set
                {
                    callbackIndex = value;
                }
            }

            public bool Matches(ActivatorFactory other)
            {
                if (other == null)
                {
                    return false;
                }

                if (other.GetType() != GetType())
                {
                    return false;
                }

                return ReferenceEquals(CoeffWriter, other.CoeffWriter) && CoeffWriterCallbackIndex.Equals(other.CoeffWriterCallbackIndex);
            }

            public override bool Equals(object other)
            {
                if (other == this)
                {
                    return true;
                }

                return Matches(other as ActivatorFactory);
            }

            public override int GetHashCode()
            {
                // Identity hash XOR index, consistent with Matches so equal entries land in the
                // same bucket.
                return RuntimeHelpers.GetHashCode(CoeffWriter) ^ CoeffWriterCallbackIndex;
            }
        }
    }
}
