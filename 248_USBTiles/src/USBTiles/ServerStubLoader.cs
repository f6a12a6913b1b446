/*
 * Sets the target's RegisterSymbol from the LED values this control receives: true for
 * LedStatus.On and false for any other status. Prepare does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Class to handle an assigner button which is part of the Display mode DIP switch
    /// </summary>
    public class ServerStubLoader : AssignerControl
    {
        /// <summary>
        /// Object whose RegisterSymbol flag follows the LED state; it is given to the constructor.
        /// </summary>
        private readonly PackageAttributeStubLoader target;

        public ServerStubLoader(string name, AssignerRegularity regularity, int row, int column, PackageAttributeStubLoader target)
            : base(name, regularity, row, column)
        {
            this.target = target;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
        public override void Display(ValueEventArgs e)
        {
            var ledValueEventArgs = (LedValueEventArgs)e;
            if (ledValueEventArgs == null) return;
            // Only LedStatus.On sets the flag; every other status clears it.
            if(ledValueEventArgs.LedStatus == LedStatus.On)
            {
                target.RegisterSymbol = true;
            }
            else
            {
                target.RegisterSymbol = false;
            }
        }
    }
}
