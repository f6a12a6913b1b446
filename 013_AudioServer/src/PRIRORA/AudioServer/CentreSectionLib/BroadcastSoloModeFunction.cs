/*
 * Holds the broadcast solo mode on/off state as a showfile-stored switch with no grouping and a
 * default of off. UpdateHardware is overridden to raise BroadcastSoloModeChanged with the current
 * value instead of touching hardware. Listeners do the actual work.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.CentreSectionLib
{
    /// <summary>
    /// Switch function for the broadcast solo mode, stored in the showfile.
    /// </summary>
    public class BroadcastSoloModeFunction : BoolGenericFunction
    {
        #region Constructors

        public BroadcastSoloModeFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(m_defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(
                name, regularity, regular, index, new[] { "Bcst", "Broadcast Solo Mode" }, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Solo),
                         new NoGenericGrouping(this));
        }

        #endregion // Constructors

        #region Fixed Contents

        /// <summary>
        /// Shared default of off, passed to the base as the switch's initial value.
        /// </summary>
        private static readonly BoolValueEventArgs m_defaultValue = BoolValueEventArgs.False;

        #endregion // Fixed Contents

        #region Events

        public event EventHandler BroadcastSoloModeChanged;

        private void RaiseBroadcastSoloModeChanged()
        {
            // The event is a plain EventHandler, so subscribers must cast the EventArgs to
            // BroadcastSoloModeChangedEventArgs to read the flag. With no subscribers, nothing
            // happens.
            BroadcastSoloModeChanged?.Invoke(this, new BroadcastSoloModeChangedEventArgs { InBroadcastSoloMode = CurrentBoolValue.BoolValue });
        }

        #endregion // Events

        #region Controls

        protected override void UpdateHardware()
        {
            RaiseBroadcastSoloModeChanged();
        }

        #endregion // Controls

        #region Event Args

        public class BroadcastSoloModeChangedEventArgs : EventArgs
        {
            public bool InBroadcastSoloMode { get; set; }
        }

        #endregion // Event Args
    }
}
