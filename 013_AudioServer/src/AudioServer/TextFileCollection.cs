/*
 * A false-by-default on/off switch with neither storage nor grouping, so its value is not written
 * to the showfile. Each hardware update it receives is handed to EnableView on the BitmapInfo
 * passed in.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class TextFileCollection : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "Alt", "Alt Flip" };

        /// <summary>
        /// Assigned once in the constructor; UpdateHardware depends on it.
        /// </summary>
        private readonly BitmapInfo target;

        public TextFileCollection(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, false)
        {
            this.target = target;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, assignerType, index, inputId, Legends, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.target.EnableView();
        }

    }
}
