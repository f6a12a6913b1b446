/*
 * Six immutable generic holders: five of them pair two values and one holds five. Each has
 * read-only properties, value equality, a hash built from all its fields and readable text. Two
 * instances of the same class and type arguments are equal when every field matches under
 * EqualityComparer<T>.Default, so they can serve as dictionary or set keys and in Distinct or
 * grouping. Each class starts its hash from its own seed, and Equals rejects other classes, so
 * equal-looking values held in two different classes never compare equal. The debugger attributes
 * hide the fields and step over the members.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    /// <summary>
    /// Pair whose values are exposed as port and index.
    /// </summary>
    internal sealed class PluginTablePartitionOptions<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger's variable view, which shows the port and index properties
        /// instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 activeSession;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 parentLock;

        /// <summary>
        /// The debugger steps over this constructor, and over every other member marked the same
        /// way.
        /// </summary>
        [DebuggerHidden]
        public PluginTablePartitionOptions(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        public T0 port => activeSession;

        public T1 index => parentLock;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The pattern test fails on null and on any other class, including this class with
            // other type arguments; a null field matches a null field through the default
            // comparer. Example: (3, "a") equals (3, "a") but not (3, "b").
            return value is PluginTablePartitionOptions<T0, T1> pluginTablePartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, pluginTablePartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, pluginTablePartitionOptions.parentLock);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed times the multiplier, plus the first field's hash, times the multiplier
            // again, plus the second field's hash. Field order counts, so (1, 2) and (2, 1)
            // generally hash differently, while equal instances always hash alike.
            return (unchecked(-1249147109 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, so (3, "a") gives "{ port = 3, index = a }"; a
            // null field prints as nothing.
            return $"{{ port = {activeSession}, index = {parentLock} }}";
        }
    }
    /// <summary>
    /// Same pattern, with the two values named DisplayName and FnName.
    /// </summary>
    internal sealed class PluginScopePartitionOptions<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 activeSession;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 parentLock;

    [DebuggerHidden]
    public PluginScopePartitionOptions(T0 activeSession, T1 parentLock)
    {
        this.activeSession = activeSession;
        this.parentLock = parentLock;
    }

    public T0 DisplayName => activeSession;

    public T1 FnName => parentLock;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        return value is PluginScopePartitionOptions<T0, T1> pluginScopePartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, pluginScopePartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, pluginScopePartitionOptions.parentLock);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Its own seed, with the same combining steps as the other pairs.
        return (unchecked(805755834 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return $"{{ DisplayName = {activeSession}, FnName = {parentLock} }}";
    }
}
    /// <summary>
    /// Holder of five values; every member checks or prints all five fields in declaration order.
    /// </summary>
    internal sealed class StoreStackPartitionOptions<T0, T1, T2, T3, T4>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 activeSession;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 parentLock;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 optionsCache;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T3 managerCollection;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T4 valuesPosition;

    [DebuggerHidden]
    public StoreStackPartitionOptions(T0 activeSession, T1 parentLock, T2 optionsCache, T3 managerCollection, T4 valuesPosition)
    {
        this.activeSession = activeSession;
        this.parentLock = parentLock;
        this.optionsCache = optionsCache;
        this.managerCollection = managerCollection;
        this.valuesPosition = valuesPosition;
    }

    public T0 DisplayName => activeSession;

    public T1 FnName => parentLock;

    public T2 Regularity => optionsCache;

    public T3 Regular => managerCollection;

    public T4 FunctionLocation => valuesPosition;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        // All five comparisons must succeed; && stops at the first mismatch, so later fields
        // aren't compared.
        return value is StoreStackPartitionOptions<T0, T1, T2, T3, T4> storeStackPartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, storeStackPartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, storeStackPartitionOptions.parentLock) && EqualityComparer<T2>.Default.Equals(optionsCache, storeStackPartitionOptions.optionsCache) && EqualityComparer<T3>.Default.Equals(managerCollection, storeStackPartitionOptions.managerCollection) && EqualityComparer<T4>.Default.Equals(valuesPosition, storeStackPartitionOptions.valuesPosition);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The two-field scheme extended: each further field multiplies the running value and adds
        // its own hash, so swapping any two values generally changes the result.
        return ((((unchecked(898776173 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(optionsCache)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(managerCollection)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(valuesPosition);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Example: (1, "f", 2, 7, 40) prints "{ DisplayName = 1, FnName = f, Regularity = 2,
        // Regular = 7, FunctionLocation = 40 }".
        return $"{{ DisplayName = {activeSession}, FnName = {parentLock}, Regularity = {optionsCache}, Regular = {managerCollection}, FunctionLocation = {valuesPosition} }}";
    }
}
    /// <summary>
    /// Pair whose values are exposed as control and number.
    /// </summary>
    internal sealed class PluginManagerPartitionOptions<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 activeSession;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 parentLock;

    [DebuggerHidden]
    public PluginManagerPartitionOptions(T0 activeSession, T1 parentLock)
    {
        this.activeSession = activeSession;
        this.parentLock = parentLock;
    }

    public T0 control => activeSession;

    public T1 number => parentLock;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        // Same equality rule as the other pairs, checked against this class only.
        return value is PluginManagerPartitionOptions<T0, T1> pluginManagerPartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, pluginManagerPartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, pluginManagerPartitionOptions.parentLock);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (unchecked(2065487868 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return $"{{ control = {activeSession}, number = {parentLock} }}";
    }
}
    /// <summary>
    /// Pair whose values are exposed as s and io.
    /// </summary>
    internal sealed class DialogStreamPartitionOptions<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 activeSession;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 parentLock;

    [DebuggerHidden]
    public DialogStreamPartitionOptions(T0 activeSession, T1 parentLock)
    {
        this.activeSession = activeSession;
        this.parentLock = parentLock;
    }

    public T0 s => activeSession;

    public T1 io => parentLock;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        return value is DialogStreamPartitionOptions<T0, T1> dialogStreamPartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, dialogStreamPartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, dialogStreamPartitionOptions.parentLock);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (unchecked(1088769773 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Example: ("x", 4) prints "{ s = x, io = 4 }".
        return $"{{ s = {activeSession}, io = {parentLock} }}";
    }
}
    /// <summary>
    /// Pair whose values are exposed as vm and n.
    /// </summary>
    internal sealed class WindowInvokerPartitionOptions<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 activeSession;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 parentLock;

    [DebuggerHidden]
    public WindowInvokerPartitionOptions(T0 activeSession, T1 parentLock)
    {
        this.activeSession = activeSession;
        this.parentLock = parentLock;
    }

    public T0 vm => activeSession;

    public T1 n => parentLock;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        return value is WindowInvokerPartitionOptions<T0, T1> windowInvokerPartitionOptions && EqualityComparer<T0>.Default.Equals(activeSession, windowInvokerPartitionOptions.activeSession) && EqualityComparer<T1>.Default.Equals(parentLock, windowInvokerPartitionOptions.parentLock);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Its own seed, so an instance holding the same values as a DialogStreamPartitionOptions
        // still fails Equals and usually hashes differently.
        return (unchecked(1812331539 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(parentLock);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return $"{{ vm = {activeSession}, n = {parentLock} }}";
    }
}
}
