/*
 * Mirrors an LED value onto the target's FreeNode flag: true while the LED status is Flashing and
 * false for any other status.
 */
namespace USBTiles {
    using PRIRORA.AssignerLib;

    public class MenuItemServerLayout : AssignerControl {
        private readonly EditorConverterServerLayout logCount;

        public MenuItemServerLayout(
            string name,
            PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int index,
            int subIndex,
            EditorConverterServerLayout target)
            : base(name, regularity, index, subIndex) {
            this.logCount = target;
        }

        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e) {
        }

        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e) {
            var value = (PRIRORA.NetworkTypes.LedValueEventArgs)e;
            // A null event leaves FreeNode unchanged.
            if (value == null) {
                return;
            }

            if (value.LedStatus == PRIRORA.NetworkTypes.LedStatus.Flashing) {
                // Returning here keeps the assignment below from resetting the flag to false.
                this.logCount.FreeNode = true;
                return;
            }

            this.logCount.FreeNode = false;
        }
    }
}
