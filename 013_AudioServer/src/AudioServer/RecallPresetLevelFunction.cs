/*
 * A trigger switch assigner function that adds the supplied legends at construction and, each time
 * its input is triggered, calls UncheckProcess on the ReferenceLayout it holds.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using Convert = System.Convert;

    internal class RecallPresetLevelFunction : TriggerSwitchAssignerFunction
    {
        private readonly ReferenceLayout layout;

        /// <summary>
        /// Written from BitmapInfo's calls: a momentary recall switch for one preset level.
        /// </summary>
        public RecallPresetLevelFunction(string name, AssignerRegularity regularity, int regular, int index, ReferenceLayout layout, string[] legends)
            : base(name, regularity, regular, index)
        {
            this.layout = layout;
            // The legends come from the caller rather than from a static table, unlike the generic
            // function classes beside it.
            AddLegends(legends);
        }

        protected override void TriggerInput()
        {
            this.layout.UncheckProcess();
        }
    }
}
