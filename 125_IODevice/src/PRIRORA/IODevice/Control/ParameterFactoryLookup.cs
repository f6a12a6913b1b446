/*
 * Maps an enum member name to a factory type. The non-generic base lets the repository keep
 * lookups for different enums together, keyed by EnumType.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice.Control
{
    public abstract class ParameterFactoryLookup
    {
        internal abstract Type EnumType { get; }
        internal abstract Type GetFactoryType(string vectorName);
    }

    /// <summary>
    ///     Lookup service for resolving a DUT vector name into a ParameterFactory type.
    /// </summary>
    /// <typeparam name="TParameterEnum">Parameter enum type</typeparam>
    public abstract class ParameterFactoryLookup<TParameterEnum> : ParameterFactoryLookup
        where TParameterEnum : struct
    {
        internal sealed override Type EnumType => typeof(TParameterEnum);

        internal sealed override Type GetFactoryType(string vectorName)
        {
            // Parsing ignores case and, like Enum.TryParse, also accepts numeric text; a name that
            // fails to parse or a member missing from ParameterFactories yields null, meaning no
            // factory override.
            if (!Enum.TryParse(vectorName, true, out TParameterEnum vector) ||
                !ParameterFactories.TryGetValue(vector, out Type tType))
            {
                return null;
            }

            return tType;
        }

        protected internal abstract Dictionary<TParameterEnum, Type> ParameterFactories { get; }
    }
}
