/*
 * Maps GPI input parameter ids to factory types. Only Function is mapped, to the same switch
 * factory that GPI output Function uses.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace ZenleLin.Driver
{
    internal sealed class StubSiteEditorSerializer : ParameterFactoryLookup<GpiInputParameterId>
    {
        public StubSiteEditorSerializer() { }

        /// <summary>
        /// The table is static, so every instance's ParameterFactories returns this same
        /// dictionary.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> factories = new Dictionary<GpiInputParameterId, Type>()
        {
            { GpiInputParameterId.Function, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get { return StubSiteEditorSerializer.factories; }
        }
    }
}
