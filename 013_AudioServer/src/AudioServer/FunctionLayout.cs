/*
 * A switch function labelled Test that defaults to false and has no storage or grouping. Each
 * hardware update asks its PathLive StreamSet to run SearchBitmap, so the system passed in must be
 * non-null by the first hardware update.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class FunctionLayout : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Labels = { "Test", "Test Mic Live" };

        private readonly StreamSet pathLiveSystem;

        /// <summary>
        /// Constructor
        /// </summary>
        public FunctionLayout(string name, AssignerRegularity regularity, int regularityInstance, int index, 
            StreamSet pathLiveSystem) : base(DefaultValue, false)
        {
            this.pathLiveSystem = pathLiveSystem;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regularityInstance, 
                index, Labels, this),
                new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            pathLiveSystem.SearchBitmap();
        }
    }
}
