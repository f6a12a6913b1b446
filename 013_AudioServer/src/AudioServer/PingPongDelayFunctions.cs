/*
 * Defines three of the controls DirectoryManager creates: a feedback knob, a width knob and a
 * two-state flip switch. Each class passes a static value object and its limits to its base, then
 * wires an assigner, a storage and a grouping object through SetFunctions, giving the storage the
 * manager's AutoSection. When the base calls UpdateHardware, each class logs its current value and
 * calls one DirectoryManager method. That method reads the control back and writes the scaled
 * value to the processor.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;



namespace AudioServer {
    #region Feedback

    /// <summary>
    /// Feedback knob limited to -90 and 90 and displayed as a percent; its hardware update drives
    /// DirectoryManager.IncreaseProcess.
    /// </summary>
    internal class CommandContext : RealGenericFunction {
        private readonly DirectoryManager valuesToken;

        /// <summary>
        /// Only nameToken through activeKeywords go to the assigner; activeNames is kept for the
        /// callback and also supplies the AutoSection for the storage object.
        /// </summary>
        public CommandContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DirectoryManager activeNames)
            : base(optionsToken,
                   -90, 90, double.NaN, double.NaN, false) {

            this.valuesToken = activeNames;

            this.SetFunctions( new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsPercent,StandardLegends.FeedbackLegends, this), 
                              (GenericStorage) new OffsetRealSnapshotStorageGenericStorage( this, activeNames.AutoSection, default(bool?)), 
                             (GenericGrouping) new OffsetRelativeMasterSlaveGenericGrouping( this));
             
        }

        #region Definitions
                   
        /// <summary>
        /// Static, so one value object serves every instance; static initialization finishes before
        /// any instance constructor runs, which lets the base call use it even though it is
        /// declared after the constructor.
        /// </summary>
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(0);

        #endregion

        #region Node

        private void DeployAssistant() {	                       
        }

        #endregion

        #region Hardware            

        /// <summary>
        /// The manager is called with no argument and reads CurrentRealValue again itself, so the
        /// value logged here and the value it writes come from the same property.
        /// </summary>
        protected override void UpdateHardware() {

            DirectoryManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PingPongDelayFeedbackFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue.RealValue);

            this.valuesToken.IncreaseProcess();
        }

        #endregion
    }

    #endregion


    #region Width

    /// <summary>
    /// Width knob limited to 0 and 100, shown as a percent with the width legends; its update goes
    /// to DirectoryManager.SearchRegistry.
    /// </summary>
    internal class PluginScope : RealGenericFunction {
        private readonly DirectoryManager valuesToken;

        public PluginScope(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DirectoryManager activeNames)
            : base(optionsToken,
                   0, 100, double.NaN, double.NaN, false) {

            this.valuesToken = activeNames;


            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsPercent, StandardLegends.FxWidthLegends,this), 
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)), 
                              new OffsetRelativeMasterSlaveGenericGrouping(this));
            

        }

        #region Definitions

        /// <summary>
        /// Value object of 100, the upper limit of this control's range, shared by every instance.
        /// </summary>
        private static RealValueEventArgs optionsToken = new RealValueEventArgs(100);

        #endregion

        #region Node

        private void DeployAssistant() {                     
        }
       

        #endregion

        #region Hardware            

        protected override void UpdateHardware() {
            DirectoryManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PingPongDelayWidthFunction: Update Hardware called with value {0}",
                                this.CurrentRealValue.RealValue);


            this.valuesToken.SearchRegistry();
        }

        #endregion
    }

    #endregion

    #region LRFlip

    /// <summary>
    /// Two-state switch for the L/R flip; it uses plain snapshot storage and link-to-master
    /// grouping rather than the offset variants the knobs use.
    /// </summary>
    internal class DockingPaneTable : BoolGenericFunction {
        private readonly DirectoryManager valuesToken;

        public DockingPaneTable(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DirectoryManager activeNames)
                    : base(optionsToken,
                           false) {
            this.valuesToken = activeNames;
                     
            // The switch assigner takes its two labels from the static nextUri array.
            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                              new SnapshotStorageGenericStorage(this, activeNames.AutoSection, default(bool?)), 
                              new LinkToMasterSlaveGenericGrouping(this));
            
        }

        private static string[] nextUri = new [] {"Flip", "L/R Flip"};

        #region Definitions

        private static BoolValueEventArgs optionsToken = BoolValueEventArgs.False;

        #endregion

        #region Node

        private void DeployAssistant() {
        }

        #endregion

        #region Hardware            

        /// <summary>
        /// Logs the whole CurrentBoolValue object rather than its BoolValue, then lets ToggleDisk
        /// copy the state to the processor.
        /// </summary>
        protected override void UpdateHardware()
        {
            DirectoryManager.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                "PingPongDelayLRFlipFunction: Update Hardware called with value {0}",
                                this.CurrentBoolValue);

            this.valuesToken.ToggleDisk();
        }

        #endregion
    }

    #endregion
}
