/*
 * Gives the base parameter-factory lookup a static map with one entry, which links the EventCount
 * diagnostic event parameter id to the EventCountDeviceParameter.Factory type; no other id has an
 * entry.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;
using System;
using System.Collections.Generic;

namespace XLightBridge.Driver
{
    internal sealed class XmlFileTypeToolboxSite : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static, so every instance shares this map; linking another id to a type means adding an
        /// entry here.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> queryHeader = new Dictionary<DiagnosticEventParameterId,Type>
        { { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) } };

        /// <inheritdoc/>
        public XmlFileTypeToolboxSite() : base()
        {}

        /// <inheritdoc/>
        protected override Dictionary<DiagnosticEventParameterId,Type> ParameterFactories => queryHeader;
    }
}
