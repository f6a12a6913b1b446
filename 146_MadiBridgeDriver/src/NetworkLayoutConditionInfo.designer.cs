namespace MadiBridge.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.MadiBridge;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    
    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to instrument your driver for its Diagnostic Event Schema.
    /// 
    /// NOTE: at present, there is no way to automatically map your schema's
    /// Parameters to a device, so be sure to validate the usage of this class.
    /// </summary>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NetworkLayoutConditionInfo : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
       static readonly Dictionary<DiagnosticEventParameterId, Type> activeManager =
               new Dictionary<DiagnosticEventParameterId, Type>
               {
{DiagnosticEventParameterId.EVENT_COUNT, typeof(EventCountDeviceParameter.Factory)},
               };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get { return NetworkLayoutConditionInfo.activeManager; }
        }
    }
}
