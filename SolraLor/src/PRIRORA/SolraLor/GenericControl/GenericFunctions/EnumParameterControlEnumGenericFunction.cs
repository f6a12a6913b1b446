using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl.GenericFunctions
{
    /// <summary>
    /// An enum function joined to an enum parameter by an <see cref="EnumParameterController{TEnum}"/>.
    /// It is not grouped; its storage is named by the class's <see cref="StorageAttribute"/>
    /// ("None", "Snapshot"), without which it is not stored.
    /// </summary>
    public class EnumParameterControlEnumGenericFunction<TEnum> : EnumGenericFunction<TEnum>, IParameterControllerFunction<TEnum> where TEnum : struct, Enum
    {
        private ParameterController m_parameterController;
        private Action<TEnum> m_updateHardwareHandler;

        public EnumParameterControlEnumGenericFunction(FunctionId functionId, string[] legends, AutoSection autoSection, EnumValueEventArgs<TEnum> initialValue)
            : base(initialValue)
        {
            SetFunctions(new EnumGenericAssignerFunction<TEnum>(functionId, legends, this), BuildStorage(autoSection), new NoGenericGrouping(this));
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
        /// Hands the applied value to the controller, which requests it on the parameter.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_updateHardwareHandler?.Invoke(CurrentEnumValue.EnumValue);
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
            get { return CurrentEnumValue.EnumValue; }
        }

        void IParameterControllerFunction<TEnum>.SetValue(TEnum value)
        {
            SetValue(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(value), true);
        }

        void IParameterControllerFunction<TEnum>.SetUpdateHardwareHandler(Action<TEnum> handler)
        {
            m_updateHardwareHandler = handler;
        }
    }
}
