/*
 * Declares a parameterless NavigateForm action and a read-only LastResetTime timestamp.
 */
using System;

namespace PRIRORA.Diagnostics
{
    public interface StubEventArgs
    {
        void NavigateForm();

        DateTime LastResetTime
        {
            get;
        }
    }
}
