/*
 * Keeps one process-wide map from master paths to their direct slave paths and applies fader
 * grouping between each linked pair. Linking a slave through DisposeServer first walks the map to
 * refuse cycles and duplicates. UpdateGrouping then matches the two paths' processing blocks and
 * function lists and sets their grouping master; RebuildToolbar undoes that and drops a master
 * once it has no slaves left. Every read or write of the map, and every grouping change, runs
 * under syncRoot, and the query methods hand back new lists. Console commands registered in the
 * constructor resolve channel numbers to paths and call these same methods.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    class DeploymentSettings : Singleton<DeploymentSettings>
    {
        /// <summary>
        /// Traces refused links, unknown unlinks and function-list length mismatches.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("FaderGroupManager");

        /// <summary>
        /// Block types grouped directly, master block to slave block of the same type. A type is
        /// used only when both paths have a block of it.
        /// </summary>
        private static readonly Path.ProcessingBlockType[] GroupedBlockTypes = new[] { Path.ProcessingBlockType.ProcessingOrderBlock, Path.ProcessingBlockType.FaderBlock, Path.ProcessingBlockType.FaderBlock2 };

        /// <summary>
        /// Chosen once, when the type is first loaded. With bus send gain grouping enabled, a
        /// master BusTrimBlock's functions drive a slave BusTrimBlock or SimpleBusTrimBlock.
        /// Otherwise the array is empty and no function grouping happens at all.
        /// </summary>
        private static readonly BlockTypePair[] GroupedFunctionBlockTypes = Options.Options.HasBusSendGainGrouping ? new[] { new BlockTypePair(Path.ProcessingBlockType.BusTrimBlock, Path.ProcessingBlockType.BusTrimBlock), new BlockTypePair(Path.ProcessingBlockType.BusTrimBlock, Path.ProcessingBlockType.SimpleBusTrimBlock) } : new BlockTypePair[0];

        /// <summary>
        /// Maps a master to its direct slaves; one path may be listed under several masters. A
        /// master key exists only while its list is non-empty, because DisposeServer creates a list
        /// just before adding to it and RebuildToolbar removes lists that become empty.
        /// </summary>
        private readonly Dictionary<Path, List<Path>> slavesByMaster = new Dictionary<Path, List<Path>>();

        /// <summary>
        /// Guards slavesByMaster and all grouping changes. UpdateGrouping locks again while
        /// DisposeServer or RebuildToolbar already holds the lock, which is allowed on the same
        /// thread.
        /// </summary>
        private readonly object syncRoot = new object();

        public DeploymentSettings()
        {
            // Every constructed instance adds the GROUPS commands to the shared interpreter.
            RegisterCommands();
        }

        /// <summary>
        /// Builds one pair for each type in GroupedBlockTypes where both paths have that block. For
        /// example, if only the master has FaderBlock2, the result holds at most two pairs.
        /// </summary>
        private List<BlockPair> GetGroupedBlocks(Path master, Path slave)
        {
            var blocks = new List<BlockPair>(GroupedBlockTypes.Length);
            foreach (var processingBlockType in GroupedBlockTypes)
            {
                var masterBlock = master.GetProcessingBlock(processingBlockType);
                var slaveBlock = slave.GetProcessingBlock(processingBlockType);
                if (masterBlock != null && slaveBlock != null)
                {
                    blocks.Add(new BlockPair(masterBlock, slaveBlock));
                }
            }
            return blocks;
        }

        /// <summary>
        /// Builds one provider pair for each BlockTypePair. A block that is missing, or that does
        /// not implement ActionStream, becomes null through the as-cast and is skipped.
        /// </summary>
        private List<FunctionProviderPair> GetGroupedFunctionProviders(Path master, Path slave)
        {
            var providers = new List<FunctionProviderPair>(GroupedBlockTypes.Length);
            foreach (var blockTypePair in GroupedFunctionBlockTypes)
            {
                var masterProvider = master.GetProcessingBlock(blockTypePair.MasterProcessingBlockType) as ActionStream;
                var slaveProvider = slave.GetProcessingBlock(blockTypePair.SlaveProcessingBlockType) as ActionStream;
                if (masterProvider != null && slaveProvider != null)
                {
                    providers.Add(new FunctionProviderPair(masterProvider, slaveProvider));
                }
            }
            return providers;
        }

        /// <summary>
        /// Walks the same matched block pairs and function pairs in both directions, so adding and
        /// removing a link touch exactly the same blocks and functions. The grouping is always
        /// changed on the slave side, with the master as the argument.
        /// </summary>
        private void UpdateGrouping(Path slave, Path master, GroupingAction action)
        {
            lock (syncRoot)
            {
                foreach (var blockPair in GetGroupedBlocks(master, slave))
                {
                    if (action == GroupingAction.Add)
                    {
                        blockPair.SlaveBlock.SetGroupingMaster(blockPair.MasterBlock, true, false);
                    }
                    else
                    {
                        blockPair.SlaveBlock.RemoveGroupingMaster(blockPair.MasterBlock, false);
                    }
                }
                foreach (var providerPair in GetGroupedFunctionProviders(master, slave))
                {
                    var masterFunctions = providerPair.MasterFunctionProvider.UncheckDialog;
                    var slaveFunctions = providerPair.SlaveFunctionProvider.UncheckDialog;
                    // Functions are matched only by position, so lists of different lengths are
                    // skipped whole instead of being partly paired.
                    if (masterFunctions.Count != slaveFunctions.Count)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Mismatched Function list for {0} and {1}. Ignoring groups.", providerPair.MasterFunctionProvider, providerPair.SlaveFunctionProvider);
                        continue;
                    }
                    for (var index = 0; index < masterFunctions.Count; index++)
                    {
                        var masterFunction = masterFunctions[index];
                        // A null slave slot, or a grouping that is not a
                        // MasterSlaveGenericGrouping, gives null, and that index is skipped.
                        var slaveGrouping = slaveFunctions[index] != null ? slaveFunctions[index].GenericGrouping as MasterSlaveGenericGrouping : null;
                        if (masterFunction != null && slaveGrouping != null)
                        {
                            if (action == GroupingAction.Add)
                            {
                                slaveGrouping.AddMaster(masterFunction, true, false);
                            }
                            else
                            {
                                slaveGrouping.RemoveMaster(masterFunction, false);
                            }
                        }
                    }
                }
            }
        }

        private void AddGrouping(Path slave, Path master)
        {
            UpdateGrouping(slave, master, GroupingAction.Add);
        }

        private void RemoveGrouping(Path slave, Path master)
        {
            UpdateGrouping(slave, master, GroupingAction.Remove);
        }

        /// <summary>
        /// Depth-first search: returns true when target equals from or lies anywhere below it. Each
        /// level appends its slave only after the recursive call succeeds, so chain fills from the
        /// deepest path upward. No visited set is kept, so the search relies on the map staying
        /// acyclic, which DisposeServer enforces.
        /// </summary>
        private bool IsReachable(Path from, Path target, List<Path> chain)
        {
            if (from == target)
            {
                return true;
            }
            List<Path> slaves;
            if (!slavesByMaster.TryGetValue(from, out slaves))
            {
                return false;
            }
            var found = false;
            foreach (var slave in slaves)
            {
                if (!IsReachable(slave, target, chain))
                {
                    continue;
                }
                chain.Add(slave);
                found = true;
                break;
            }
            return slaves.Contains(target) || found;
        }

        /// <summary>
        /// Makes master a grouping master of slave and returns false if the link is refused. It is
        /// refused when master is already reachable below slave, because the link would close a
        /// loop, or when the link already exists. Errors are traced only when logErrors is set.
        /// </summary>
        public bool DisposeServer(Path slave, Path master, bool logErrors = false)
        {
            lock (syncRoot)
            {
                // Starting chain with slave makes the traced loop begin and end with it. For
                // example, with A master of B and B master of C, DisposeServer(A, C) gives chain
                // [A, C, B] and traces "A => C => B => A", reading "=>" as "is slave of".
                var chain = new List<Path> { slave };
                List<Path> slaves;
                // This also returns true when slave equals master, so a path cannot be its own
                // master.
                if (IsReachable(slave, master, chain))
                {
                    if (logErrors)
                    {
                        var message = "Setting " + master + " as a Master of " + slave + " creates a circular reference ";
                        message = chain.Aggregate(message, (text, path) => text + path + " => ");
                        message += slave;
                        Log.TraceEvent(TraceEventType.Error, 0, message);
                    }
                    return false;
                }
                // The list is created only after the loop check, so a refused link leaves no empty
                // entry behind.
                if (!slavesByMaster.TryGetValue(master, out slaves))
                {
                    slaves = new List<Path>();
                    slavesByMaster.Add(master, slaves);
                }
                if (slaves.Contains(slave))
                {
                    if (logErrors)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Attempt to add {0} as slave of {1}, but it's already a slave.", slave, master);
                    }
                    return false;
                }
                // Grouping is applied before the slave is recorded, and both steps happen under
                // the same lock.
                AddGrouping(slave, master);
                slaves.Add(slave);
            }
            return true;
        }

        /// <summary>
        /// Undoes one link made by DisposeServer. It traces an error and changes nothing if that
        /// link is not recorded. Otherwise it removes the grouping, drops the slave, and deletes
        /// the master entry once its list is empty.
        /// </summary>
        public void RebuildToolbar(Path slave, Path master)
        {
            lock (syncRoot)
            {
                List<Path> slaves;
                if (!slavesByMaster.TryGetValue(master, out slaves))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Attempt to remove slave {0} but master {1} doesn't have any slaves.", slave, master);
                    return;
                }
                if (!slaves.Contains(slave))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Attempt to remove {0} as slave of {1}, but it isn't its slave.", slave, master);
                    return;
                }
                RemoveGrouping(slave, master);
                slaves.Remove(slave);
                if (slaves.Count == 0)
                {
                    slavesByMaster.Remove(master);
                }
            }
        }

        /// <summary>
        /// Scans every entry for lists that hold slave, so it returns direct masters only and not
        /// masters of masters. The result is a new list, which is empty when there are none.
        /// </summary>
        public List<Path> SelectOptions(Path slave)
        {
            var masters = new List<Path>();
            lock (syncRoot)
            {
                foreach (var entry in slavesByMaster)
                {
                    if (entry.Value.Contains(slave))
                    {
                        masters.Add(entry.Key);
                    }
                }
            }
            return masters;
        }

        /// <summary>
        /// Returns a copy of the stored list taken under the lock, so callers can read it outside
        /// the lock. An unknown master gets a fresh empty list.
        /// </summary>
        public List<Path> EditDeployment(Path master)
        {
            List<Path> slaves;
            lock (syncRoot)
            {
                if (!slavesByMaster.TryGetValue(master, out slaves))
                {
                    slaves = new List<Path>();
                }
                else
                {
                    slaves = new List<Path>(slaves);
                }
            }
            return slaves;
        }

        /// <summary>
        /// Reads one channel number and resolves its per-channel path. It then prints that path's
        /// direct masters and slaves, printing "None" for either list when it is empty.
        /// </summary>
        private void ShowChanCommand()
        {
            int chan;
            Singleton<Interp>.Instance.GetInt(out chan);
            var path = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerChan, chan);
            if (path == null)
            {
                Console.WriteLine("Chan {0} not valid", chan);
                return;
            }
            var masters = SelectOptions(path);
            var slaves = EditDeployment(path);
            Console.WriteLine("Chan {0} has master:", chan);
            if (masters.Count == 0)
            {
                Console.WriteLine("  None");
            }
            else
            {
                foreach (var master in masters)
                {
                    Console.WriteLine("  {0}", master);
                }
            }
            Console.WriteLine("Slaves:");
            if (slaves.Count == 0)
            {
                Console.WriteLine("  None");
                return;
            }
            foreach (var slave in slaves)
            {
                Console.WriteLine("  {0}", slave);
            }
        }

        /// <summary>
        /// Reads the arguments as &lt;chan&gt; &lt;masterchan&gt;: the first is the slave and the
        /// second is the master. Both paths are looked up before either is checked. When a link is
        /// refused, DisposeServer has already traced the reason before this prints its own message.
        /// </summary>
        private void SetChanMasterCommand()
        {
            int slaveChan;
            Singleton<Interp>.Instance.GetInt(out slaveChan);
            int masterChan;
            Singleton<Interp>.Instance.GetInt(out masterChan);
            var slave = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerChan, slaveChan);
            var master = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerChan, masterChan);
            if (slave == null)
            {
                Console.WriteLine("Slave chan {0} not valid", slaveChan);
                return;
            }
            if (master == null)
            {
                Console.WriteLine("Master chan {0} not valid", masterChan);
                return;
            }
            if (!DisposeServer(slave, master, true))
            {
                Console.WriteLine("Unable to Set {0} as a master of {1}", masterChan, slaveChan);
            }
        }

        /// <summary>
        /// Uses the same argument order as SETChanmaster. Unknown links are reported through
        /// RebuildToolbar's trace, not printed here.
        /// </summary>
        private void RemoveChanMasterCommand()
        {
            int slaveChan;
            Singleton<Interp>.Instance.GetInt(out slaveChan);
            int masterChan;
            Singleton<Interp>.Instance.GetInt(out masterChan);
            var slave = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerChan, slaveChan);
            var master = DiskLoader.IncreaseProject.FindPath(AssignerRegularity.PerChan, masterChan);
            if (slave == null)
            {
                Console.WriteLine("Slave chan {0} not valid", slaveChan);
                return;
            }
            if (master == null)
            {
                Console.WriteLine("Master chan {0} not valid", masterChan);
                return;
            }
            RebuildToolbar(slave, master);
        }

        /// <summary>
        /// Puts the three commands under one GROUPS level and adds that level to the shared
        /// interpreter.
        /// </summary>
        private void RegisterCommands()
        {
            var level = new CmdLevel("GROUPS", "Fader Grouping diagnostics");
            level.AddCmd(new Cmd("SHOWChan", "<chan> Displays info on specified chan", ShowChanCommand));
            level.AddCmd(new Cmd("SETChanmaster", "<chan> <masterchan> Sets masterchan to be fader group master of chan", SetChanMasterCommand));
            level.AddCmd(new Cmd("RemoveChanmaster", "<chan> <masterchan> Removes masterchan as fader group master of chan", RemoveChanMasterCommand));
            Singleton<Interp>.Instance.AddCmd(level);
        }

        /// <summary>
        /// Master and slave block types may differ, so a master BusTrimBlock can drive a slave
        /// SimpleBusTrimBlock.
        /// </summary>
        struct BlockTypePair
        {
            private readonly Path.ProcessingBlockType master;
            private readonly Path.ProcessingBlockType slave;

            public BlockTypePair(Path.ProcessingBlockType master, Path.ProcessingBlockType slave)
            {
                this.master = master;
                this.slave = slave;
            }

            public Path.ProcessingBlockType MasterProcessingBlockType => master;

            public Path.ProcessingBlockType SlaveProcessingBlockType => slave;
        }

        /// <summary>
        /// Holds the found master block and slave block of one type, as built by GetGroupedBlocks.
        /// </summary>
        struct BlockPair
        {
            private readonly ProcessingBlock master;
            private readonly ProcessingBlock slave;

            public BlockPair(ProcessingBlock master, ProcessingBlock slave)
            {
                this.master = master;
                this.slave = slave;
            }

            public ProcessingBlock MasterBlock => master;

            public ProcessingBlock SlaveBlock => slave;
        }

        /// <summary>
        /// Holds the master and slave function providers found for one BlockTypePair.
        /// </summary>
        struct FunctionProviderPair
        {
            private readonly ActionStream master;

            private readonly ActionStream slave;

            public FunctionProviderPair(ActionStream master, ActionStream slave)
            {
                this.master = master;
                this.slave = slave;
            }

            public ActionStream MasterFunctionProvider => master;

            public ActionStream SlaveFunctionProvider => slave;
        }

        /// <summary>
        /// Selects whether UpdateGrouping sets or removes grouping, so both directions share one
        /// pairing walk.
        /// </summary>
        enum GroupingAction
        {
            Add,
            Remove
        }
    }
}
