/*
 * Copies the settings of one path onto other paths by taking a single partial snapshot of the
 * source, limited to the given automation sections, then reconnecting it to each destination in
 * turn and firing it through the cue manager. Because the snapshot is taken once, before the loop,
 * every destination receives the source state as it stood when the call began.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Collections;

namespace PRIRORA.AudioServer.Automation
{
    public class PathCopier : IPathCopier
    {
        public void CopyTo(Path source, IEnumerable<Path> dests, IReadOnlyCollection<AutoSection> autoSections)
        {
            var sourceSnapshot = SnapshotManager.Instance.TakeNewPartialSnapshot(source.Regularity, source.Regular, autoSections.ToArray());

            foreach (var dest in dests)
            {
                // Null destinations are skipped without any trace.
                if (dest == null) continue;

                if (dest.Regularity == source.Regularity)
                {
                    sourceSnapshot.AllReconnectToThis(dest.Regular, dest.Regularity, true);
                }
                else
                {
                    sourceSnapshot.AllReconnectToThis(dest.Regular, dest.Regularity, false);
                }

                // The same snapshot object is reconnected on each pass, so it must be fired here,
                // before the next destination reconnects it.
                CueManager.TheCueManager.FirePartialSnapshot(sourceSnapshot, null);
            }
        }
    }
}
