/*
 * An immutable generic pair whose two values are exposed through the xElement and attribute
 * properties, with value-based equality. Equals accepts only the same closed generic type and
 * compares both fields with their default comparers. GetHashCode mixes both field hashes, so
 * instances that are equal hash alike. ToString prints both values. The debugger attributes hide
 * the backing fields and skip stepping into these members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace SystemStartSequencer
{
    internal sealed class TemplateProvider<TTimestamp, TTimestampGui>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TTimestamp timestamp;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TTimestampGui timestampGui;

        [DebuggerHidden]
        public TemplateProvider(TTimestamp timestamp, TTimestampGui timestampGui)
        {
            this.timestamp = timestamp;
            this.timestampGui = timestampGui;
        }

        public TTimestamp xElement
        {
            get { return this.timestamp; }
        }

        public TTimestampGui attribute
        {
            get { return this.timestampGui; }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            TemplateProvider<TTimestamp, TTimestampGui> diskPerformanceData =
                value as TemplateProvider<TTimestamp, TTimestampGui>;
            // Null or any other type yields false before the fields are compared.
            return diskPerformanceData != null &&
                EqualityComparer<TTimestamp>.Default.Equals(this.timestamp, diskPerformanceData.timestamp) &&
                EqualityComparer<TTimestampGui>.Default.Equals(this.timestampGui, diskPerformanceData.timestampGui);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The default comparers hash a null field as 0, so null values still combine without
            // throwing.
            return ((unchecked(976970602 * -1521134295) + EqualityComparer<TTimestamp>.Default.GetHashCode(this.timestamp)) * -1521134295) +
                EqualityComparer<TTimestampGui>.Default.GetHashCode(this.timestampGui);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces and a null field prints as empty: values 1 and
            // "a" give "{ xElement = 1, attribute = a }".
            return string.Format(null, "{{ xElement = {0}, attribute = {1} }}",
                new object[] { this.timestamp != null ? this.timestamp.ToString() : null, this.timestampGui != null ? this.timestampGui.ToString() : null });
        }

    }
}
