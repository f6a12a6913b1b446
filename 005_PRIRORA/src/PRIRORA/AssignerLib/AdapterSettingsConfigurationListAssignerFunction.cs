/*
 * An assigner function that shows its value as a list of IP settings. Values arriving from a
 * control reach an optional callback only when they are single IpSettingsValueEventArgs, and
 * SendValue packs a whole list of settings into one list value that is pushed to the displays.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace PRIRORA.AssignerLib {
    public class AdapterSettingsConfigurationListAssignerFunction : AssignerFunction {
        private readonly Action<IpSettingsValueEventArgs> myFunc;
        public AdapterSettingsConfigurationListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            IpSettingsListValueEventArgs initialValue = null, string[] legends = null,
            Action<IpSettingsValueEventArgs> newAction = null)
            : base(new FunctionId(name, regularity, regular, index), DisplayAs.DisplayAsIpSettingsList,
                  initialValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true) {
            // The callback is optional. When it is null, Input drops every incoming setting.
            myFunc = newAction;
            if (legends != null)
                AddLegends(legends);
        }

        protected internal override void Input(ValueEventArgs e) {
            // Value types other than IpSettingsValueEventArgs are ignored without any trace.
            if (e is IpSettingsValueEventArgs newSetting) {
                myFunc?.Invoke(newSetting);
            }
        }
        public void SendValue(List<IpSettingsValueEventArgs> newList) {
            // The list is wrapped as given, so all of its entries reach the displays together as
            // one value.
            SendToDisplays(new IpSettingsListValueEventArgs(newList));

        }

    }
}
