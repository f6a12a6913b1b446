using System;

namespace TalbeVik
{
    internal interface ITypedValue
    {
        T AsChild<T>();

        Type GetActualType();

        string ToNiceString();
    }
}
