namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class to allow managing of the number of processing blocks available to a project from server side.
    /// </summary>
    internal class ConfigLayout
    {
        /// <summary>
        /// Current max block count.
        /// </summary>
        private int maximumBlocks;

        /// <summary>
        /// A Max Blocks assigner function.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction maxBlocksFunction;

        /// <summary>
        /// A Num Blocks assigner function.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction numBlocksFunction;

        /// <summary>
        /// Data structure contains all used processing blocks.
        /// </summary>
        private readonly Dictionary<Path.ProcessingBlockType, HashSet<Path>> usedBlocks = new Dictionary<Path.ProcessingBlockType,HashSet<Path>>();

        /// <summary>
        /// A sync lock.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLayout"/> class.
        /// </summary>
        /// <param name="maximumProcessingBlocks">
        /// The maximum number of blocks.
        /// </param>
        /// <param name="rootName">
        /// Root for assigner functions.
        /// </param>
        /// <param name="colour">
        /// Colour to put assigner functions in.
        /// </param>
        public ConfigLayout(int maximumProcessingBlocks, string rootName, LedColourType colour = LedColourType.NotSet)
        {
            this.maximumBlocks = maximumProcessingBlocks;
            this.maxBlocksFunction = new ReadonlyIntAssignerFunction(rootName + "MaxBlocks", AssignerRegularity.PerConsole, 0, 0, maximumProcessingBlocks, colour);
            // The max display is sent before the num function exists; UpdateMaxBlocksDisplay only
            // touches maxBlocksFunction, so this order is fine.
            this.UpdateMaxBlocksDisplay();
            this.numBlocksFunction = new ReadonlyIntAssignerFunction(rootName + "NumBlocks", AssignerRegularity.PerConsole, 0, 0, 0, colour);
        }

        /// <summary>
        /// Event to allow notification of changed data.
        /// </summary>
        public event EventHandler AvailableUpdated;

        /// <summary>
        /// Invoke the available updated event.
        /// </summary>
        private void OnAvailableUpdated()
        {
            EventHandler handler = this.AvailableUpdated;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// How many processing blocks are we using.
        /// </summary>
        /// <returns>Count of processing blocks.</returns>
        private int GetUsedBlockCount()
        {
            // The lock is re-entrant, so calling this from inside the other locked methods does
            // not deadlock.
            lock (this.syncLock)
            {
                // Blocks are counted across every type, so all types share the one maximum.
                return this.usedBlocks.Select(x => x.Value.Count).Sum();
            }
        }

        /// <summary>
        /// Set processing blocks available to triggered by assigner functions.
        /// </summary>
        /// <param name="maxBlocks">The count of processing blocks.</param>
        public void DeployCommand(int maxBlocks)
        {
            // An unchanged maximum sends no event, which avoids validity work on every listener.
            if (maxBlocks != this.maximumBlocks)
            {
                this.maximumBlocks = maxBlocks;
                this.UpdateMaxBlocksDisplay();
                this.OnAvailableUpdated();
            }
        }

        /// <summary>
        /// Trigger a display value on the Num Blocks assigner function.
        /// </summary>
        private void UpdateNumBlocksDisplay()
        {
            this.numBlocksFunction.SendToDisplays(new IntValueEventArgs(this.GetUsedBlockCount()));
        }

        /// <summary>
        /// Trigger a display value on the Max blocks assigner function.
        /// </summary>
        private void UpdateMaxBlocksDisplay()
        {
            // int.MaxValue stands for unlimited, and the max display is then marked Ignored rather
            // than showing that number.
            this.maxBlocksFunction.SetOutputValidity(this.maximumBlocks == int.MaxValue ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
            this.maxBlocksFunction.SendToDisplays(new IntValueEventArgs(this.maximumBlocks));
        }

        /// <summary>
        /// Check the number of available processing blocks.
        /// </summary>
        /// <returns>The number of processing blocks available.</returns>
        public int InsertEmulator()
        {
            int available;
            lock (this.syncLock)
            {
                // This can go negative if the maximum is lowered below the number already in use;
                // nothing already allocated is freed.
                available = this.maximumBlocks - this.GetUsedBlockCount();
            }

            return available;
        }

        /// <summary>
        /// Add a processing block to the collection but only if there is space (i.e. less than Max).
        /// </summary>
        /// <param name="path">The path of the block instance.</param>
        /// <param name="type">The type of processing block.</param>
        /// <returns>Assigned (or not).</returns>
        public bool CopyCondition(Path path, Path.ProcessingBlockType type)
        {
            bool retVal;
            lock (this.syncLock)
            {
                if(this.GetUsedBlockCount() < this.maximumBlocks)
                {
                    if (!this.usedBlocks.ContainsKey(type))
                    {
                        this.usedBlocks.Add(type, new HashSet<Path>());
                    }

                    // The HashSet makes a second add of the same path a no-op, yet it still
                    // returns true and counts as only one block.
                    this.usedBlocks[type].Add(path);
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }

            // The display and the event are sent outside the lock, even when allocation failed, so
            // listeners work things out again in any case.
            this.UpdateNumBlocksDisplay();
            this.OnAvailableUpdated();

            return retVal;
        }

        /// <summary>
        /// Remove a processing block from the collection.
        /// </summary>
        /// <param name="processingBlock">The path of the block instance.</param>
        /// <param name="type">The type of processing block.</param>
        public void IncreaseProject(Path processingBlock, Path.ProcessingBlockType type)
        {
            lock (this.syncLock)
            {
                HashSet<Path> paths;
                if (this.usedBlocks.TryGetValue(type, out paths))
                {
                    // Removing a path that is not in the set, or a type that was never used, does
                    // nothing, but listeners are still told.
                    paths.Remove(processingBlock);
                }
            }

            this.UpdateNumBlocksDisplay();
            this.OnAvailableUpdated();
        }
    }
}
