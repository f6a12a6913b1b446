namespace AudioServer
{
    class TreeNodeHelper : PRIRORA.AssignerLib.TriggerSwitchAssignerFunction
    {
        readonly ReferenceLayout rootLineAndreasonCount;

        /// <summary>
        /// Each trigger firing inserts exactly one stub, with no deduplication.
        /// </summary>
        protected override void TriggerInput()
        {
            rootLineAndreasonCount.InsertStub();
        }
    }
}
