/*
 * Holds a master and a standalone sync-source setting plus an array of excluded video formats. One
 * handler keeps the two sync sources different, and a predicate rejects any rate in the excluded
 * array.
 */
using System;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer
{
    internal class StubAttribute
    {
        public static readonly SeverityTraceSource managerCollection = new SeverityTraceSource("ServerSettings");

        private readonly VideoFormat[] _excludedRates;
        private readonly ProcessContext _masterSetting;
        private readonly ProcessContext _standaloneSetting;

        private void DisconnectBitmap(object sender, EventArgs e)
        {
            SyncSource masterSyncSource = _masterSetting.CurrentEnumValue.EnumValue;
            SyncSource standaloneSyncSource = _standaloneSetting.CurrentEnumValue.EnumValue;

            // Keep the standalone source different from the master source
            if(masterSyncSource==standaloneSyncSource)
            {
                // On a match, standalone moves to Internal if master is BNC and to BNC otherwise,
                // so both BNC gives Internal and both Internal gives BNC.
                if(masterSyncSource==SyncSource.BNC)
                    _standaloneSetting.SetValue(new EnumValueEventArgs<SyncSource>(SyncSource.Internal), false);
                else
                    _standaloneSetting.SetValue(new EnumValueEventArgs<SyncSource>(SyncSource.BNC), false);
            }
        }

        private bool DisposeFunction(VideoFormat rate)
        {
            return !_excludedRates.Contains(rate);
        }
    }
}
