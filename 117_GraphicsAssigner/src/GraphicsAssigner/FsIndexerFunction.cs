/*
 * Publishes the currently selected file-browser entry: a write-only index property sends each
 * value to the displays as an integer, and input is ignored.
 */
using PRIRORA.AssignerLib;
namespace GraphicsAssigner
{
    using PRIRORA.NetworkTypes;

    internal class FsIndexerFunction : AssignerFunction
    {
        /// <summary>
        /// The name gets a .SelectedIndex suffix, and the function sits at Special regularity with
        /// regular 0 and index 0.
        /// </summary>
        public FsIndexerFunction(string name)
            : base(name + ".SelectedIndex",
                   AssignerRegularity.Special,
                   0,
                   0,
                   DisplayAs.Invalid, null,
                   InputValidity.Internal, OutputValidity.External,
                   DisplayUnits.Displays, LedColourType.NoLed, true
                  )
        {
        }  // FsIndexerFunction()


        public int SelectedIndex
        {
            set { SendToDisplays (new IntValueEventArgs (value)); }
        }  // SelectedIndex


        protected override void Input(ValueEventArgs e)
        {
        }  // Input()
    }  // class FsIndexerFunction

}  // namespace GraphicsAssigner
