/*
 * Abstract ParameterFactoryLookup<T> for struct T whose ParameterFactories override throws
 * NotSupportedException on every read; a subclass must override it again to supply the map.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Control;
    using System;
    using System.Collections.Generic;

    internal abstract class StreamDictionaryBuilderType<T> : ParameterFactoryLookup<T> where T : struct
    {
        protected StreamDictionaryBuilderType()
        {
        }

        protected internal override Dictionary<T, Type> ParameterFactories
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
