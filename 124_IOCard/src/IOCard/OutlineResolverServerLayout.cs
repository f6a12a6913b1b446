/*
 * A read-only decibel offset computed from boolean offsetters, each paired with an amount.
 * OpenVector registers offsetters, lets the subclass subscribe to them through EnableLine, and
 * computes the total. GenerateFile sums the amounts of the offsetters counted as applied, pushes
 * the total through EditCommand and enables the parameter. Subclasses decide when a total may be
 * applied (ProcessEditor) and what counts as on (ChangeAction). Raw conversions and memory writes
 * here always return false. The offsetter map is guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public abstract class OutlineResolverServerLayout : AssemblyContextServerLayout, IDecibelRange
    {
        private readonly Dictionary<XmlFileTypeServerLayout<bool>, double> offsetters = new Dictionary<XmlFileTypeServerLayout<bool>, double>();

        protected OutlineResolverServerLayout(ReferenceSerializerServerLayout owner) : base(owner)
        {
            // The parameter stays disabled until GenerateFile first applies a total.
            IsEnabled = false;
        }

        public override bool IsReadOnly => true;

        internal void OpenVector(Dictionary<XmlFileTypeServerLayout<bool>, double> newOffsetters)
        {
            lock (offsetters)
            {
                foreach (var entry in newOffsetters)
                {
                    // Add throws on a key that is already registered, and entries added before it
                    // stay in the map.
                    offsetters.Add(entry.Key, entry.Value);
                }
            }

            // Subscriptions are made outside the lock and cover the new entries only.
            foreach (var offsetter in newOffsetters.Select(SelectOffsetter))
            {
                EnableLine(offsetter);
            }

            GenerateFile();
        }

        protected void GenerateFile()
        {
            double totalOffset;
            totalOffset = 0;
            // The check and the sum share one lock, so the map cannot change between them.
            // Tracing, applying and enabling happen outside the lock.
            lock (offsetters)
            {
                // If the subclass refuses, nothing is applied and IsEnabled keeps its current
                // value.
                if (!ProcessEditor(offsetters))
                {
                    return;
                }

                // For example, offsetter A at +6 (applied) and B at -3 (not applied) give a total
                // of 6.0.
                totalOffset = offsetters
                    .Where(IsOffsetApplied)
                    .Sum(SelectOffset);
            }

            syncObjectList.TraceEvent(
                TraceEventType.Verbose, 0, "{0} all offsetters confirmed, applying {1}", this, totalOffset);

            EditCommand(totalOffset);
            IsEnabled = true;
        }

        protected abstract void EnableLine(XmlFileTypeServerLayout<bool> offsetter);

        protected virtual bool ProcessEditor(Dictionary<XmlFileTypeServerLayout<bool>, double> currentOffsetters) => true;

        protected override bool SelectComponent(double value, double other)
        {
            return NetworkStackServerLayout.SearchPartition(value, other);
        }

        public override bool TestVector(double value, out ushort rawValue)
        {
            rawValue = 0;
            return false;
        }

        public override bool AttachPane(ushort rawValue, out double value)
        {
            value = 0;
            return false;
        }

        protected override bool NavigateNetwork(double value)
        {
            return false;
        }

        public override void UpdateCondition()
        {
            NetParameter = new GainParameter(Name, this, this);
        }

        public override bool ShowIcon(out ushort rawValue)
        {
            rawValue = 0;
            return false;
        }

        public override string ProcessIcon => string.Empty;

        protected override double TogglePlugin(double value)
        {
            return AspectStreamServerLayout.EnablePane<double>(value, LowerLimitDecibels, UpperLimitDecibels);
        }

        public double LowerLimitDecibels => -100.0;

        public double UpperLimitDecibels => 100.0;

        /// <summary>
        /// The range is constant, so subscriptions are accepted and discarded, and the event never
        /// fires.
        /// </summary>
        public event EventHandler RangeChanged
        {
            add
            {
            }

            remove
            {
            }
        }

        public override string ToString()
        {
            // Two decimals are shown, so a value of 3.5 formats as 3.50dB.
            return $"{Host}.{Name}[{FormattedValue.ToString("F2")}dB]";
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The map is cleared under its lock only on an explicit dispose. The base dispose
                // always runs.
                if (disposing)
                {
                    lock (offsetters)
                    {
                        offsetters.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static XmlFileTypeServerLayout<bool> SelectOffsetter(KeyValuePair<XmlFileTypeServerLayout<bool>, double> entry)
        {
            return entry.Key;
        }

        private bool IsOffsetApplied(KeyValuePair<XmlFileTypeServerLayout<bool>, double> entry)
        {
            var isOn = ChangeAction(entry.Key);
            // A ConnectionResolverServerLayout offsetter counts inversely: its amount applies when
            // the subclass reports it as off.
            return entry.Key is ConnectionResolverServerLayout ? !isOn : isOn;
        }

        protected abstract bool ChangeAction(XmlFileTypeServerLayout<bool> offsetter);

        private static double SelectOffset(KeyValuePair<XmlFileTypeServerLayout<bool>, double> entry)
        {
            return entry.Value;
        }
    }
}
