/*
 * An on/off switch, false by default, that calls SortIcon on the BitmapInfo it was given whenever
 * the base class asks it to update hardware. With NoGenericStorage and NoGenericGrouping, its
 * state is neither stored nor grouped.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class AddinInfo : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "Cal", "Cal Enable" };

        /// <summary>
        /// Receives the hardware update; set once in the constructor and never replaced.
        /// </summary>
        private readonly BitmapInfo target;

        public AddinInfo(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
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
            this.target.SortIcon();
        }

    }
}
