/*
 * Keeps two sync-source settings from holding the same value, and tests video formats against a
 * supported list.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;

namespace AudioServer
{
    class AddinToken
    {
        public static readonly SeverityTraceSource parentPath = new SeverityTraceSource("ServerSettings");

        private readonly VideoFormat[] videoFormats;

        private readonly ServerDesigner syncSource;

        private readonly ServerDesigner otherSyncSource;

        private void OnSyncSourceChanged(object sender, EventArgs e)
        {
            var f = this.syncSource.CurrentEnumValue.EnumValue;
            var f2 = this.otherSyncSource.CurrentEnumValue.EnumValue;
            // When both sources match, only the other one moves: if both are Internal it becomes
            // Word, and if both are Word it becomes Internal.
            if (f == f2)
            {
                if (f == SyncSource.Internal)
                {
                    this.otherSyncSource.SetValue(new EnumValueEventArgs<SyncSource>(SyncSource.Word));
                    return;
                }
                this.otherSyncSource.SetValue(new EnumValueEventArgs<SyncSource>(SyncSource.Internal));
            }
        }
        private bool IsUnsupportedFormat(VideoFormat format)
        {
            // True when the format is absent from videoFormats.
            return Array.IndexOf<VideoFormat>(this.videoFormats, format) == -1;
        }
    }
}
