/*
 * Drives the monitor section from per-transmission-mode settings. The base is given a factory that
 * builds one DirectoryCollection per mode, and the constructor subscribes to the value-changed
 * events of five functions in each of them. Each handler then reads its values from
 * CurrentSettings, the block for the current mode, rather than from the sender, and pushes them to
 * the monitor section taken from the provider. Settings blocks of any other type are logged as
 * errors and get no handlers.
 */
using System;
using System.Diagnostics;

using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Transmission mode settings that drive the monitor section.
    /// </summary>
    internal class BookmarkCollection : OutlineTree
    {
        private readonly VectorType monitorSection;

        public BookmarkCollection(AssignerRegularity assignerGroup, int xPosition, BookmarkProvider provider) : base(assignerGroup, xPosition, (mode, group, x) => new DirectoryCollection(mode, group, x, AutoSection.Section1))
        {
            monitorSection = provider.DeleteNetwork;

            foreach (AspectInvoker settings in SettingSwitcher.FreeCondition)
            {
                if (settings is DirectoryCollection actions)
                {
                    Subscribe(actions);
                } else
                {
                    nodeLength.TraceEvent(TraceEventType.Error, 0, string.Format("MonitorSectionTransmissionModeActions contains block {0} of invalid type.", settings));
                }
            }
        }

        #region Private Abstract Programmer Configuration

        private DirectoryCollection CurrentSettings
        {
            get
            {
                return PrintCommand as DirectoryCollection;
            }
        }

        private void Subscribe(DirectoryCollection actions)
        {
            actions.MonitorSectionSourceInhibitFunction.previousId += OnSourceInhibitChanged;

            actions.MonitorSectionApplyDefaultSourceFunction.previousId += OnApplyDefaultSourceChanged;

            actions.MonitorSectionDefaultSourceFunction.previousId += OnDefaultSourceChanged;

            actions.MonitorSectionCutFunction.previousId += OnCutChanged;
            actions.MonitorSectionDimFunction.previousId += OnDimChanged;
        }

        private void OnSourceInhibitChanged(object sender, EventArgs e)
        {
            // The inhibit value is passed straight to the monitor section on every change, whether
            // it turned on or off.
            var inhibit = CurrentSettings.MonitorSectionSourceInhibitFunction.ClearControl;
            monitorSection.CleanSolution(inhibit);
        }

        private void OnApplyDefaultSourceChanged(object sender, EventArgs e)
        {
            // The default source is only applied while the apply flag reads true; turning the flag
            // off sends nothing to the monitor section.
            if (CurrentSettings.MonitorSectionApplyDefaultSourceFunction.ClearControl)
            {
                monitorSection.OrderBookmark(CurrentSettings.MonitorSectionDefaultSourceFunction.CleanSolution);
            }
        }

        private void OnDefaultSourceChanged(object sender, EventArgs e)
        {
        }

        private void OnCutChanged(object sender, EventArgs e)
        {
            var cut = CurrentSettings.MonitorSectionCutFunction.ClearControl;
            // The flag and two monitor-section actions go to cutState, which keeps the cut state
            // between calls; dim uses its own instance, so the two never share state.
            cutState.FindStore(cut, monitorSection.RemoveAssembly, monitorSection.HideDrive);
        }

        private void OnDimChanged(object sender, EventArgs e)
        {
            var dim = CurrentSettings.MonitorSectionDimFunction.ClearControl;
            dimState.FindStore(dim, monitorSection.PublishSymbol, monitorSection.UpdateActivator);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both instances exist before any
        /// handler is subscribed.
        /// </summary>
        private readonly ContextHelper cutState = new ContextHelper();
        private readonly ContextHelper dimState = new ContextHelper();

        #endregion
    }
}
