/*
 * Counts the distinct streams in use against a maximum path count and publishes both numbers as
 * per-console read-only functions. DeleteStub admits a batch of streams all or nothing,
 * ClosePartition releases them, and ChangeVector reports the spare capacity. syncLock guards the
 * stream set, while the count is sent to the displays after the lock is released.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    /// <summary>
    /// Keeps count of the streams in use against a maximum number of paths, and reports both to the displays.
    /// </summary>
    internal class MenuItemToken : MenuItemProvider
    {
        private int maxPaths;
        private readonly ReadonlyIntAssignerFunction maxPathsFunction;
        private readonly ReadonlyIntAssignerFunction numPathsFunction;

        private readonly HashSet<EditorStream> usedStreams = new HashSet<EditorStream>();
        private readonly Object syncLock = new object();

        public MenuItemToken(int maxPaths, string namePrefix)
        {
            this.maxPaths = maxPaths;     //MaxPaths

            maxPathsFunction = new ReadonlyIntAssignerFunction(namePrefix + "MaxPaths", AssignerRegularity.PerConsole, 0, 0, maxPaths);
            // Starts at 0 because no streams are held yet.
            numPathsFunction = new ReadonlyIntAssignerFunction(namePrefix + "NumPaths", AssignerRegularity.PerConsole, 0, 0, 0);            
        }

        /// <summary>
        /// Displays are updated only when the value actually changes. Lowering the maximum does not
        /// release any streams, so ChangeVector can go negative: with 10 streams used and a new
        /// maximum of 8 it returns -2.
        /// </summary>
        public void ClearView(int newMax)
        {
            if (newMax != maxPaths)
            {
                maxPaths = newMax;
                SendMaxPaths();
            }
        }

        private void SendNumPaths()
        {
            numPathsFunction.SendToDisplays(new IntValueEventArgs(usedStreams.Count));
        }

        private void SendMaxPaths()
        {
            maxPathsFunction.SendToDisplays(new IntValueEventArgs(maxPaths));
        }

        public int ChangeVector()
        {
            int rtn;
            lock (syncLock)
            {
                rtn = maxPaths - usedStreams.Count;
            }
            return rtn;
        }

        public bool DeleteStub(List<EditorStream> streams)
        {
            bool rtn = false;
            lock (syncLock)
            {
                // The test adds the batch size to the current count, so a batch that repeats
                // streams already held is still counted in full. With a maximum of 4 and {a,b,c}
                // in use, the batch [a,d] gives 2 + 3 = 5 and is refused.
                if (streams.Count + usedStreams.Count <= maxPaths)
                {
                    usedStreams.UnionWith(streams);
                    rtn = true;
                }
            }
            // The count is sent even when the batch was refused.
            SendNumPaths();
            return rtn;
        }

        public void ClosePartition(List<EditorStream> streams)
        {
            lock (syncLock)
            {
                streams.ForEach(RemoveStream);
            }
            SendNumPaths();
        }

        private void RemoveStream(EditorStream stream)
        {
            // HashSet.Remove returns false for an absent stream, so releasing a stream that was
            // never added does nothing.
            usedStreams.Remove(stream);            // Quiet remove in case its not there...
        }
    }
}
