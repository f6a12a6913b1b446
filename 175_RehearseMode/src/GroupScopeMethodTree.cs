using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// <para>This class represents one upstream parts Recorder, including its assigner and relationship to a recorder, and its current path.</para>
    /// <para>An instance of this class is created for all possible Recorders.</para>
    /// <para>This allows an upstream Recorder's path to be assigned before or after the upstream Recorder has been instantiated.</para>
    /// <para>If the path is assigned before the upstream Recorder is instantiated, it will be ready immediately when the upstream Recorder is instantiated and attached.</para>
    /// </summary>
    internal sealed class GroupScopeMethodTree
    {

        public const string outputCollection = "RecordReturnIn";

        /// <summary>The number of these that are present.</summary>
        // ReSharper disable once UnusedMember.Global
        public static uint CopyConnection
        {
            get
            {
                // One instance per recorder number in DomainRecorder, so this equals Max - Min +
                // 1.
                return (uint)instances.Length;
            }
        }

        // Protect clients from modifying this array.
        public static IEnumerable<GroupScopeMethodTree> JoinView
        {
            get
            {
                // The array is returned typed as IEnumerable, which discourages writes, though a
                // caller could still cast it back.
                return instances;
            }
        }

        /// <summary>The array of instances.</summary>
        private static readonly GroupScopeMethodTree[] instances;

        /// <summary>The Recorder for which we are holding the path or from which we received the path.</summary>
        private readonly int recorderNumber;
        /// <summary>The assigner we added to the Assigner.</summary>
        private readonly EventAssignerControl pathIn;

        /// <summary>Create at initialisation, one per Recorder.</summary>
        static GroupScopeMethodTree()
        {
            // Instances are numbered contiguously from Min to Max inclusive; for Min 1 and Max 64,
            // count is 64 and numbers run 1 to 64.
            var first = (int)AssignerRegularity.DomainRecorder.Min();
            var count = 1 + (int)AssignerRegularity.DomainRecorder.Max() - first;
            instances = Enumerable.Range(first, count).Select(c => new GroupScopeMethodTree(c)).ToArray();
        }

        /// <summary>Lock for sending and receiving paths.</summary>
        private readonly object pathLock = new object();

        private GroupScopeMethodTree(int recorderNumber)
        {
            this.recorderNumber = recorderNumber;
            pathIn = new EventAssignerControl(outputCollection, AssignerRegularity.DomainRecorder, DisableDirectory, 0);
            // At construction pathId is still null, so this assigns NoFunction until a path
            // arrives.
            AssignPathInput();
        }

        public int DisableDirectory { get { return recorderNumber; } }

        private PathId pathId;
        public ActionScopeMethodTree PathSendReturnComponentPair
        {
            get
            {
                return pathSendReturnComponentPair;
            }
            private set
            {
                pathSendReturnComponentPair = value;
            }
        }

        private ActionScopeMethodTree pathSendReturnComponentPair;

        public void AllocateStore(PathId pathId, ActionScopeMethodTree pair)
        {
            VectorTreeMethodTree sendReturnPathsArgs;
            lock (pathLock)
            {
                // An equal pair returns early, so neither pathId nor the assignment is refreshed
                // and no change event is raised.
                if (PathSendReturnComponentPair != null && PathSendReturnComponentPair.Equals(pair)) return; //Don't update if not modified.
                this.pathId = pathId;
                sendReturnPathsArgs = new VectorTreeMethodTree { OldPathIO = PathSendReturnComponentPair, NewPathIO = pair };
                PathSendReturnComponentPair = pair;
                // Reassigned inside the lock so the assigner always matches the pathId just
                // stored.
                AssignPathInput();
            }
            // Raised outside the lock so handlers cannot deadlock by calling back into
            // AllocateStore.
            OnPathChanged(sendReturnPathsArgs);
        }

        /// <summary>
        /// Assigns no function when there is no path to send, or sending paths from Recorders is disabled.
        /// </summary>
        private void AssignPathInput()
        {
            // The option is read on every call, so a changed option only takes effect at the next
            // assignment.
            if (Options.Options.RecorderRehearseModeDrivesPathInput && pathId != null)
            {
                var nfid = pathId.BuildFunctionId();
                Assigner.TheAssigner.AssignById(pathIn, nfid, nfid.Location);
            }
            else
            {
                Assigner.TheAssigner.Assign(pathIn, Assigner.TheAssigner.NoFunction);
            }
        }

        /// <summary>
        /// Take a received value &amp; send to the Assigner as an output to be used in an ASSIGN negotiation.
        /// </summary>
        public void ListStream(SwitchValueEventArgs e) { pathIn.Send(e); }

        /// <summary>This is fired when the path is changed.</summary>
        public event EventHandler<VectorTreeMethodTree> uriList;
        /// <summary>
        /// Copying the delegate first keeps a concurrent unsubscribe from nulling it between the
        /// check and the call.
        /// </summary>
        private void OnPathChanged(VectorTreeMethodTree e) { var onpc = uriList; if (onpc != null) onpc(this, e); }
    }
}
