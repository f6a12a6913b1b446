namespace PRIRORA.TalbeVik;
using System;
using System.Globalization;

// This class lets us store a class of type T using a non-generic interface type.
// We also retain the type T as a Type object.
// We can use it to detach from the non-generic interface without loss of fidelity.
// For example, using the non-generic interface we can identify the type and then cast
// it back to the original type with retained precision.

// ReSharper disable InconsistentNaming
// ReSharper disable once InconsistentNaming
internal class Condition<T> : ICondition
{
    private readonly T value;

    public Condition(T value)
    {
        this.value = value;
    }

    public TType GetValue<TType>()
    {
        // The match succeeds only when TType is exactly T; a base type, interface or numeric
        // widening of T still throws.
        if (this is Condition<TType> typed)
        {
            return typed.value;
        }

        throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture,
            "Cannot cast from type {0} to {1}", typeof(T), typeof(TType)));
    }

    public Type GetValueType()
    {
        // Throws NullReferenceException when the stored value is null, so this reports the runtime
        // type, not T.
        var current = value;
        return current.GetType();
    }

    public string ValueToString()
    {
        var current = value;
        // Also throws on a null value; the null-forgiving operator only silences the compiler.
        return current.ToString()!;
    }
}
