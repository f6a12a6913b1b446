/*
 * An integer meter slot parameter exposed as a MeterSlotParameter, with native and formatted
 * values identical. It takes no values from the device, reports no current native value, refuses
 * string input and writes nothing to the host. It accepts values only as a boxed int through
 * RequestSetValue.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class MeterSlotDeviceParameter : DeviceParameter<int, int>
    {
        public MeterSlotDeviceParameter(ParameterContext context) : base(context.Host)
        {
            Name = context.Name;
        }

        #region Overrides of ParameterInstance

        public override void BuildNetParameter()
        {
            NetParameter = new MeterSlotParameter(Name, this);
        }

        #endregion

        #region Overrides of DeviceParameter<int,int>

        protected override bool AreConsideredEqual(int first, int second)
        {
            return first == second;
        }

        public override bool ConvertFormattedValueToNativeValue(int formattedValue, out int nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(int nativeValue, out int formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }

        public override bool RequestSetValue(object value)
        {
            // Only a boxed int passes: 3 goes to RequestSet(3), while a long 3L or the string "3"
            // returns false.
            return value is int && RequestSet((int) value);
        }

        public override bool ProcessNativeValue(object nativeValue)
        {
            return false;
        }

        public override bool GetCurrentNativeValue(out int nativeValue)
        {
            // Reports 0 with false, meaning no current native value is available.
            nativeValue = 0;
            return false;
        }

        protected override bool SetValue(string paramValue)
        {
            return false;
        }

        public override string AcceptedValues => String.Empty;

        #endregion

        #region Overrides of DeviceParameter<int,int>

        protected override bool SetValueInHost(int formattedValue)
        {
            // Succeeds without sending anything, so an accepted set stays local to this parameter.
            return true;
        }

        #endregion

        #region Overrides of DeviceParameter

        public override bool CheckDataIntegrity()
        {
            return true;
        }

        #endregion
    }
}
