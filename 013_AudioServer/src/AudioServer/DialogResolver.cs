namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using Convert = System.Convert;

    /// <summary>
    /// Momentary trigger that forwards each press to the layout.
    /// </summary>
    internal class DialogResolver : TriggerSwitchAssignerFunction
    {
        private readonly ReferenceLayout layout;

        protected override void TriggerInput()
        {
            this.layout.UncheckProcess();
        }
    }
}
