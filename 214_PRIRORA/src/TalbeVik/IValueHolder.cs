/*
 * Stores a value and exposes it by requested type, its runtime type and its text form.
 */
using System;

namespace PRIRORA.TalbeVik
{
    internal interface IValueHolder
    {
        TValue GetValue<TValue>();
        Type GetValueType();
        string GetValueString();
    }
}
