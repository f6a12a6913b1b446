/*
 * Declares reading a held value by type, its runtime type and text.
 */
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.TalbeVik
{
    interface ITypedValue
    {
        TValue GetValue<TValue>();
        Type GetValueType();
        string GetValueString();
    }
}
