/*
 * Keeps a map from each master Path to its slave Paths and turns each new link into
 * processing-block groupings between the two paths. JoinCommand first walks the existing map to
 * reject a link that would close a loop or repeat an existing one. It then pairs the paths' Fader,
 * Pan and BusRouting blocks, plus function-level send groupings when bus send gain grouping is
 * enabled, and records the slave. DisconnectIcon undoes the same groupings and drops a master's
 * entry once its last slave is gone. BuildReference and AddMenu answer queries in both directions,
 * and every access to the map goes through one lock, while the constructor registers console
 * diagnostics commands that drive the same methods by channel number.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manager for Fader Master/Slave groupings.
    /// </summary>
    internal class ConditionStack : Singleton<ConditionStack>
    {
        /// <summary>
        /// Trace source for grouping errors such as rejected links, unknown slaves and mismatched
        /// function lists.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSourceVca = new SeverityTraceSource("FaderGroupManager");
        /// <summary>
        /// Block types linked as whole blocks: for each type present on both paths, the slave's
        /// block of that type gets the master's block of the same type as its grouping master.
        /// </summary>
        private static readonly Path.ProcessingBlockType[] VcaLinkProcessingBlockTypes =
        {
            Path.ProcessingBlockType.FaderBlock,
            Path.ProcessingBlockType.PanBlock,
            Path.ProcessingBlockType.BusRoutingBlock,
        };

        /// <summary>
        /// Master/slave block types linked function by function. When HasBusSendGainGrouping is off
        /// this is empty, so GetSendGroups finds nothing and only block-level groupings are made.
        /// The second pair links a master's BusRoutingBlock to a slave's
        /// BusRoutingGroupMasterBlock, so the two types in a pair need not match.
        /// </summary>
        private static readonly BlockTypePair[] VcaSendLinkProcessingBlockTypes = Options.Options.HasBusSendGainGrouping ?
            new[]
            {
                // Send pan gain and gain groupings both use Send level and PanGain FaderFunctionProviders in the Mix Processing block, but Master cannot be a combination of the two so avoid these.
                new BlockTypePair(Path.ProcessingBlockType.BusRoutingBlock, Path.ProcessingBlockType.BusRoutingBlock),
                new BlockTypePair(Path.ProcessingBlockType.BusRoutingBlock, Path.ProcessingBlockType.BusRoutingGroupMasterBlock),
            } : new BlockTypePair[0];

        /// <summary>
        /// Map of Masters to Slaves
        /// </summary>
        private readonly Dictionary<Path, List<Path>> vcaPaths = new Dictionary<Path, List<Path>>();
        /// <summary>
        /// Guards vcaPaths and the grouping updates. UpdateGroupings takes it again while
        /// JoinCommand or DisconnectIcon already hold it; a C# lock is reentrant on the same
        /// thread, so this nesting does not deadlock.
        /// </summary>
        private readonly object syncObject = new object();

        public ConditionStack()
        {
            this.InitDiagnostics();
        }

        /// <summary>
        /// Collects one BlockPair for each type in VcaLinkProcessingBlockTypes that both paths
        /// have; a type missing on either path is skipped, so at most three pairs come back and
        /// possibly none.
        /// </summary>
        private List<BlockPair> GetGroups(Path masterPath, Path slavePath)
        {
            var groups = new List<BlockPair>(VcaLinkProcessingBlockTypes.Length);
            foreach (var vcaLinkProcessingBlockType in ConditionStack.VcaLinkProcessingBlockTypes)
            {
                PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock masterBlock = masterPath.GetProcessingBlock(vcaLinkProcessingBlockType);
                PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock slaveBlock = slavePath.GetProcessingBlock(vcaLinkProcessingBlockType);
                if (masterBlock != null && slaveBlock != null)
                {
                    groups.Add(new BlockPair(masterBlock, slaveBlock));
                }
            } 

            return groups;
        }

        /// <summary>
        /// Works like GetGroups but over VcaSendLinkProcessingBlockTypes, looking up the master and
        /// slave by their own types; a block that is missing or is not a DeploymentTable drops that
        /// pair.
        /// </summary>
        private List<FunctionProviderPair> GetSendGroups(Path masterPath, Path slavePath)
        {
            var groups = new List<FunctionProviderPair>(VcaLinkProcessingBlockTypes.Length);
            foreach (var vcaLinkProcessingBlockType in ConditionStack.VcaSendLinkProcessingBlockTypes)
            {
                var masterBlock = masterPath.GetProcessingBlock(vcaLinkProcessingBlockType.MasterProcessingBlockType) as DeploymentTable;
                var slaveBlock = slavePath.GetProcessingBlock(vcaLinkProcessingBlockType.SlaveProcessingBlockType) as DeploymentTable;
                if (masterBlock != null && slaveBlock != null)
                {
                    groups.Add(new FunctionProviderPair(masterBlock, slaveBlock));
                }
            }

            return groups;
        }

        /// <summary>
        /// Applies or removes every grouping between the two paths in one pass under the lock:
        /// block-level master links first, then function-level links. Add and Remove both go
        /// through here, so linking and unlinking always touch the same set of blocks and
        /// functions.
        /// </summary>
        private void UpdateGroupings(Path slavePath, Path masterPath, GroupingAction scope)
        {
            lock (this.syncObject)
            {
                // Manage normal Faders and Pan Gain groupings.
                foreach (BlockPair group in this.GetGroups(masterPath, slavePath))
                {
                    if (scope == GroupingAction.Add)
                    {
                        group.SlaveBlock.SetGroupingMaster(group.MasterBlock, true, false);
                    }
                    else
                    {
                        group.SlaveBlock.RemoveGroupingMaster(group.MasterBlock, false);
                    }
                }

                // Manage Send gain and pan gain.
                foreach (FunctionProviderPair group in this.GetSendGroups(masterPath, slavePath))
                {
                    IReadOnlyList<GenericFunction> masterFunctions = group.MasterFunctionProvider.RemoveForm;
                    IReadOnlyList<GenericFunction> slaveFunctions = group.SlaveFunctionProvider.RemoveForm;
                    // Functions are paired by index, so lists of different lengths cannot be
                    // matched; that pair is logged and skipped while the remaining pairs are still
                    // handled.
                    if (masterFunctions.Count != slaveFunctions.Count)
                    {
                        SeverityTraceSourceVca.TraceEvent(TraceEventType.Error, 0, "Mismatched Function list for {0} and {1}. Ignoring groups.", group.MasterFunctionProvider, group.SlaveFunctionProvider);
                        continue;
                    }

                    for (int x = 0; x < masterFunctions.Count; x++)
                    {
                        GenericFunction masterFunction = masterFunctions[x];
                        // Only a slave function whose grouping is a MasterSlaveGenericGrouping can
                        // take a master; a null slave function, a null master function or another
                        // grouping type leaves that index untouched.
                        var slaveGrouping = slaveFunctions[x]?.GenericGrouping as MasterSlaveGenericGrouping;
                        if (masterFunction != null && slaveGrouping != null)
                        {
                            if (scope == GroupingAction.Add)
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

        private void Add(Path slavePath, Path masterPath)
        {
            this.UpdateGroupings(slavePath, masterPath, GroupingAction.Add);
        }

        private void Remove(Path slavePath, Path masterPath)
        {
            this.UpdateGroupings(slavePath, masterPath, GroupingAction.Remove);
        }

        /// <summary>
        /// Test to see if slave is already linked through tree to Master. Preventing circular references.
        /// </summary>
        /// <returns>True if slavePath is already linked to master.</returns>
        private bool TestMaster(Path slavePath, Path masterPath, List<Path> masters)
        {
            // Recursive check of whether masterPath already lies below slavePath in the
            // master-to-slave tree, meaning slavePath is directly or transitively a master of
            // masterPath. A path equal to masterPath counts as a match, which also rejects making
            // a path its own master. There is no visited set; the recursion ends because
            // JoinCommand never stores a link that closes a loop.
            if (slavePath == masterPath)
            {
                return true;
            }

            // Only a path that is itself a master has children to search; a path absent from the
            // map ends that branch with false.
            if (this.vcaPaths.TryGetValue(slavePath, out List<Path> slaves))
            {
                var slaveInUse = false;
                foreach (Path path in slaves)
                {
                    if (this.TestMaster(path, masterPath, masters))
                    {
                        // On the way back out of a matching branch each intermediate path is
                        // appended, deepest first, so the list ends up holding the loop for the
                        // error report. Example: with S master of A and A master of M, joining S
                        // as slave of M yields [S, M, A].
                        masters.Add(path);
                        slaveInUse = true;
                        break;
                    }
                }

                return slaves.Contains(masterPath) || slaveInUse;
            }

            return false;
        }

        /// <summary>
        /// Adds a new Master / Slave relationship. Send/Pan Gain grouping will have the same limitation of only having one Master across both groupings due to using the same Model.Function which will only allow one master.
        /// </summary>
        /// <returns>True if slave was added, false if not added, e.g. it is already a slave or it would create a circular reference.</returns>
        public bool JoinCommand(Path slavePath, Path masterPath, bool report = false)
        {
            // The loop test, the duplicate test and the insert all run under one lock, so no other
            // thread can add a link between the checks and the insert.
            lock (this.syncObject)
            {
                // Seeded with the slave so the report starts there; TestMaster appends the rest of
                // the loop.
                var slaves = new List<Path> { slavePath };

                // trace slaves
                if (this.TestMaster(slavePath, masterPath, slaves))
                {
                    if (report)
                    {
                        string s = "Setting " + masterPath + " as a Master of " + slavePath + " creates a circular reference ";
                        // Continuing the example [S, M, A], the message ends with S => M => A =>
                        // S, each arrow pointing from a slave to its master.
                        s = slaves.Aggregate(s, (current, t) => current + (t + " => "));

                        s += slavePath;
                        SeverityTraceSourceVca.TraceEvent(TraceEventType.Error, 0, s);
                    }

                    return false;
                }

                // A master gets its slave list on first use; a duplicate rejected below leaves an
                // already existing list as it was.
                if (!this.vcaPaths.TryGetValue(masterPath, out List<Path> chanList))
                {
                    chanList = new List<Path>();
                    this.vcaPaths.Add(masterPath, chanList);
                }

                if (chanList.Contains(slavePath))
                {
                    if (report)
                    {
                        SeverityTraceSourceVca.TraceEvent(TraceEventType.Error, 0, "Attempt to add {0} as slave of {1}, but it's already a slave.", slavePath, masterPath);
                    }

                    return false;
                }

                // Block groupings are applied before the slave is recorded; both happen inside the
                // lock, so locked readers never see one without the other.
                this.Add(slavePath, masterPath);
                chanList.Add(slavePath);
            }

            return true;
        }

        /// <summary>
        /// Removes the Master <paramref name="masterPath" /> from being a master of <paramref name="slavePath" />
        /// </summary>
        public void DisconnectIcon(Path slavePath, Path masterPath)
        {
            // Both failure cases only log and return, leaving groupings and the map unchanged.
            lock (this.syncObject)
            {
                if (!this.vcaPaths.TryGetValue(masterPath, out List<Path> chanList))
                {
                    SeverityTraceSourceVca.TraceEvent(TraceEventType.Error, 0, "Attempt to remove slave {0} but master {1} doesn't have any slaves.", slavePath, masterPath);
                    return;
                }

                if (!chanList.Contains(slavePath))
                {
                    SeverityTraceSourceVca.TraceEvent(TraceEventType.Error, 0, "Attempt to remove {0} as slave of {1}, but it isn't its slave.", slavePath, masterPath);
                    return;
                }

                // Groupings are removed while the slave is still listed, the reverse of
                // JoinCommand's order.
                this.Remove(slavePath, masterPath);

                // remove slave from list
                chanList.Remove(slavePath);

                // if done with slaves, remove master id
                if (chanList.Count == 0)
                {
                    // Dropping the empty entry keeps every key in vcaPaths a master with at least
                    // one slave.
                    this.vcaPaths.Remove(masterPath);
                }
            }
        }

        /// <summary>
        /// Lookup masters of a given slave.
        /// </summary>
        /// <param name="slavePath">The slave to test</param>
        /// <returns>List of masters of the slave.</returns>
        public List<Path> BuildReference(Path slavePath)
        {
            // Masters are found by scanning every master's slave list, since vcaPaths is keyed by
            // master only, so the cost grows with the number of masters and links. The result is a
            // new list, empty when the path has no master.
            var temp = new List<Path>();
            lock (this.syncObject)
            {
                foreach (KeyValuePair<Path, List<Path>> pair in this.vcaPaths)
                {
                    if (pair.Value.Contains(slavePath))
                    {
                        temp.Add(pair.Key);
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Returns all of the Slave <see cref="Path"/>s associated with the provided master <see cref="Path"/> or an empty list if none are found.
        /// </summary>
        public List<Path> AddMenu(Path masterPath)
        {
            List<Path> slaves;
            lock (this.syncObject)
            {
                // The returned list is a copy of the stored one, taken under the lock, so callers
                // can read it outside the lock.
                if (!this.vcaPaths.TryGetValue(masterPath, out slaves))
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

        #region Debug / Test Section
        /// <summary>
        /// Diagnostics command: reads a channel number from the interpreter, resolves its
        /// per-channel Path and prints its masters and slaves, or an error line when the channel
        /// has no path.
        /// </summary>
        private void ShowChan()
        {
            Singleton<Interp>.Instance.GetInt(out int chan);
            var path = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, chan);
            if (path == null)
            {
                System.Console.WriteLine("Chan {0} not valid", chan);
                return;
            }

            // display masters
            var masters = this.BuildReference(path);

            // display slaves
            var slaves = this.AddMenu(path);

            System.Console.WriteLine("Chan {0} has master:", chan);
            if (masters.Count == 0)
            {
                System.Console.WriteLine("  None");
            }
            else
            {
                foreach (Path masterPath in masters)
                {
                    System.Console.WriteLine("  {0}", masterPath);
                }
            }

            System.Console.WriteLine("Slaves:");
            if (slaves.Count == 0)
            {
                System.Console.WriteLine("  None");
            }
            else
            {
                foreach (Path slavePath in slaves)
                {
                    System.Console.WriteLine("  {0}", slavePath);
                }
            }
        }

        private void SetChanMaster()
        {
            // Arguments are read as slave channel first, then master channel; the link is made
            // with reporting on, so a rejected loop or duplicate is also traced with its reason.
            Singleton<Interp>.Instance.GetInt(out var slaveChan);
            Singleton<Interp>.Instance.GetInt(out var masterChan);
            Path slavePath = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, slaveChan);
            Path masterPath = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, masterChan);
            if (slavePath == null)
            {
                System.Console.WriteLine("Slave chan {0} not valid", slaveChan);
                return;
            }

            if (masterPath == null)
            {
                System.Console.WriteLine("Master chan {0} not valid", masterChan);
                return;
            }

            if (!this.JoinCommand(slavePath, masterPath, true))
            {
                System.Console.WriteLine("Unable to Set {0} as a master of {1}", masterChan, slaveChan);
            }
        }

        private void RemoveChanMaster()
        {
            // Same argument order as SetChanMaster; failures inside DisconnectIcon are traced
            // rather than printed.
            Singleton<Interp>.Instance.GetInt(out var slaveChan);
            Singleton<Interp>.Instance.GetInt(out var masterChan);
            Path slavePath = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, slaveChan);
            Path masterPath = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerChan, masterChan);
            if (slavePath == null)
            {
                System.Console.WriteLine("Slave chan {0} not valid", slaveChan);
                return;
            }

            if (masterPath == null)
            {
                System.Console.WriteLine("Master chan {0} not valid", masterChan);
                return;
            }

            this.DisconnectIcon(slavePath, masterPath);
        }

        /// <summary>
        /// Runs from the constructor, so the GROUPS command level with its three commands is
        /// registered as soon as the singleton is created.
        /// </summary>
        private void InitDiagnostics()
        {
            const string GroupTitleTest = "GROUPS";
            var groupInterp = new CmdLevel(GroupTitleTest, "Fader Grouping diagnostics");
            groupInterp.AddCmd(new Cmd("SHOWChan", "<chan> Displays info on specified chan", this.ShowChan));
            groupInterp.AddCmd(new Cmd("SETChanmaster", "<chan> <masterchan> Sets masterchan to be fader group master of chan", this.SetChanMaster));
            groupInterp.AddCmd(new Cmd("RemoveChanmaster", "<chan> <masterchan> Removes masterchan as fader group master of chan", this.RemoveChanMaster));

            Singleton<Interp>.Instance.AddCmd(groupInterp);
        }

        #endregion

        #region Internal Class Definitions

        /// <summary>
        /// Represents the Source and Destination Mix ProcessingBlock types for building a link. Can be two different block types as in a normal link
        /// or the same. Which is the case for Mix Level and Mix pan Gain as these share the ProcessingBlock Model.
        /// </summary>
        private struct BlockTypePair
        {
            private readonly Path.ProcessingBlockType masterProcessingBlockType;
            private readonly Path.ProcessingBlockType slaveProcessingBlockType;

            public BlockTypePair(Path.ProcessingBlockType masterProcessingBlockType, Path.ProcessingBlockType slaveProcessingBlockType)
            {
                this.masterProcessingBlockType = masterProcessingBlockType;
                this.slaveProcessingBlockType = slaveProcessingBlockType;
            }

            public Path.ProcessingBlockType MasterProcessingBlockType => this.masterProcessingBlockType;

            public Path.ProcessingBlockType SlaveProcessingBlockType => this.slaveProcessingBlockType;
        }

        /// <summary>
        /// Represents the pair of source and destination ProcessingBlock objects which provide the grouping data and control.
        /// </summary>
        private struct BlockPair
        {
            private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock masterBlock;
            private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock slaveBlock;

            public BlockPair(PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock masterBlock, PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock slaveBlock)
            {
                this.masterBlock = masterBlock;
                this.slaveBlock = slaveBlock;
            }

            public PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock MasterBlock => this.masterBlock;

            public PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlock SlaveBlock => this.slaveBlock;
        }

        /// <summary>
        /// Pairs the master and slave DeploymentTables whose function lists UpdateGroupings links
        /// index by index.
        /// </summary>
        private struct FunctionProviderPair
        {
            private readonly DeploymentTable masterDeploymentTable;
            private readonly DeploymentTable slaveDeploymentTable;

            public FunctionProviderPair(DeploymentTable masterDeploymentTable, DeploymentTable slaveDeploymentTable)
            {
                this.masterDeploymentTable = masterDeploymentTable;
                this.slaveDeploymentTable = slaveDeploymentTable;
            }

            public DeploymentTable MasterFunctionProvider => this.masterDeploymentTable;

            public DeploymentTable SlaveFunctionProvider => this.slaveDeploymentTable;
        }

        /// <summary>
        /// Selects whether UpdateGroupings links or unlinks each pair it finds.
        /// </summary>
        private enum GroupingAction
        {
            Add,
            Remove,
        }
        #endregion
    }
}
