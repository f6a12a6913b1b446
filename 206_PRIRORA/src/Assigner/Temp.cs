/*
 * Holds small assigner helpers: two immutable generic pair types with value equality, a static
 * holder for one shared trace source, and an assigner function that turns incoming generic values
 * into a typed event. Each pair stores two readonly values set at construction and compares them
 * field by field with the default equality comparers, so pairs with equal contents are equal and
 * hash alike. The function subclass fixes most base settings and forwards only values that arrive
 * as generic value event arguments.
 */
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Assigner
{
    internal sealed class NetworkStreamDatabaseEditor<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public NetworkStreamDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 control { get { return first; } }

        public T1 function { get { return second; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The pattern match rejects null and any other type, including a pair of the same
            // class with different type arguments.
            if (!(value is NetworkStreamDatabaseEditor<T0, T1> other)) return false;
            return EqualityComparer<T0>.Default.Equals(first, other.first)
                && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash starts from a fixed seed and folds in each field by multiplying and then
            // adding, so swapping the two values normally changes the result.
            var hash = 1899156865;
            hash = hash * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first);
            hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
            return hash;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ control = {0}, function = {1} }}", first, second);
        }
    };

    internal sealed class EmulatorHelperDatabaseEditor<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public EmulatorHelperDatabaseEditor(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 ctrl { get { return first; } }

        public T1 fn { get { return second; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            if (!(value is EmulatorHelperDatabaseEditor<T0, T1> other)) return false;
            return EqualityComparer<T0>.Default.Equals(first, other.first)
                && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // This seed differs from the other pair type's seed, so the two types usually hash
            // differently even with equal contents.
            var hash = -881103925;
            hash = hash * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first);
            hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
            return hash;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ ctrl = {0}, fn = {1} }}", first, second);
        }
    };

    internal static class PartitionStreamDatabaseEditor
    {
        /// <summary>
        /// The static initializer creates this once, before the class is first used, and every
        /// caller shares it through Trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EnumToSwitch");
        public static SeverityTraceSource Trace { get { return trace; } }
    };

    internal class FunctionLoaderDatabaseEditor<TValue> : AssignerLib.AssignerFunction
    {
        /// <summary>
        /// The base call takes regularity before index, so these two arguments are swapped when
        /// passed on; display, validity, units and LED colour are fixed here.
        /// </summary>
        public FunctionLoaderDatabaseEditor(string name, int index, NetworkTypes.AssignerRegularity regularity, int rate)
            : base(name, regularity, index, rate, NetworkTypes.DisplayAs.Text, null,
                NetworkTypes.InputValidity.Always, NetworkTypes.OutputValidity.Always,
                NetworkTypes.DisplayUnits.None, NetworkTypes.LedColourType.Default, true)
        {
        }

        /// <summary>
        /// Raised once for each accepted input; with no subscribers the value is dropped.
        /// </summary>
        public event Action<TValue> cancelInstanceAndfirstLog;

        protected internal override void Input(NetworkTypes.ValueEventArgs e)
        {
            // Any other argument type is ignored without error.
            if (e is NetworkTypes.GenericValueEventArgs args)
            {
                // The cast goes through object so any static value type compiles; a runtime value
                // that is not a TValue throws InvalidCastException here.
                cancelInstanceAndfirstLog?.Invoke((TValue)(object)args.Value);
            }
        }
    };
}
