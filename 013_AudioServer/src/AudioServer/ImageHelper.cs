/*
 * A GroupService that, after the base class collates its prepare data, copies that data into a
 * LineEventArgs history slot when both the history and the slot index are set.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ImageHelper : GroupService
    {
        private readonly LineEventArgs _history;
        private readonly int? _historyIndex;

        protected sealed override void CollatePrepareData()
        {
            base.CollatePrepareData();
            if (_history != null && _historyIndex != null)
            {
                // The cast yields null for any other prepare-data type, and ClearView then stores
                // an empty source.
                _history.ClearView(_historyIndex.Value, PrepareData as MeterPrepareEventArgs);
            }
        }
    }
}
