/*
 * A boolean switch assigner that defaults to false and is labelled with the pair "InsB" and
 * "Insert B IN". Its value is kept with the show file under the Monitoring item type and is not
 * grouped. Whenever the base calls UpdateHardware, JoinPane is called on the BitmapInfo target
 * supplied at construction.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DriveSet : BoolGenericFunction
    {
        private readonly BitmapInfo processing;
        private static readonly BoolValueEventArgs defaultArgs = BoolValueEventArgs.False;

        public DriveSet(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, false)
        {
            processing = target;
            SetFunctions(new SwitchGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, legends, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
        }

        private static readonly string[] legends = new[] {"InsB", "Insert B IN"};

        protected override void UpdateHardware()
        {
            processing.JoinPane();
        }
    }
}
