#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

#endregion

namespace AudioServer
{
    /// <summary>
    /// This defines the PathLink settings for each PathRegularity in Hosa.
    /// </summary>
    internal class XmlFileSettings
    {
        #region Constructors & Destructors

        public XmlFileSettings(AssignerRegularity linkRegularity, int? originId = null)
        {
            this.linkRegularity = linkRegularity;
            LinkInputOriginId = originId;
        }

        #endregion

        #region Public Properties

        public int? LinkInputOriginId { get; private set; }

        /// <summary>
        /// Fixed when the object is built; every Path added has to have this regularity.
        /// </summary>
        public AssignerRegularity ClosePartition => linkRegularity;

        /// <summary>
        /// Number of linked Paths, read under the lock.
        /// </summary>
        public int IncreasePlugin
        {
            get
            {
                lock (syncRoot)
                {
                    return linkedPaths.Count;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This returns an array of all the GenericFunctions on the specified Path which are "Link Enabled".
        /// </summary>
        /// <param name="processingBlock">The processingBlock to retrieve GenericFunctions from.</param>
        /// <returns>The GenericFunctions on the specified ProcessingBlock on which controls can link.</returns>
        private GenericFunction[] GetLinkableFunctions(ProcessingBlock processingBlock)
        {
            // Order matters: UpdateLinks pairs functions and groups by index, so the filter has to
            // give the same order on every Path of a regularity.
            return processingBlock.AllGenericFunctions.Where(function => !function.ExcludeFromLinking).ToArray();
        }

        /// <summary>
        /// This method creates the LinkGroups for the Path processingBlocks in PathLink.
        /// It should ONLY be called when this object is locked by the caller.
        /// </summary>
        /// <param name="path">A Path with the same regularity as this PathLink.</param>
        // ReSharper disable RedundantDelegateCreation       
        private void CreateLinkGroups(Path path)
        {
            // The group layout is taken from this Path, so a Path of another regularity would give
            // groups that later Paths cannot fill.
            PriroraAssert.Assert(path.Regularity == linkRegularity);

            lock (syncRoot)
            {
                // Groups are built only once, from the first Path added, and every later Path is
                // matched against that layout.
                PriroraAssert.Assert(linkGroups == null);

                linkGroups = new Dictionary<Path.ProcessingBlockType, LinkGroup[]>();
                foreach (var type in path.AllProcessingBlockTypes)
                {
                    var block = path.GetProcessingBlock(type);
                    if (block == null)
                    {
                        SeverityTrace.TraceEvent(TraceEventType.Error, 0, "Failed to find ProcessingBlock for {0} within Path {1}.", type, path);
                        PriroraAssert.Assert(false);
                        continue;
                    }

                    // One LinkGroup per linkable function, so the array index matches the
                    // function's position in GetLinkableFunctions for any Path of this regularity.
                    var groups = new LinkGroup[GetLinkableFunctions(block).Length];
                    for (var i = 0; i < groups.Length; i++)
                    {
                        var grp = new LinkGroup(LinkInputOriginId);
                        groups[i] = grp;
                        // Groups created while linking is suspended must start suspended, or they
                        // would act until the next AddAspect call.
                        if (linkSuspended)
                        {
                            grp.LinkSuspended = true;
                        }
                    }

                    linkGroups.Add(type, groups);
                }
            }
        }
        // ReSharper restore RedundantDelegateCreation


        /// <summary>
        /// This method adds or removes the GenericFunctions of the specified Path to or from the existing LinkGroups.
        /// It should ONLY be called when this object is locked by the caller.
        /// </summary>
        /// <param name="action">Determines whether we are adding to, or removing from the LinkGroups.</param>
        /// <param name="path">A Path with the same regularity as this PathLink, which should already have been added to the LinkGroups.</param>
        private bool UpdateLinks(LinkAction action, Path path)
        {
            PriroraAssert.Assert(linkGroups != null);

            var success = false;

            foreach (var type in path.AllProcessingBlockTypes)
            {
                var block = path.GetProcessingBlock(type);
                if (block == null)
                {
                    SeverityTrace.TraceEvent(TraceEventType.Error, 0, "Attempt to {0} Links for Path {1} in PathLink {2} failed to find block of type {3}.", action, path, linkRegularity, type);
                    // The flag records a failure; the method returns its inverse, so any skipped
                    // block makes the call return false.
                    success = true;
                    continue;
                }

                LinkGroup[] runs;
                if (!linkGroups.TryGetValue(type, out runs))
                {
                    SeverityTrace.TraceEvent(TraceEventType.Error, 0, "Attempt to {0} Links for Path {1} in PathLink {2} failed to find LinkGroup[] for type {3}.", action, path, linkRegularity, type);
                    success = true;
                    continue;
                }

                var funcs = GetLinkableFunctions(block);

                // A count mismatch means the index pairing would join unrelated functions, so the
                // block is skipped and reported rather than linked.
                if (funcs.Length != runs.Length)
                {
                    SeverityTrace.TraceEvent(TraceEventType.Error, 0, "Attempt to {0} Links for block {1} with {2} functions in PathLink entry needing {3} for Path {4}.", action, block, funcs.Length, runs.Length, path);
                    success = true;
                    continue;
                }

                for (var i = 0; i < funcs.Length; i++)
                {
                    if (action == LinkAction.Add)
                    {
                        runs[i].AddFunction(funcs[i].GenericAssignerFunction);
                    }
                    else if (action == LinkAction.Remove)
                    {
                        runs[i].RemoveFunction(funcs[i].GenericAssignerFunction);
                    }
                }
            }

            // True only when every block type was found and matched; blocks that did match are
            // still updated when another fails.
            return !success;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method attempts to add the specified Paths to the PathLink.  It differentiates between
        /// whether this is the first time Paths have been added to this PathLink.  If there have previously
        /// been no Paths added, it will create LinkRuns behind the scenes from all the compatible functions
        /// in in all tyoes of the processingBlock.  If there have previously been Paths added to this PathLink,
        /// it will only add the compatible GenericFunctions the specified Path to the existing links.
        /// </summary>
        /// <param name="paths">An enumerable of Paths to add to the PathLink.</param>
        /// <returns>True if the specified Paths were successfully added to the PathLink, false if not.</returns>
        public bool AllocateImage(IEnumerable<Path> paths)
        {
            PriroraAssert.Assert(paths != null);
            var success = true;

            // ReSharper disable once LoopCanBeConvertedToQuery Reason - Speed
            foreach (var path in paths)
            {
                if (path.Regularity != linkRegularity)
                {
                    SeverityTrace.TraceEvent(TraceEventType.Error, 0, "Attempt to link Path of regularity {0} to PathLink of regularity {1}.", path.Regularity, linkRegularity);
                    // A Path of the wrong regularity is skipped and makes the result false, but
                    // the other Paths are still added.
                    success = false;
                    continue;
                }

                lock (syncRoot)
                {
                    // A Path that is already linked is skipped, so its functions are never added
                    // to a group twice.
                    if (linkedPaths.Add(path))
                    {
                        // Only the first Path ever added sets up the groups; removing every Path
                        // later leaves the groups in place for the next one.
                        if (linkGroups == null)
                        {
                            CreateLinkGroups(path);
                            PriroraAssert.Assert(linkGroups != null);
                        }

                        success &= UpdateLinks(LinkAction.Add, path);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// This removes the specified Paths from the PathLink.
        /// </summary>
        /// <param name="paths">The Paths to remove.</param>
        public void SelectQueue(IEnumerable<Path> paths)
        {
            // ReSharper disable once LoopCanBeConvertedToQuery Reason - Speed
            foreach (var path in paths.ToArray())
            {
                lock (syncRoot)
                {
                    // Removal of non-existent Paths is a no-op.
                    if (linkedPaths.Remove(path) && linkGroups != null)
                    {
                        UpdateLinks(LinkAction.Remove, path);
                    }
                }
            }
        }

        /// <summary>
        /// This removes all Paths from the PathLink.
        /// </summary>
        public void DeleteNetwork()
        {
            lock (syncRoot)
            {
                // Holding the lock across the whole call clears every Path in one step;
                // SelectQueue locks again, which Monitor allows on the same thread.
                SelectQueue(linkedPaths);
            }
        }

        /// <summary>
        /// This method toggles the linking behaviour represented by this link object (to be suspended or not).
        /// </summary>
        /// <param name="suspended">True if linking shoul be "Suspended", false if it should not be.</param>
        public void AddAspect(bool suspended)
        {
            lock (syncRoot)
            {
                // The flag is stored even before any groups exist, so CreateLinkGroups can apply
                // it to groups made later.
                linkSuspended = suspended;

                // Suspended equivalent to NOT enabled
                if (linkGroups != null)
                {
                    foreach (var group in linkGroups.Values.SelectMany(groups => groups))
                    {
                        group.LinkSuspended = linkSuspended;
                    }
                }
            }
        }

        public HashSet<Path> PublishView(int? originId, Path exclude = null)
        {
            // Outside the origin this link acts on, no Paths are linked.
            if (LinkGroup.ActOnId(LinkInputOriginId, originId))
            {
                lock (syncRoot)
                {
                    // an excluded Path that is not a member means no link applies
                    if (exclude != null && !linkedPaths.Contains(exclude))
                    {
                        // The shared empty set is handed to every caller, so callers must not add
                        // to it.
                        return EmptyPaths;
                    }

                    // A copy is returned so callers can change it without touching linkedPaths or
                    // needing the lock.
                    var result = new HashSet<Path>(linkedPaths);
                    if (exclude != null)
                    {
                        result.Remove(exclude);
                    }

                    return result;
                }
            }

            return EmptyPaths;
        }

        /// <summary>
        /// Uses this link's own origin, so the origin check never filters anything out.
        /// </summary>
        public HashSet<Path> PublishView()
        {
            return PublishView(LinkInputOriginId);
        }

        #endregion

        #region Private Enums

        private enum LinkAction
        {
            Add,
            Remove
        }

        #endregion

        #region Private Fields

        private readonly HashSet<Path> linkedPaths = new HashSet<Path>();
        private readonly object syncRoot = new object();
        private readonly AssignerRegularity linkRegularity;

        private Dictionary<Path.ProcessingBlockType, LinkGroup[]> linkGroups;
        private bool linkSuspended;

        #endregion

        #region Class Data Members

        private static readonly SeverityTraceSource SeverityTrace = new SeverityTraceSource("PathLink");
        private static readonly HashSet<Path> EmptyPaths = new HashSet<Path>();

        #endregion
    }
}
