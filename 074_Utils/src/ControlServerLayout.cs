/*
 * Abstract base whose explicit DatabaseOptionsServerLayout members, DisconnectAspect and
 * QuoteReference, both throw NotSupportedException when used through that interface.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    internal abstract class ControlServerLayout
        : DatabaseOptionsServerLayout
    {
        protected ControlServerLayout()
        { }

        IEnumerable<ulong> DatabaseOptionsServerLayout.DisconnectAspect => throw new NotSupportedException();

        string DatabaseOptionsServerLayout.QuoteReference(ulong FirstSequenceNumber) => throw new NotSupportedException();
    }
}
