namespace AudioServer
{
    class StorePresetLevelFunction : PRIRORA.AssignerLib.TriggerSwitchAssignerFunction
    {
        readonly ReferenceLayout rootLineAndreasonCount;

        /// <summary>
        /// Written from BitmapInfo's calls: a momentary store switch for one preset level.
        /// </summary>
        public StorePresetLevelFunction(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index, ReferenceLayout preset, string[] legends)
            : base(name, regularity, regular, index)
        {
            rootLineAndreasonCount = preset;
            AddLegends(legends);
        }

        /// <summary>
        /// Each trigger firing inserts exactly one stub, with no deduplication.
        /// </summary>
        protected override void TriggerInput()
        {
            rootLineAndreasonCount.InsertStub();
        }
    }
}
