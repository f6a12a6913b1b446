/*
 * On/off surface switch, starting off, with legends "Dual" and "Dual User", that drives dual mode
 * on its DialogScope. Each hardware update first makes the scope reread the switch. Then, unless
 * stored settings are being loaded, it applies the scope's format limit.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Evil switch to enable dual mode.
    /// </summary>
    class TextFileConverter : BoolGenericFunction
    {
        private readonly DialogScope lastId;

        public TextFileConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogScope nodeLength)
            : base(BoolValueEventArgs.False, false)
        {
            this.lastId = nodeLength;

            SetFunctions(
                new SwitchGenericAssignerFunction(
                    queryHeader, currentKeywords, firstUserData, timerMap,
                    childSession,
                    this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            this.GenericAssignerFunction.SetBaseColour(PRIRORA.NetworkTypes.LedColourType.MonitorSection, true);
        }

        private static readonly string[] childSession =
            {
                "Dual",
                "Dual User",
            };

        protected override void UpdateHardware()
        {
            lastId.ClosePartition();

            // While loading, only the mode is synced; the 5.1 limit on the Main format is not
            // applied.
            if (!GenericStorage.Loading)
                lastId.IncreasePlugin();
        }
    }
}
