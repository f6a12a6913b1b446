/*
 * Immutable pair of a receive channel and a subscription request, compared by value. Equals and
 * GetHashCode both use the default comparer of each type argument, so two instances holding equal
 * values count as equal and give the same hash. That makes instances usable as dictionary or set
 * keys. ToString gives a readable form for debugging and logging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Captures a receive channel and a subscription request as basic properties
    /// of type T0 and T1, respectively.
    /// </summary>
    internal sealed class ActivatorSite<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 _rxChannel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 _subscriptionRequest;
        [DebuggerHidden]
        public ActivatorSite(T0 rxChannel, T1 subscriptionRequest)
        {
            _rxChannel = rxChannel;
            _subscriptionRequest = subscriptionRequest;
        }
        public T0 rxChannel { get {
                return this._rxChannel; } }
        public T1 subscriptionRequest { get {
                return this._subscriptionRequest; } }
        /// <summary>
        /// Returns false for null and for any object that is not this exact closed generic type, so
        /// a pair with different type arguments never compares equal. The default comparers accept
        /// null field values.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var valueAsDeviceSourceInformation = value as ActivatorSite<T0, T1>;
            return (((valueAsDeviceSourceInformation != null)
                && EqualityComparer<T0>.Default.Equals(_rxChannel, valueAsDeviceSourceInformation._rxChannel))
                && EqualityComparer<T1>.Default.Equals(_subscriptionRequest, valueAsDeviceSourceInformation._subscriptionRequest));
        }
        /// <summary>
        /// Mixes the fields in order: the seed product, plus the channel hash, times the
        /// multiplier, plus the request hash, so swapping the two values usually changes the
        /// result.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-1669452307
                * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_rxChannel))
                * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(_subscriptionRequest);
        }
        /// <summary>
        /// Doubled braces come out as literal braces, for example "{ rxChannel = 3,
        /// subscriptionRequest = req }"; the null provider means the current culture is used.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ rxChannel = {0}, subscriptionRequest = {1} }}", new object[] {
                    _rxChannel,
                    _subscriptionRequest});
        }
    }
}
