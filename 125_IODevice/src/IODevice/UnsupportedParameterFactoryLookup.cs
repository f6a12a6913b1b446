/*
 * Two abstract bases, one plain and one generic over an enum struct, whose lookup members each
 * throw NotSupportedException, so a derived type answers no factory query.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    internal abstract class UnsupportedParameterFactoryLookup : ParameterFactoryLookup
    {
        protected UnsupportedParameterFactoryLookup() { }

        internal override Type ReplaceBuilder => throw new NotSupportedException();

        /// <summary>
        /// Throws for any name, including null or empty, before the name is looked at.
        /// </summary>
        internal override Type PublishSelection(string name)
        {
            throw new NotSupportedException();
        }
    }

    internal abstract class UnsupportedParameterFactoryLookup<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected UnsupportedParameterFactoryLookup() { }

        /// <summary>
        /// The getter throws on every read, so this base never returns an enum-to-factory-type map.
        /// </summary>
        protected internal override System.Collections.Generic.Dictionary<TEnum, Type> ParameterFactories => throw new NotSupportedException();
    }
}
