namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides a static method to add a <see cref="RedundancyEnabledStateFunction"/> to a <see cref="MadiPortDriver"/>.
    /// </summary>
    internal static class RedundancyEnabledStateFunctionFactory
    {
        /// <summary>A function prefix provider.</summary>
        private static readonly PortFunctionNameProvider functionNameProvider = new PortFunctionNameProvider("PortRedundancyEnabledState");

        /// <summary>
        /// Factory method that creates a new instance of <see cref="RedundancyEnabledStateFunction"/>.
        /// </summary>
        /// <param name="madiPortDriver">
        /// Hardware to operate on
        /// </param>
        /// <param name="regularIndex">
        /// The regular index of the function.
        /// </param>
        /// <param name="index">
        /// The index of the function.
        /// </param>
        public static RedundancyEnabledStateFunction Create(MadiPortDriver madiPortDriver, int regularIndex, int index)
        {
            var functionId = new FunctionId(functionNameProvider.GetFunctionName(madiPortDriver), madiPortDriver.Regularity, regularIndex, index);

            // The main or backup role comes from the position on the host: even positions are main
            // and odd positions are backup. For example, positions 0 and 1 form one pair.
            if (madiPortDriver.IndexOnHost % 2 == 0)
            {
                // the index is even => main hardware
                return new MainRedundancyEnabledStateFunction(functionId, madiPortDriver);
            }

            // the index is odd => backup hardware
            return new BackupRedundancyEnabledStateFunction(new FunctionId(functionNameProvider.GetFunctionName(madiPortDriver), madiPortDriver.Regularity, regularIndex, index), madiPortDriver);
        }

        /// <summary>
        /// Links main and backup MADI port functions
        /// </summary>
        /// <param name="madiPortControllers">All MADI port controllers of the slot</param>
        public static void LinkMainAndBackupFunctions(MadiPortController[] madiPortControllers)
        {
            // This assumes an even count, checked by the caller, and that position i is main and
            // i+1 is backup; otherwise an `as` cast yields null and the assignment throws.
            for (int i = 0; i < madiPortControllers.Length; i += 2)
            {
                var mainRedundancyFunction = madiPortControllers[i].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                var backupRedundancyFunction = madiPortControllers[i + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction;
                backupRedundancyFunction.MainFunction = mainRedundancyFunction;
            }
        }
    }
}
