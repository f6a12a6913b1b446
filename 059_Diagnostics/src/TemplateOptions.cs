/*
 * Declares a contract with an AttachNode action and a read-only LastResetTime timestamp.
 */
using System;

namespace PRIRORA.Diagnostics
{
    public interface TemplateOptions
    {
        void AttachNode();
        DateTime LastResetTime { get; }
    }


}
