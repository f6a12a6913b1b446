/*
 * Declares a read-only Version property for implementing types to expose.
 */
using System;


namespace PRIRORA.PatchRouting
{
    public interface IVersioned
    {
        Version Version
        {
            get;
        }

    }
}
