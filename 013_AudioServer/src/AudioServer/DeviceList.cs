/*
 * A boolean switch, starting false, which forwards each hardware update to NavigateDockingPane on
 * its BitmapInfo target. No storage or grouping is attached, so its value is not kept in stored
 * state.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class DeviceList : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "Mono", "Alt Mono" };

        private readonly BitmapInfo target;

        public DeviceList(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, false)
        {
            this.target = target;

            // The assigner function, storage and grouping are registered together, and the switch
            // takes the Legends strings as its labels.
            SetFunctions(
                new SwitchGenericAssignerFunction(name, assignerType, index, inputId, Legends, this), 
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.target.NavigateDockingPane();
        }

    }
}
