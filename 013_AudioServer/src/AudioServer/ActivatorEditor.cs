/*
 * Exposes an on/off switch that starts false and passes every hardware update to OpenContext on
 * the BitmapInfo target. It is built with NoGenericStorage and NoGenericGrouping, so its value is
 * neither saved nor grouped.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ActivatorEditor : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Legend variants for the switch, handed unchanged to the assigner function.
        /// </summary>
        private static readonly string[] Legends = new[] { "CSum", "Cal Sum Enable" };

        private readonly BitmapInfo target;

        public ActivatorEditor(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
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
            this.target.OpenContext();
        }

    }
}
