using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl.GenericFunctions
{
    /// <summary>
    /// A switch function joined to an on/off parameter by a <see cref="BoolParameterController"/>.
    /// Its storage and grouping are named by the class's <see cref="StorageAttribute"/> ("None",
    /// "Snapshot") and <see cref="GroupingAttribute"/> ("None", "Relative", "LinkTo",
    /// "MasterSetsSlaves"); without them it is neither stored nor grouped.
    /// </summary>
    public class BoolParameterControlBoolGenericFunction : BoolGenericFunction, IParameterControllerFunction<bool>
    {
        private ParameterController m_parameterController;
        private Action<bool> m_updateHardwareHandler;

        public BoolParameterControlBoolGenericFunction(FunctionId functionId, string[] legends, AutoSection autoSection, bool initialValue = false)
            : base(BoolValueEventArgs.GetBoolValueEventArgs(initialValue))
        {
            SetFunctions(new SwitchGenericAssignerFunction(functionId, legends, this), BuildStorage(autoSection), BuildGrouping());
        }

        /// <summary>
        /// The grouping named by the class's grouping attribute.
        /// </summary>
        protected virtual GenericGrouping BuildGrouping()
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
        /// Raised each time the function applies a value, before the controller requests it on the
        /// parameter (ProcessDesigner re-applies its grouped gains on a pad change).
        /// </summary>
        public event EventHandler UpdatingHardware;

        /// <summary>
        /// Hands the applied value to the controller, which requests it on the parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            UpdatingHardware?.Invoke(this, EventArgs.Empty);
            m_updateHardwareHandler?.Invoke(CurrentBoolValue.BoolValue);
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

        bool IParameterControllerFunction<bool>.CurrentValue
        {
            get { return CurrentBoolValue.BoolValue; }
        }

        void IParameterControllerFunction<bool>.SetValue(bool value)
        {
            SetValue(BoolValueEventArgs.GetBoolValueEventArgs(value), true);
        }

        void IParameterControllerFunction<bool>.SetUpdateHardwareHandler(Action<bool> handler)
        {
            m_updateHardwareHandler = handler;
        }
    }
}
