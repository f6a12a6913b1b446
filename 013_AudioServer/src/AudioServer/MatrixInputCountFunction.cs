namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioServer.CentreSectionLib;

    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Input-count setting for a Matrix (no file held it; written from the Matrix's
    /// calls, beside its output-count setting MatrixOutputCountFunction). Input goes to ToggleStream, and the
    /// display shows the input count the Matrix holds.
    /// </summary>
    internal class MatrixInputCountFunction : IntAssignerFunction
    {
        /// <summary>
        /// Single legend label for this setting.
        /// </summary>
        private static readonly string[] nextUri = new[] { "In" };
        private readonly Matrix activeVariable;

        public MatrixInputCountFunction(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            Matrix activeNames,
            int colorEnabled,
            int reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, null, colorEnabled, reasonInstance, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            this.activeVariable = activeNames;
            this.AddLegends(MatrixInputCountFunction.nextUri);
            this.DisposeConfig();
        }

        protected override void IntInput(IntValueEventArgs e)
        {
            this.activeVariable.ToggleStream(e.IntValue);
        }

        /// <summary>
        /// Re-sends the input count to the displays. It is called after any change to the input count.
        /// </summary>
        public void DisposeConfig()
        {
            this.SendToDisplays(new IntValueEventArgs(this.activeVariable.nextWindow));
        }
    }
}
