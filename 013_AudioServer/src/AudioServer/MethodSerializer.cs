/*
 * A boolean switch that begins false, is saved in the showfile as a Monitoring item and is not
 * grouped. Each hardware update requested by the base class is sent on to PrintReference on the
 * BitmapInfo target supplied to the constructor.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class MethodSerializer : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Three legend strings of increasing length, passed unchanged to the switch.
        /// </summary>
        private static readonly string[] Legends = new[] { "AltI", "Alt Inp", "Alt Input" };

        private readonly BitmapInfo target;

        public MethodSerializer(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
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
            this.target.PrintReference();
        }

    }
}
