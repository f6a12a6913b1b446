/*
 * Publishes the classification of the device assigned to an IODevice slot. The nested factory is
 * exported to MEF and gathered by OptionsConverterServerLayout's ImportMany.
 * AspectManagerServerLayout calls the factory, then sets UnregisterDialog whenever its device
 * changes.
 */
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl {

    /// <summary>
    /// Assigner Function that displays the classification of the current device
    /// </summary>
    internal class DialogProviderServerLayout : AssignerFunction, SymbolStreamServerLayout {
        public DialogProviderServerLayout(AssignerRegularity regularity, int index)
            : base(new FunctionId("DeviceClassification", regularity, index, 0), DisplayAs.MenuMultiEx, new ClassificationsValueEventArgs(), InputValidity.ScalarClass, 
                OutputValidity.ScalarClass, DisplayUnits.None, LedColourType.StdLed, true) {
        }

        private DeviceOptionsServerLayout device;

        public DeviceOptionsServerLayout UnregisterDialog {
            get {
                return device;
            }
            set {
                if (device == value) {
                    return;
                }
                device = value;
                // A device yields a one-element list holding its DetachCondition. Null yields an
                // empty list, the same as the initial value given to the base.
                SendToDisplays(device != null ? new ClassificationsValueEventArgs(new[] { device.DetachCondition }) : new ClassificationsValueEventArgs());
            }
        }

        /// <summary>
        /// Input is ignored; the value changes only through UnregisterDialog.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
        }

        /// <summary>
        /// Exports the device classification Assigner Function to MEF.
        /// </summary>
        [Export(typeof(GroupTableServerLayout))]
        private class FunctionFactory : GroupTableServerLayout {
            SymbolStreamServerLayout GroupTableServerLayout.EnablePane(AssignerRegularity regularity, int index) {
                return new DialogProviderServerLayout(regularity, index);
            }
        }
    }
}
