/*
 * Immutable value pair of a device and its configs, following the same equality pattern as the
 * channel and request pair. Equality and hashing compare both fields through the default comparers
 * for the type arguments, so equal contents give equal hashes. ToString prints both values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Captures a device and its configs as basic properties
    /// of type T0 and T1, respectively.
    /// </summary>
    internal sealed class DirectoryTable<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 _device;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 _configs;
        [DebuggerHidden]
        public DirectoryTable(T0 device, T1 configs)
        {
            _device = device;
            _configs = configs;
        }
        public T0 device { get {
                return this._device; } }
        public T1 configs { get {
                return this._configs; } }
        /// <summary>
        /// An instance of another type, or null, is unequal; both fields must match for true.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var valueAsDeviceSourceInformation = value as DirectoryTable<T0, T1>;
            return (((valueAsDeviceSourceInformation != null)
                && EqualityComparer<T0>.Default.Equals(_device, valueAsDeviceSourceInformation._device))
                && EqualityComparer<T1>.Default.Equals(_configs, valueAsDeviceSourceInformation._configs));
        }
        /// <summary>
        /// The seed differs from the one in the channel and request pair, but the combine steps are
        /// the same: device first, configs second.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-2132329431
                * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_device))
                * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(_configs);
        }
        /// <summary>
        /// Prints as "{ device = X, configs = Y }", with each value's own ToString filling the
        /// slot.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ device = {0}, configs = {1} }}", new object[] {
                    _device,
                    _configs});
        }
    }
}
