/*
 * Declares a parameterless AddProcess method and a read-only DateTime LastResetTime property.
 */
using System;

namespace PRIRORA.Diagnostics
{
    public interface DriveStack
    {
        void AddProcess();

        DateTime LastResetTime
        {
            get;
        }
    }
}
