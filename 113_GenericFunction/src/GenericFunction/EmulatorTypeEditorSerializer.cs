/*
 * Holds an immutable pair of values of two generic types and gives it value semantics. Two
 * instances are equal when both components match by their default comparers, and the hash and text
 * both combine the two components in order.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System;

namespace PRIRORA.GenericFunctionLib;

#pragma warning disable
using PRIRORA;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.Severity.SeverityTraceSource;

internal sealed class EmulatorTypeEditorSerializer<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 leftValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 rightValue;

    [DebuggerHidden]
    public EmulatorTypeEditorSerializer(T0 parentUri, T1 cancelAvailable)
    {
        this.leftValue = parentUri;
        this.rightValue = cancelAvailable;
    }

    public T0 left => leftValue;

    public T1 right => rightValue;

    [DebuggerHidden]
    public override bool Equals(object value)
    {
        EmulatorTypeEditorSerializer<T0, T1> g = value as EmulatorTypeEditorSerializer<T0, T1>;
        // The as-cast gives null for a null argument or any other type, including a pair with
        // different type arguments, so those compare unequal.
        return g != null && EqualityComparer<T0>.Default.Equals(leftValue, g.leftValue) && EqualityComparer<T1>.Default.Equals(rightValue, g.rightValue);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The fixed seed is multiplied and each component hash added in turn, so component order
        // matters; unchecked lets overflow wrap instead of throwing.
        return unchecked((-674265753 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(leftValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(rightValue));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // Doubled braces print literal braces, and a null component yields null through ?. which
        // string.Format renders as empty text.
        return string.Format(null, "{{ left = {0}, right = {1} }}", leftValue?.ToString(), rightValue?.ToString());
    }
}
