/*
 * Immutable five-value record holding a display name, function name, regularity, regular and
 * function location. Equality, hashing and text are built from every value in declaration order,
 * so instances can be grouped or looked up by their full content. The type arguments are
 * unconstrained, so any value may be null or a value type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ViewModel
{
    internal sealed class SymbolTokenViewOptions<T0, T1, T2, T3, T4>
    {
        [DebuggerHidden]
        public SymbolTokenViewOptions(T0 displayName, T1 fnName, T2 regularity, T3 regular, T4 functionLocation)
        {
            DisplayName = displayName;
            FnName = fnName;
            Regularity = regularity;
            Regular = regular;
            FunctionLocation = functionLocation;
        }

        public T0 DisplayName { get; }
        public T1 FnName { get; }
        public T2 Regularity { get; }
        public T3 Regular { get; }
        public T4 FunctionLocation { get; }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as SymbolTokenViewOptions<T0, T1, T2, T3, T4>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(DisplayName, other.DisplayName)
                && EqualityComparer<T1>.Default.Equals(FnName, other.FnName)
                && EqualityComparer<T2>.Default.Equals(Regularity, other.Regularity)
                && EqualityComparer<T3>.Default.Equals(Regular, other.Regular)
                && EqualityComparer<T4>.Default.Equals(FunctionLocation, other.FunctionLocation);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash folds the five parts left to right. It starts from the seed product, and
            // for each part multiplies the running total by the same constant and adds that part's
            // hash. Swapping two values of the same type therefore generally changes the result.
            return ((((unchecked(898776173 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(DisplayName)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(FnName)) * -1521134295
                + EqualityComparer<T2>.Default.GetHashCode(Regularity)) * -1521134295
                + EqualityComparer<T3>.Default.GetHashCode(Regular)) * -1521134295
                + EqualityComparer<T4>.Default.GetHashCode(FunctionLocation);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Each part goes through the null-conditional call, so a null value prints as empty
            // instead of throwing.
            return string.Format(null, "{{ DisplayName = {0}, FnName = {1}, Regularity = {2}, Regular = {3}, FunctionLocation = {4} }}",
                DisplayName?.ToString(), FnName?.ToString(), Regularity?.ToString(), Regular?.ToString(), FunctionLocation?.ToString());
        }
    }
}
