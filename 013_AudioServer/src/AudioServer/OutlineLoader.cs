/*
 * A boolean switch, false at start, that is stored in the showfile as a Monitoring item and never
 * grouped. The base class decides when hardware must change, and this class answers only by
 * calling TestDeployment on its BitmapInfo target.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class OutlineLoader : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Three legend strings of increasing length, passed straight to the switch assigner
        /// function.
        /// </summary>
        private static readonly string[] Legends = new[] { "IsoL", "Iso M-Lvl", "Alt Iso M-Lvl" };

        private readonly BitmapInfo target;

        public OutlineLoader(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, false)
        {
            this.target = target;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, assignerType, index, inputId, Legends, this), 
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.target.TestDeployment();
        }

    }
}
