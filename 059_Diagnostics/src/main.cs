/*
 * Declares the NodeSite interface and a delegate taking a TemplateTable.
 */
using System;

namespace PRIRORA.Diagnostics
{
    public interface NodeSite
    {
        void QuoteStub();
        DateTime LastResetTime { get; }
    }
    internal delegate bool AspectEventArgs(TemplateTable profile);
}
