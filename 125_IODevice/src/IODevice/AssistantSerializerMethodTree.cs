/*
 * Abstract generic base over ParameterFactoryLookup whose ParameterFactories property throws
 * NotSupportedException on every read unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal abstract class AssistantSerializerMethodTree<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected AssistantSerializerMethodTree()
        {
        }

        protected internal override Dictionary<TEnum, Type> ParameterFactories => throw new NotSupportedException();
    }
}
