namespace MadiBridge.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.MadiBridge;
    using PRIRORA.TempestDante.IODevice.Construction;
    
    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to instrument your driver for its GPI Input Schema.
    /// 
    /// NOTE: at present, there is no way to automatically map your schema's
    /// Parameters to a device, so be sure to validate the usage of this Factory.
    /// </summary>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SelectionDesignerConditionInfo : ParameterFactoryLookup<GpiInputParameterId>
    {
       static readonly Dictionary<GpiInputParameterId, Type> activeManager =
               new Dictionary<GpiInputParameterId, Type>
               {
{GpiInputParameterId.SWITCH, typeof(SwitchParameterFactory)},
               };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get { return SelectionDesignerConditionInfo.activeManager; }
        }
    }
}
