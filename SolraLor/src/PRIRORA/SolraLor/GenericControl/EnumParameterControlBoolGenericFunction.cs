using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// A switch function joined to an enum parameter by a <see cref="BoolToEnumParameterController{TEnum}"/>:
    /// its converter turns each value of the parameter into the switch's state, and each state
    /// applied to the switch into the value requested. Its storage and grouping are those the
    /// builders given make, else those named by the class's <see cref="StorageAttribute"/>
    /// ("None", "Snapshot") and <see cref="GroupingAttribute"/> ("None", "Relative", "LinkTo",
    /// "MasterSetsSlaves").
    /// </summary>
    public abstract class EnumParameterControlBoolGenericFunction<TEnum> : BoolGenericFunction, IParameterControllerFunction<TEnum>
    {
        private readonly IConvertsBoolToEnum<TEnum> m_converter;
        private ParameterController m_parameterController;
        private Action<TEnum> m_updateHardwareHandler;

        /// <param name="initialValue">The value the switch shows until a parameter is attached.</param>
        protected EnumParameterControlBoolGenericFunction(FunctionId functionId, string[] legends, AutoSection autoSection, IConvertsBoolToEnum<TEnum> converter, TEnum initialValue, Func<BoolGenericFunction, GenericStorage> buildStorage = null, Func<BoolGenericFunction, GenericGrouping> buildGrouping = null)
            : base(BoolValueEventArgs.GetBoolValueEventArgs(converter.ToBool(initialValue)))
        {
            m_converter = converter;
            SetFunctions(
                new SwitchGenericAssignerFunction(functionId, legends, this),
                buildStorage != null ? buildStorage(this) : BuildStorage(autoSection),
                buildGrouping != null ? buildGrouping(this) : BuildGrouping());
        }

        private GenericGrouping BuildGrouping()
        {
            switch (GroupingAttribute.Check(this, "None"))
            {
                case "Relative":
                    return new BoolRelativeMasterSlaveGenericGrouping(this);
                case "LinkTo":
                    return new LinkToMasterSlaveGenericGrouping(this);
                case "MasterSetsSlaves":
                    return new MasterSetsSlavesMasterSlaveGenericGrouping(this);
                default:
                    return new NoGenericGrouping(this);
            }
        }

        private GenericStorage BuildStorage(AutoSection autoSection)
        {
            switch (StorageAttribute.Check(this, "None"))
            {
                case "Snapshot":
                    return new SnapshotStorageGenericStorage(this, autoSection);
                default:
                    return new NoGenericStorage(this);
            }
        }

        /// <summary>
        /// Hands the value of the applied state to the controller, which requests it on the
        /// parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_updateHardwareHandler?.Invoke(m_converter.ToEnum(CurrentBoolValue.BoolValue));
        }

        ParameterController IParameterControllerFunction.ParameterController
        {
            get { return m_parameterController; }
            set { m_parameterController = value; }
        }

        GenericFunction IParameterControllerFunction.GenericFunction
        {
            get { return this; }
        }

        TEnum IParameterControllerFunction<TEnum>.CurrentValue
        {
            get { return m_converter.ToEnum(CurrentBoolValue.BoolValue); }
        }

        void IParameterControllerFunction<TEnum>.SetValue(TEnum value)
        {
            SetValue(BoolValueEventArgs.GetBoolValueEventArgs(m_converter.ToBool(value)), true);
        }

        void IParameterControllerFunction<TEnum>.SetUpdateHardwareHandler(Action<TEnum> handler)
        {
            m_updateHardwareHandler = handler;
        }
    }
}
