/*
 * Abstract ParameterFactoryLookup subclass in which reading FindStore, or calling BuildAssistant
 * with any name, including null, throws NotSupportedException.
 */
using System;


namespace PRIRORA.IODevice.Control
{
    // class ParameterFactoryLookupPlaceholder

    internal abstract class ParameterFactoryLookupPlaceholder : ParameterFactoryLookup
    {
        protected ParameterFactoryLookupPlaceholder()
        {
        }

        internal override Type FindStore => throw new NotSupportedException();

        internal override Type BuildAssistant(string name) => throw new NotSupportedException();
    }
}
