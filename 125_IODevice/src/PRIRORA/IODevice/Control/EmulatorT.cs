/*
 * Abstract generic base for lookups keyed by an enum, whose ParameterFactories getter throws
 * NotSupportedException; the override is not sealed, so subclasses may override it again.
 */
using System;
using System.Collections.Generic;


namespace PRIRORA.IODevice.Control
{
    // class ParameterFactoryLookupPlaceholder<TEnum : struct>

    internal abstract class ParameterFactoryLookupPlaceholder<TEnum> : ParameterFactoryLookup<TEnum>

        where TEnum : struct
    {
        protected ParameterFactoryLookupPlaceholder()
        {
        }

        protected internal override Dictionary<TEnum, Type> ParameterFactories => throw new NotSupportedException();
    }
}
