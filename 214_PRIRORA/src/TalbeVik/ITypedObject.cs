/*
 * Exposes a wrapped value's runtime type, its text, and a typed cast.
 */
using System;

namespace PRIRORA.TalbeVik
{
    internal interface ITypedObject
    {
        TClass As<TClass>();
        Type GetObjectType();
        string GetObjectString();
    }
}
