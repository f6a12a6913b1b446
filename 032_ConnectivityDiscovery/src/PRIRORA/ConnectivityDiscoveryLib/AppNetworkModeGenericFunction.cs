/*
 * Wraps an application network mode value, made of a mode and a connection index, as a generic
 * function with no storage and no grouping. Its private assigner function accepts only raw inputs
 * of type AppNetworkModeValueEventArgs and turns each one into the new value, throwing for any
 * other type. ModeValue reads the current value back as that type and writes new values through
 * SetValue.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class AppNetworkModeGenericFunction : GenericFunction
    {
        private class AppNetworkModeAssignerFunction : GenericAssignerFunction
        {
            public AppNetworkModeAssignerFunction (string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, string[] names, GenericFunction function, DisplayUnits units = DisplayUnits.DisplayUnitsUnknown)
                : base(name, regularity, regular, index, displayAs, names, function, units)
            {
            }

            public override ValueEventArgs AssignerAction (ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
            {
                ignoreAction = false;
                AppNetworkModeValueEventArgs value = linkedRawInputVal as AppNetworkModeValueEventArgs;
                if (value == null)
                {
                    throw new ArgumentOutOfRangeException ("linkedRawInputVal", "linkedRawInputVal is not a AppNetworkModeValueEventArgs");
                }
                // A new instance is built from the input's mode and connection index, so the
                // returned value and the caller's input are distinct objects.
                return new AppNetworkModeValueEventArgs(value.Mode, value.ConnectionIndex);
            }
        }

        public AppNetworkModeGenericFunction (string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initValue)
            : base (initValue)
        {
            SetFunctions (new AppNetworkModeAssignerFunction (name, regularity, regular, index, DisplayAs.DisplayAsString, new[]{ "CMde", "AppMode" }, this), new NoGenericStorage (this), new NoGenericGrouping (this));
        }

        protected override void UpdateHardware ()
        {
        }

        public AppNetworkModeValueEventArgs ModeValue
        {
            get
            {
                // Yields null if the current value holds some other ValueEventArgs type.
                return CurrentValue as AppNetworkModeValueEventArgs;
            }
            set
            {
                SetValue (value);
            }
        }
    }
}
