/*
 * Passes integer values received by this assigner control to the display's UpdateStream, ignoring
 * any other kind of value; Prepare does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Class to handle an assigner control which displays an integer value.
    /// </summary>
    public class ComponentTreeStubLoader : AssignerControl
    {
        private readonly MenuHelperStubLoader display;

        public ComponentTreeStubLoader(string name, AssignerRegularity regularity, int row, int column, MenuHelperStubLoader display)
            : base(name, regularity, row, column)
        {
            this.display = display;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
        public override void Display(ValueEventArgs e)
        {
            var intValueEventArgs = e as IntValueEventArgs;
            // Non-integer events are ignored. The ushort cast keeps only the low 16 bits in the
            // default unchecked context, so 70000 becomes 4464.
            if (intValueEventArgs == null)return;

            display.UpdateStream = (ushort)intValueEventArgs.IntValue;
        }
    }
}
