/*
 * Base for driver factories that pair a fixed device classification, passed in by the subclass
 * constructor, with the device type given by the generic argument T0. Both overrides return these
 * stored values unchanged.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Control.Converter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.XLightBridge;
using System;
using PRIRORA.Utils.NameCodex;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    internal abstract class SymbolScopeToolboxSite<T0> : DeviceDriverFactory
    {
        /// <summary>
        /// Set once in the constructor and returned as is by DeviceClassification.
        /// </summary>
        private readonly DanteDeviceClassification queryHeader;

        /// <inheritdoc/>
        protected SymbolScopeToolboxSite(DanteDeviceClassification queryHeader) : base()
        {
            this.queryHeader = queryHeader;
        }

        /// <inheritdoc />
        public override DanteDeviceClassification DeviceClassification => queryHeader;

        /// <inheritdoc />
        public override Type DeviceType => typeof(T0);
    }
}
