using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing;
using PRIRORA.Utils;

namespace AudioServer {
    /// <summary>
    /// Handles logic and interface with generic function framework for Assistant Group Lockouts
    /// </summary>
    internal class AssistantTable : RealGenericFunction {
        #region Constants

        internal const double generatorHeader = -100 * 100;
        internal const double userDataCache   = 10 * 1;
        internal const double captionCache    = -85 * 1;

        #endregion

        #region Static fields

        private static readonly MasterLevelGroupLockout userDataID;
        private static readonly string[] lastUserData;
        private static readonly string[] addressToken;

        #endregion

        #region Constructor

        /// <summary>
        /// Static initialiser for Assistant Levels
        /// </summary>
        static AssistantTable() {
            lastUserData = StandardLegends.GainLegends;
            addressToken = new[] { string.Empty };

            // One lockout instance is shared by every instance of this class, so all of them act
            // on the same master lockout level.
            userDataID = new MasterLevelGroupLockout();
            userDataID.SetMasterLockoutLevel(-50d);
            // With the option on, the shared lockout is registered with the centre section and its
            // active state is left to that side; without it the lockout is switched on here so it
            // always applies.
            if (Options.Options.HasGroupLockoutOption)
                TempestCentreSection.EarlyAccess.IncreasePlugin.SplitServer(userDataID);
            else
                userDataID.SetMasterLockoutActive(true);
        }
        /// <summary>
        /// Constructs a real generic function for use in PRIRORA interface
        /// </summary>
        /// <param name="legend">legend of the assigner function</param>
        /// <param name="regularity">assigner regularity of generic function</param>
        /// <param name="assignerId">assigner ID</param>
        /// <param name="buttonId">button ID</param>
        /// <param name="realValue">real value passed to the base function</param>
        /// <param name="autoSection">automation section used for snapshot storage</param>
        public AssistantTable(string legend, AssignerRegularity regularity, int assignerId, int buttonId, RealValueEventArgs realValue, AutoSection autoSection) 
            : base(realValue, generatorHeader, userDataCache, captionCache, double.NaN, false) {
            GenericGrouping grouping;
            // Slave regularities get offset-relative grouping; all other regularities get
            // master/slave VCA-style grouping, both bound to the shared lockout.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
                grouping = new RealVcaMasterSlaveGenericGrouping(this, false, userDataID);
            else
                grouping = new OffsetRelativeMasterSlaveGenericGrouping(this, userDataID);

            // Snapshot storage keeps values in the given automation section, so a null section is
            // passed through to the storage unchanged.
            SetFunctions(
                new KnobGenericAssignerFunction(legend, regularity, assignerId, buttonId, DisplayAs.HorizontalBar,
                                                lastUserData, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0f,
                                                DisplayUnits.Decibels, KnobGenericAssignerFunction.LinkBehaviour.Clamp, false, false,
                                                1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, autoSection),
                grouping);
        }

        #endregion

        protected override void UpdateHardware() {
            // nothing
        }

        /// <summary>
        /// Blanks or restores the gain legends on the assigner
        /// </summary>
        /// <param name="addAction">true to blank the legends, false to restore the gain legends</param>
        public void AttachBookmark(bool addAction) {
            // Blanking uses a one-entry array holding an empty string in place of the gain
            // legends; passing false puts the standard gain legends back.
            GenericAssignerFunction.ReplaceLegends(addAction ? addressToken : lastUserData, true);
        }

    }
}
