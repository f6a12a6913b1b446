/*
 * Maps diagnostic event parameter ids to the factory types that create them, and only Count is
 * mapped.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace ZenleLin.Driver
{
    internal sealed class AspectSerializerEditorSerializer : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public AspectSerializerEditorSerializer() { }

        /// <summary>
        /// The field is static, so every instance and every read of ParameterFactories share this
        /// one dictionary.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>()
        {
            { DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get { return AspectSerializerEditorSerializer.factories; }
        }
    }
}
