/*
 * Declares a source that exposes a typed value, its type and name.
 */
using System;
using PRIRORA.Utils;

namespace PRIRORA.TalbeVik
{
    interface IValueSource
    {
        T GetValue<T>();
        Type GetValueType();
        string GetName();
    }
}
