namespace MadiBridge.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.MadiBridge;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to instrument your driver for its GPI Output Schema.
    /// 
    /// NOTE: at present, there is no way to automatically map your schema's
    /// Parameters to a device, so be sure to validate the usage of this Factory.
    /// </summary>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ProjectInvokerConditionInfo : ParameterFactoryLookup<GpiOutputParameterId>
    {
       static readonly Dictionary<GpiOutputParameterId, Type> activeManager =
               new Dictionary<GpiOutputParameterId, Type>
               {
{GpiOutputParameterId.SWITCH, typeof(SwitchParameterFactory)},
               {GpiOutputParameterId.OWNER_NAME, typeof(OwnerNameDeviceParameter.Factory)},
               {GpiOutputParameterId.LOCAL_OWNERSHIP_STATE, typeof(LocalOwnershipStateDeviceParameter.Factory)},
               };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get { return ProjectInvokerConditionInfo.activeManager; }
        }
    }
}
