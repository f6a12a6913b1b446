/*
 * Display-only function for a list of adapter connection statuses, shown as a string list. Input
 * is marked invalid and ignored. SendValue wraps the caller's list in a new list value and sends
 * it to displays.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    public class ReadOnlyAdapterConnectionStatusListAssignerFunction : AssignerFunction {
        public ReadOnlyAdapterConnectionStatusListAssignerFunction(FunctionId functionId,
            AdaptersConnectionStatusListValueEventArgs initialValue = null,
            string[] legends = null
        )
            : base(functionId, DisplayAs.DisplayAsStringList, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true) {

            if (legends != null) {
                AddLegends(legends);
            }
        }

        /// <summary>
        /// Builds the FunctionId from its parts and delegates; legends are added only when
        /// non-null.
        /// </summary>
        public ReadOnlyAdapterConnectionStatusListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, AdaptersConnectionStatusListValueEventArgs initialValue = null, string[] legends = null)
            : this(new FunctionId(name, regularity, regular, index), initialValue, legends) {
        }
        protected internal override void Input(ValueEventArgs e) { }
        /// <summary>
        /// A fresh value object is created on each call.
        /// </summary>
        public void SendValue(List<AdapterConnectionStatusLedValueEventArgs> newConnectionStatusList) {
            SendToDisplays(new AdaptersConnectionStatusListValueEventArgs(newConnectionStatusList));
        }
    }
}
