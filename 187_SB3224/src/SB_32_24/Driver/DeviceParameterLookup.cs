/*
 * Maps each device-level parameter id to the type of factory that builds it, for the
 * ParameterFactoryLookup base class to use. The Export attribute publishes it to MEF composition
 * under the DeviceParameterFactoryLookup contract. The table is static, so it is built once, and
 * the override hands that same table to every instance.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;


namespace SB_32_24.Driver
{
    /// <summary>
    /// NonShared makes the container create a fresh lookup for each import, yet all those instances
    /// read the single static dictionary below.
    /// </summary>
    [Export(typeof(DeviceParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
	// ReSharper disable once UnusedMember.Global
	internal class DeviceParameterLookup :  ParameterFactoryLookup<DeviceParameterId>
    {
		public DeviceParameterLookup() : base()
		{
		}

		/// <summary>
		/// The collection initializer calls Add, so a repeated id throws when the type is first
		/// initialised and the lookup cannot be created. The two flag ids share
		/// LogicalOrParameterFactory, and both label-reset ids share
		/// MultiSwitchStateParameterFactory.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
			new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.NumInputs, typeof(IntParameterFactory)},
                {DeviceParameterId.GlobalSignalOverloadFlag, typeof(LogicalOrParameterFactory)},
                {DeviceParameterId.GlobalResetDeviceLabels, typeof(MultiSwitchStateParameterFactory)},
                {DeviceParameterId.GlobalOverselectedTakeFlag, typeof(LogicalOrParameterFactory)},
                {DeviceParameterId.GlobalResetDeviceLabelsStatus, typeof(MultiSwitchStateParameterFactory)},
                {DeviceParameterId.GlobalOwnership, typeof(OwnerNameDeviceParameter.Factory)},
                {DeviceParameterId.GlobalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
                {DeviceParameterId.ClaimUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ClaimAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.GlobalGainOverload, typeof(ComparisonParameterFactory)},
                {DeviceParameterId.DeckFailFlag, typeof(SwitchParameterFactory)},
                {DeviceParameterId.HardResetAll, typeof(ResetDeviceMacroDeviceParameter.Factory)}
			};

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}//DeviceParameterLookup
}
