/*
 * Defines an immutable two-value pair with value equality, plus an abstract classification handler
 * that accepts every classification. The pair's constructor sets both fields once; the
 * classification and handler properties, Equals, GetHashCode and ToString all read those fields.
 */
namespace IODevice.ClientControl {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Classification = global::PRIRORA.NetworkTypes.IODevice.Classification;

    internal sealed class MethodDictionaryDatabaseEditor<T0, T1> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 outputID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 firstLog;

        [DebuggerHidden]
        public
            MethodDictionaryDatabaseEditor(
                T0 outputID,
                T1 firstLog)
        {
            this.outputID = outputID;
            this.firstLog = firstLog;
        }

        public T0 classification => this.outputID;

        public T1 handler => this.firstLog;

        /// <summary>
        /// Equal only when the other object is the same closed generic type and both fields match
        /// under the default comparers; null fields equal null fields.
        /// </summary>
        [DebuggerHidden]
        public override
            bool Equals(
                object value)
            => value is MethodDictionaryDatabaseEditor<T0, T1> d
                && EqualityComparer<T0>.Default.Equals(
                    this.outputID, d.outputID)
                && EqualityComparer<T1>.Default.Equals(
                    this.firstLog, d.firstLog);

        /// <summary>
        /// Multiplies a fixed seed by a fixed multiplier, adds the first field's hash, multiplies
        /// again and adds the second's, so swapping the two values usually changes the result.
        /// </summary>
        [DebuggerHidden]
        public override
            int GetHashCode()
            => (
                unchecked(-1509531970
                    * -1521134295)
                        + EqualityComparer<T0>.Default.GetHashCode(
                            this.outputID))
                                * -1521134295
                                    + EqualityComparer<T1>.Default
                                        .GetHashCode(this.firstLog);

        [DebuggerHidden]
        public override
            string ToString()
            => $"{{ classification = {this.outputID}, "
                + $"handler = {this.firstLog} }}";
    }

    internal abstract class MethodSetDatabaseEditor
        : global::PRIRORA.IODevice.ClientControl.ClassificationsHandler {
        protected
            MethodSetDatabaseEditor()
        { }

        /// <summary>
        /// Returns true for any classification and index without inspecting either.
        /// </summary>
        public override
            bool HandleClassificationAtIndex(
                Classification classification,
                int index)
            => true;
    }
}
