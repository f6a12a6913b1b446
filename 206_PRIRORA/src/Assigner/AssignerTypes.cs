/*
 * Defines three helpers: an immutable two-value pair compared by content, a static holder for one
 * shared trace source, and an assigner function that turns incoming generic values into typed
 * event calls. The pair's equality, hash and text form all read the same two fields, so they
 * always agree. The assigner function raises its event only for input that carries a generic
 * value.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using System;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Both values are fixed at construction, so the hash stays stable and instances can serve as
    /// dictionary keys.
    /// </summary>
    internal sealed class StubInvokerConditionInfo<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;
        [System.Diagnostics.DebuggerHidden]
        public StubInvokerConditionInfo (T0 activeManager, T1 wrapperSet) {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }
        public T0 control { get { return activeManager; } }
        public T1 function { get { return wrapperSet; } }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            StubInvokerConditionInfo<T0, T1> d = value as StubInvokerConditionInfo<T0, T1>;
            // Matches only another instance of the same closed generic type whose two components
            // are equal under the default comparers, so two null components count as equal.
            return d != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, d.activeManager) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, d.wrapperSet);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            // Starts from a fixed seed and, for each component, multiplies the running value by a
            // constant before adding that component's hash, so swapping the two values usually
            // changes the result.
            return (unchecked(260825871 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
        }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            return string.Format(null, "{{ control = {0}, function = {1} }}", new object[]{activeManager?.ToString(), wrapperSet?.ToString()});
        }
    }
    internal static class TextFileAttributeConditionInfo {
        /// <summary>
        /// Created once when the type initializes, so every caller of DisconnectNetwork gets this
        /// same instance.
        /// </summary>
        private static readonly SeverityTraceSource activeManager = new SeverityTraceSource("EnumToSwitch");
        public static SeverityTraceSource DisconnectNetwork
        {
            get { return activeManager; }
        } 
    }
    internal class ActivatorSiteConditionInfo<activeManager> : AssignerFunction {
        /// <summary>
        /// The base call takes the regularity before the first int, so the argument order differs
        /// from this constructor's parameter order.
        /// </summary>
        public ActivatorSiteConditionInfo(string d, int wrapperSet, AssignerRegularity outputDisposed, int optionsCollection) : base(
          d, outputDisposed, wrapperSet, optionsCollection, DisplayAs.AsEvent, null, InputValidity.Any,
          OutputValidity.Any, DisplayUnits.AppValueTypeUnits, LedColourType.red, true) {}
        public event Action<activeManager> childColorAndoutputDisposed;
        /// <summary>
        /// Input that is not GenericValueEventArgs, or that arrives with no subscribers, is
        /// ignored. Otherwise the value is cast to the type argument, and that cast throws if the
        /// value is not of that type.
        /// </summary>
        protected internal override void Input(ValueEventArgs e) {
            GenericValueEventArgs d = e as GenericValueEventArgs;
          
            if(d != null &&  childColorAndoutputDisposed != null) {
                childColorAndoutputDisposed ((activeManager) d.Value);
            }
        }
    }
}
