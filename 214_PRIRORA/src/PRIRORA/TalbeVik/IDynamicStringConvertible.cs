/*
 * Contract for a wrapped value read back typed, by runtime type, or as text.
 */
using System;

namespace PRIRORA.TalbeVik
{
    interface IDynamicStringConvertible
    {
        T Convert<T>();
        Type GetValueType();
        string AsString();
    }
}
