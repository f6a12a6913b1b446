/*
 * Lets differently typed values be stored and read back through one non-generic interface.
 */
using System;

namespace PRIRORA.TalbeVik
{
    internal interface ITypedValue
    {
        T AsChild<T>();

        Type GetActualType();

        string ToNiceString();
    }
}
