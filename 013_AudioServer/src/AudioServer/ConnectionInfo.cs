/*
 * Holds two sync source settings, a priority one and an enabled one, each choosing between Word
 * and Internal, and stops them holding the same value. They are created with Word and Internal
 * respectively and share one change handler. When either changes so that both match, the handler
 * moves only the enabled setting to the other source, so the priority choice wins every clash.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class ConnectionInfo
    {
        private readonly VideoFormat[] excludedFormats;
        private const SyncSource FirstSyncSource = SyncSource.Word;
        private const SyncSource SecondSyncSource = SyncSource.Internal;
        /// <summary>
        /// The clash handler relies on there being exactly these two choices, so adding a third
        /// source would need a new resolution rule there.
        /// </summary>
        private static readonly SyncSource[] SyncSources = {FirstSyncSource, SecondSyncSource};
        private static readonly List<SyncSource> SyncSourceList = new List<SyncSource>(SyncSources);
        
        private readonly ServerList prioritySource;
        private readonly ServerList enabledSource;

        public static readonly SeverityTraceSource keywords =
            new SeverityTraceSource("ServerSettings");

        #region Public

        public ConnectionInfo()
        {
            this.prioritySource = new ServerList("PrioritySyncSource", SyncSources, FirstSyncSource);
            this.enabledSource = new ServerList("EnabledSyncSource", SyncSources, SecondSyncSource);
            // If the handler's own SetValue on the enabled setting raises this event again, the
            // two values then differ and the handler does nothing more.
            this.prioritySource.EnumValueChanged += this.OnSyncSourceChanged;
            this.enabledSource.EnumValueChanged += this.OnSyncSourceChanged;
        }

        /// <summary>
        /// When the priority and the enabled sync source are equal, switches the enabled
        /// sync source to the other one.
        /// </summary>
        private void OnSyncSourceChanged(object sender, System.EventArgs e)
        {
            var currentPriorityEnumValue = this.prioritySource.CurrentEnumValue.EnumValue;
            var currentEnabledEnumValue = this.enabledSource.CurrentEnumValue.EnumValue;
            if (currentPriorityEnumValue == currentEnabledEnumValue)
            {
                // With two sources, a clash is resolved by taking the other one.
                // Internal gives Word, and any other value gives
                // Internal.
                if (currentPriorityEnumValue == SyncSource.Internal)
                {
                    this.enabledSource.SetValue(
                        EnumValueEventArgs<SyncSource>.GetEnumValueEventArgs(SyncSource.Word),
                        false, FunctionNewValueOrigin.Unknown);
                    return;
                }

                // Example: priority set to Word while enabled is also Word moves enabled to
                // Internal; priority set to Internal while enabled is Internal takes the branch
                // above and moves enabled to Word.
                this.enabledSource.SetValue(
                    EnumValueEventArgs<SyncSource>.GetEnumValueEventArgs(SyncSource.Internal),
                    false, FunctionNewValueOrigin.Unknown);
            }
        }

        private bool IsFormatAllowed(VideoFormat format)
        {
            return !this.excludedFormats.Contains(format);
        }
        #endregion

    }
}
