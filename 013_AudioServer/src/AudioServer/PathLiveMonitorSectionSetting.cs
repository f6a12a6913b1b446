/*
 * Connects a monitor section's PathLive actions to the monitor section itself. ToolbarManager
 * gives its base class a factory that creates ActionFactory blocks and subscribes to the five
 * functions of each block. On any change, it reads the value from the currently active block
 * rather than from the sender. Source inhibit and default source are forwarded directly. Cut and
 * dim go through PackageAttribute, so turning PathLive off restores the state the section had
 * before.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ToolbarManager : TransmissionModeSettingsHandler
    {
        private readonly BitmapInfo monitorSection;
        private readonly PackageAttribute cutState = new PackageAttribute();
        private readonly PackageAttribute dimState = new PackageAttribute();

        /// <summary>
        /// Constructor
        /// </summary>
        public ToolbarManager(AssignerRegularity regularity, int regularityInstance, NetworkToken monitorSectionToken)
            :base(regularity, regularityInstance, (mode, blockRegularity, blockInstance) => new ActionFactory(mode, blockRegularity, blockInstance))
        {
            this.monitorSection = monitorSectionToken.ListMemory;

            // grab children
            foreach (ComponentDesigner child in SettingSwitcher.SettingsBlocks)
            {
                // Blocks of another type are logged and left unlinked, so their changes reach no
                // handler.
                ActionFactory processedChild = child as ActionFactory;
                if (processedChild != null)
                    LinkBlock(processedChild);
                else
                    TraceLog.TraceEvent(TraceEventType.Error, 0,
                                "MonitorSectionTransmissionModeActions contains block {0} of invalid type.", child);
            }
        }

        /// <summary>
        /// Null when the current block is not an ActionFactory, in which case every handler below
        /// throws.
        /// </summary>
        private ActionFactory ActiveBlock => CurrentSettingsBlock as ActionFactory;

        #region Event handlers

        private void LinkBlock(ActionFactory block)
        {
            block.MonitorSectionSourceInhibitFunction.containerInstance += OnSourceInhibitChanged;
            block.MonitorSectionApplyDefaultSourceFunction.containerInstance += OnApplyDefaultSourceChanged;
            block.MonitorSectionDefaultSourceFunction.containerInstance += OnDefaultSourceChanged;
            block.MonitorSectionCutFunction.containerInstance += OnCutChanged;
            block.MonitorSectionDimFunction.containerInstance += OnDimChanged;
        }

        private void OnSourceInhibitChanged(object sender, System.EventArgs e)
        {
            bool pathLiveInhibit = ActiveBlock.MonitorSectionSourceInhibitFunction.DeployForm;
            monitorSection.ToggleLine(pathLiveInhibit);
        }

        private void OnApplyDefaultSourceChanged(object sender, System.EventArgs e)
        {
            // The default source is pushed only while apply is true; turning apply off changes
            // nothing.
            if (ActiveBlock.MonitorSectionApplyDefaultSourceFunction.DeployForm)
                monitorSection.ShowRegistry(ActiveBlock.MonitorSectionDefaultSourceFunction.ChangeTextFile);
        }

        private void OnDefaultSourceChanged(object sender, System.EventArgs e)
        {
        }

        private void OnCutChanged(object sender, System.EventArgs e)
        {
            bool pathLiveCut = ActiveBlock.MonitorSectionCutFunction.DeployForm;
            cutState.AddCommand(pathLiveCut, monitorSection.DisconnectResource, monitorSection.CheckDialog);
        }

        private void OnDimChanged(object sender, System.EventArgs e)
        {
            bool pathLiveDim = ActiveBlock.MonitorSectionDimFunction.DeployForm;
            dimState.AddCommand(pathLiveDim, monitorSection.TestDrive, monitorSection.CleanProcess);
        }

        #endregion
    }

    /// <summary>
    /// Remembers a state across an enable and disable pair; a value in previousState means the
    /// override is active.
    /// </summary>
    class PackageAttribute
    {
        private bool? previousState;
        public PackageAttribute()
        {
        }

        public void AddCommand(bool enabled, System.Func<bool> getState, System.Action<bool> setState)
        {
            bool? thisValue = previousState;
            // Example: dim was off and PathLive dim turns on, so false is saved and dim is set
            // true; when it turns off, dim is set false again. Had dim already been on, true is
            // saved and dim stays on afterwards. A repeated enable, or a disable with nothing
            // saved, does nothing.
            if (enabled && !thisValue.HasValue)
            {
                previousState = getState();
                setState(true);
            }
            else if (!enabled && thisValue.HasValue)
            {
                if (!thisValue.Value)
                    setState(false);
                previousState = null;
            }
        }
    }
}
