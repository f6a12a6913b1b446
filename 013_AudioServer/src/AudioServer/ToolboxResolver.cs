/*
 * A cut switch, false by default and not saved, whose legends are built from templates. It starts
 * with Dash as the name, UnregisterPackage swaps in another name, and each hardware update calls
 * InsertGroup on the target with this switch's input id.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ToolboxResolver : BoolGenericFunction
    {
        private static readonly FormattedLegendCache legends = new FormattedLegendCache(new[] { "Cut{0}", "Cut {0}", "Alt Mute {0}" });
        private static readonly string Dash = "-";
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        private readonly BitmapInfo target;
        /// <summary>
        /// Kept so that UpdateHardware can pass the same input id that the assigner function was
        /// built with.
        /// </summary>
        private readonly int inputId;

        public ToolboxResolver(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
            : base(DefaultValue, false)
        {
            this.target = target;
            this.inputId = inputId;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, assignerType, index, inputId, legends.GetLegends(Dash), this),
                 new NoGenericStorage(this), // Cut Buttons are not saved in showfile
                 new NoGenericGrouping(this)
                );
        }

        public void UnregisterPackage(string nameToken)
        {
            // A null name falls back to Dash, so the legends return to the form the constructor
            // gave them.
            GenericAssignerFunction.ReplaceLegends(legends.GetLegends(nameToken?? Dash), true);
        }

        protected override void UpdateHardware()
        {
            this.target.InsertGroup(this.inputId);
        }
    }
}
