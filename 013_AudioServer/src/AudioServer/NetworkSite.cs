/*
 * A boolean switch assigner that defaults to false and is labelled "Ins" and "Insert A IN". Its
 * value is stored with the show file under the Monitoring item type and is not grouped. When the
 * base calls UpdateHardware, DisposeConnection is called on the BitmapInfo target given at
 * construction.
 */
using AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class NetworkSite : BoolGenericFunction
    {
        private readonly BitmapInfo processing;
        private static readonly BoolValueEventArgs defaultArgs = BoolValueEventArgs.False;

        public NetworkSite(string assignerName, AssignerRegularity regularity, int assignerGroup, int assignerIndex, BitmapInfo target) : base(defaultArgs, false)
        {
            processing = target;
            SetFunctions(new SwitchGenericAssignerFunction(assignerName, regularity, assignerGroup, assignerIndex, legends, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
        }

        private static readonly string[] legends = new[] {"Ins", "Insert A IN"};

        protected override void UpdateHardware()
        {
            processing.DisposeConnection();
        }
    }
}
