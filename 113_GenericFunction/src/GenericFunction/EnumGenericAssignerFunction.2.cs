/*
 * Defines three internal helpers that do not call one another: an abstract base that offers no
 * linkable functions, a holder for one shared trace source, and a sealed immutable pair. The pair
 * compares and hashes both stored values through the default equality comparers, so two pairs with
 * equal components are equal and hash alike.
 */
namespace PRIRORA.GenericFunctionLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.GenericFunctionLib;
    using System.Diagnostics;

    using PRIRORA.Severity;

    internal abstract class ActionTokenDatabaseEditor : IHasActionLinkableFunctions
    {
        protected ActionTokenDatabaseEditor()
        {
        }

        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
        {
            // Callers always get an empty sequence, never null.
            get { return Enumerable.Empty<GenericAssignerFunction>(); }
        }
    }

    internal static class ConditionSettingsDatabaseEditor
    {
        /// канал вывода сообщений
        public static SeverityTraceSource outputID = new SeverityTraceSource("EnumGenericAssignerFunction");
    }

    internal sealed class BuilderOptionsDatabaseEditor<T0, T1>
    {
        [DebuggerHidden]
        public BuilderOptionsDatabaseEditor(T0 outputID, T1 firstLog)
        {
            this.outputID = outputID;
            this.firstLog = firstLog;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 outputID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 firstLog;

        public T0 left { get { return outputID; } }

        public T1 right { get { return firstLog; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // For null or any other type, including a pair with different type arguments, this
            // gives null and Equals returns false.
            var other = value as BuilderOptionsDatabaseEditor<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(outputID, other.outputID)
                && EqualityComparer<T1>.Default.Equals(firstLog, other.firstLog);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Overflow wraps here instead of throwing in a checked build.
            unchecked
            {
                int hash = -674265753;
                hash = hash * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(outputID);
                hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(firstLog);
                return hash;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null component shows as empty, so (1, null) gives "{ left = 1, right =  }".
            return string.Format((IFormatProvider)null, "{{ left = {0}, right = {1} }}", outputID?.ToString(), firstLog?.ToString());
        }
    }
}
