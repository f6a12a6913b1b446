/*
 * Boolean switch function that, on each hardware update, asks its SymbolCollection to resolve its
 * selection, and that can be blocked so every requested value is forced to false. Instances whose
 * regularity is not master are gathered in a static list. Once the centre section is fully
 * created, a static handler subscribes to the tone output slot reporter, and each change in output
 * slot validity makes every gathered instance call DeleteReference on its collection. Until that
 * subscription exists, RemoveLine answers with the silence route.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using UiFunctionAssignerFunction = PRIRORA.GenericFunctionLib.GenericAssignerFunction;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;

namespace AudioServer {
    internal class ActionScope
        : PRIRORA.GenericFunctionLib.BoolGenericFunction {
        /// <summary>
        /// Shared initial value handed to the base, so every instance starts false.
        /// </summary>
        private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;
        private readonly SymbolCollection fontHeaderAndreasonCount;
        /// <summary>
        /// Set once by DisposeControl and null until the centre section is fully created;
        /// RemoveLine checks for that null.
        /// </summary>
        private static ToneOutputSlotReporter nameAvailableAndreasonCount;
        /// <summary>
        /// True while the function is blocked; RestrictValue then returns false and the assigner
        /// function is marked invalid.
        /// </summary>
        private bool currentWindowAndreasonCount;

        #region Static and Constants
        /// <summary>
        /// Only non-master instances are added here, from the constructor, and UpdatePage walks
        /// this list on each slot validity change.
        /// </summary>
        private static readonly List<ActionScope> childSessionAndreasonCount = new List<ActionScope>();

        /// <summary>
        /// Runs once for the type, before the first instance or static member is used, so the
        /// reporter hookup is registered only once however many instances exist.
        /// </summary>
        static ActionScope() {
            TempestCentreSection.CallWhenCentreSectionFullyCreated(DisposeControl);
        }
        #endregion

        #region Constructors and Destructors
        public ActionScope(string nameToken,
                                       AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
                                       SymbolCollection activeNames, string[] colorEnabled = null)
            : base(logEnabled, false) {
            // Legends default to the standard tone legends when none are given; there is no
            // storage, and grouping is relative master/slave.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                                                colorEnabled ?? StandardLegends.ToneLegends, this),
                    new NoGenericStorage(this),
                    new BoolRelativeMasterSlaveGenericGrouping(this));
            fontHeaderAndreasonCount = activeNames;
            // Master-regularity instances stay out of the static list, so slot validity changes
            // never reach their collections.
            if (!AssignerRegularityHelper.IsMasterRegularity(reasonCount)) {
                childSessionAndreasonCount.Add(this);
            }
        }
        #endregion

        #region Event Handlers
        private static void DisposeControl(object nameToken, EventArgs reasonCount) {
            nameAvailableAndreasonCount = TempestCentreSection.TheCentreSection.ToneOutputSlotReporter;
            nameAvailableAndreasonCount.OutputSlotsValidChanged += UpdatePage;
        }

        private static void UpdatePage(object nameToken, EventArgs reasonCount) {
            foreach (ActionScope scope in childSessionAndreasonCount) {
                scope.fontHeaderAndreasonCount.DeleteReference();
            }
        }
        #endregion

        #region Overrides of BoolGenericFunction
        protected override void UpdateHardware() {
            fontHeaderAndreasonCount.ResolveSelection();
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Maps a component to its output slot through the reporter; before the centre section is
        /// fully created it returns FixedRoutes.SILENCE instead.
        /// </summary>
        public int RemoveLine(FormatComponent nameToken) {
            if (nameAvailableAndreasonCount == null) {
                return FixedRoutes.SILENCE;
            }

            return nameAvailableAndreasonCount.GetOutputSlot(nameToken);
        }
        #endregion

        #region Overrides of BoolGenericFunction
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal) {
            if (!currentWindowAndreasonCount) {
                return requestedVal;
            }

            return BoolValueEventArgs.False;
        }
        #endregion

        /// <summary>
        /// Blocks the function on true and unblocks it on false, and a repeated call with the
        /// current value does nothing. On a change, validity is set to the opposite of the flag, so
        /// blocking makes the assigner invalid; the cast requires the assigner set in the
        /// constructor to be a DisableableAssignerFunction.
        /// </summary>
        internal void FormatView(bool nameToken) {
            if (currentWindowAndreasonCount != nameToken) {
                currentWindowAndreasonCount = nameToken;
                RefreshOutputs();
                ((DisableableAssignerFunction) GenericAssignerFunction).SetValidity(!nameToken);
            }
        }
    }
}
