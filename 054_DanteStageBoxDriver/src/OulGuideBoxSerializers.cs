/*
 * Supplies construction plumbing for stage box device drivers. A lookup maps GPI output parameter
 * ids to the factory types that build them. A generic base factory reports a fixed classification
 * and the device type T, and routes device creation through one abstract CreateDriver call. An
 * interface exposes a device's gain parameter, its gain adjustment handlers and a way to add
 * switch parameters.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class GpiOutputParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<GpiOutputParameterId>
    {
        public GpiOutputParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Static, so one table is shared by every lookup instance; only State, OwnerName and
        /// LocalOwnershipState have factory types in it.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> factories = new Dictionary<GpiOutputParameterId, Type>()
        {
            { GpiOutputParameterId.State, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.LocalOwnershipState, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }
    }

    internal abstract class StageBoxDeviceDriverFactory<T> : DeviceDriverFactory
    {
        protected StageBoxDeviceDriverFactory(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        private readonly DanteDeviceClassification classification;

        public sealed override DanteDeviceClassification DeviceClassification
        {
            get { return classification; }
        }

        /// <summary>
        /// Returns the generic argument, so each subclass fixes its device type at compile time
        /// rather than per instance.
        /// </summary>
        public sealed override Type DeviceType
        {
            get { return typeof(T); }
        }

        protected abstract PRIRORA.IODevice.DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs args);

        /// <summary>
        /// Sealed so subclasses build drivers only through CreateDriver, which receives the host
        /// and index bundled into one construction args object.
        /// </summary>
        protected sealed override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
        {
            return CreateDriver(new DeviceDriverConstructionArgs(host, indexOnHost));
        }
    }

    internal interface IGainControlledDevice
    {
        PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter GainParameter
        {
            get;
        }

        IEnumerable<PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler> GainAdjustmentHandlers
        {
            get;
        }

        void AddSwitchParameter(PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter switchParameter);
    }
}
