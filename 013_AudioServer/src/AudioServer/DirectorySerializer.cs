/*
 * A boolean switch, false by default, whose hardware updates call ListGroup on the given
 * BitmapInfo. Unlike the switches built with NoGenericStorage, its value is kept through
 * ShowfileStorageGenericStorage under the Monitoring project item type, while grouping is turned
 * off.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class DirectorySerializer : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// Three legend strings of increasing length, passed as they are to the switch assigner
        /// function.
        /// </summary>
        private static readonly string[] Legends = new[] { "IsoM", "Iso M-M", "Alt Iso M-M" };

        private readonly BitmapInfo target;

        public DirectorySerializer(string name, AssignerRegularity assignerType, int index, int inputId, BitmapInfo target)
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
            this.target.ListGroup();
        }

    }
}
