/*
 * Defines a boolean function and the switch assigner it uses. FileDesigner starts false and
 * registers three objects: a NodeSettings switch with legends from a shared cache, a plain
 * snapshot storage at the stream's AutoSection, and a link-to-master/slave grouping.
 * ChangeConnection later swaps in legends built from a number. NodeSettings holds the same stream
 * and calls ClearToolbar on it when its base AssignerAction returns a non-ignored false value.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Helpers;
using static PRIRORA.AssignerLib.Helpers.DisplayMask;

namespace AudioServer
{
    class FileDesigner : BoolGenericFunction
    {
        #region Data Members
        /// <summary>
        /// Static, so every instance shares one cache. In .NET composite formatting, '{0:0.00}'
        /// prints two decimals, so -3 would read 'Auto -3.00dB'.
        /// </summary>
        static readonly FormattedLegendCache legendCache = new FormattedLegendCache("Auto", "Auto {0:0.00}dB");
        readonly TeltanexStream channel;
        #endregion Data Members


        #region Constructors

        public FileDesigner(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames)
            : base(BoolValueEventArgs.False, false)
        {
            // Set before SetFunctions because the storage reads channel.AutoSection and
            // NodeSettings is handed the same stream.
            this.channel = activeNames;
            SetFunctions(
                new NodeSettings(
                    nameToken: nameToken,
                    reasonCount: reasonCount,
                    syncObjectLength: syncObjectLength,
                    activeKeywords: activeKeywords,
                    activeNames: legendCache.GetLegends(0.0),
                    colorEnabled: this,
                    reasonInstance: channel
                ),

                new SnapshotStorageGenericStorage
                (
                    function: this,
                    storeLocation: channel.AutoSection
                ),

                new LinkToMasterSlaveGenericGrouping
                (
                    function: this
                )
            );
        }


        #endregion Constructors


        #region Public Methods

        /// <summary>
        /// The double is the number the new legends are built from. For example, 1.5 fetches the
        /// cache's legends for 1.5, replacing the 0.0 set used at construction.
        /// </summary>
        public void ChangeConnection(double nameToken)
        {
            this.GenericAssignerFunction.ReplaceLegends(legendCache.GetLegends(nameToken), true);
        }
        #endregion Public Methods


        #region Protected Methods

        protected override void UpdateHardware()
        {
            // Each call does nothing but forward to the stream's AttachEmulator.
            this.channel.AttachEmulator();
        }
        #endregion Protected Methods
    }


    class NodeSettings : SwitchGenericAssignerFunction
    {
        #region Data Members
        readonly TeltanexStream channel;
        #endregion Data Members


        #region Constructors

        public NodeSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, GenericFunction colorEnabled, TeltanexStream reasonInstance) :
            base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled)
        {
            this.channel = reasonInstance;
        }
        #endregion Constructors


        #region Public Methods

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // The base decides both the returned value and ignoreAction. This override only adds a
            // side effect and never alters the value.
            ValueEventArgs provideVal = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            if (!ignoreAction)
            {
                // Only a boolean result can trigger the clear, and any other value type passes
                // through untouched.
                if (provideVal is BoolValueEventArgs rcvBoolVal)
                {
                    // Clearing happens only on false. A true result is returned with no side
                    // effect.
                    if (!rcvBoolVal.BoolValue)
                    {
                        this.channel.ClearToolbar();
                    }
                }
            }
            return provideVal;
        }
        #endregion Public Methods
    }
}
