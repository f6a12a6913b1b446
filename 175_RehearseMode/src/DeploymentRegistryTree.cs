/*
 * Represents one numbered address. There is one instance per number in the range that
 * AssignerRegularityHelper reports for AssignerRegularity.Max, and all are created once in a
 * static array. Each instance owns a control, which the Assigner binds either to the network
 * function of the drive last given to LoadWindow or to no function, depending on an option.
 * LoadWindow records the new path and drive and rebinds the control under the instance lock. It
 * then raises the path-changed event outside the lock with the old and new paths. RebuildImage
 * forwards values to the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;

namespace RehearseMode
{
    internal sealed class DeploymentRegistryTree
    {
        #region Static

        public const string urlList = "RecordReturnIn";

        /// <summary>
        /// The count is max minus min plus one, so both ends are included; for example, min 1 and
        /// max 4 yield four instances numbered 1 to 4.
        /// </summary>
        private static readonly DeploymentRegistryTree[] all =
            Enumerable.Range(AssignerRegularityHelper.Min(AssignerRegularity.Max), AssignerRegularityHelper.Max(AssignerRegularity.Max) - AssignerRegularityHelper.Min(AssignerRegularity.Max) + 1)
            .Select(number => new DeploymentRegistryTree(number))
            .ToArray();

        public static uint SplitStore
        {
            get { return (uint)all.Length; }
        }

        public static IEnumerable<DeploymentRegistryTree> DisconnectDialog
        {
            get { return all; }
        }

        #endregion

        #region Fields

        private readonly object syncRoot = new object();
        private readonly int regularNumber;
        private readonly EventAssignerControl control;
        private AssemblySetRegistryTree drive;
        private EventHandler<ServerResolverRegistryTree> pathChanged;

        private DriveQueueRegistryTree currentPath;

        #endregion

        #region Operations

        private DeploymentRegistryTree(int number)
        {
            regularNumber = number;
            // The control is created with the fixed name and this address's number and is bound at
            // once; no drive is set yet, so it starts bound to no function.
            control = new EventAssignerControl(urlList, AssignerRegularity.Max, SortForm, 0);
            UpdateAssignment();
        }

        public int SortForm { get { return regularNumber; } }

        public DriveQueueRegistryTree PathSendReturnComponentPair
        {
            get { return currentPath; }
            private set { currentPath = value; }
        }

        public void LoadWindow(AssemblySetRegistryTree urlList, DriveQueueRegistryTree cancelInitialized)
        {
            ServerResolverRegistryTree status;
            lock (syncRoot)
            {
                // A path equal to the current one changes nothing and raises no event; when the
                // current path is null the call always goes on.
                if (PathSendReturnComponentPair != null &&
                    PathSendReturnComponentPair.Equals(cancelInitialized))
                    return;
                drive = urlList;
                status = new ServerResolverRegistryTree
                {
                    OldPathIO = PathSendReturnComponentPair,
                    NewPathIO = cancelInitialized
                };
                PathSendReturnComponentPair = cancelInitialized;
                UpdateAssignment();
            }
            // Raised after the lock is released, so handlers run without holding this instance's
            // lock.
            OnPathChanged(status);
        }

        private void UpdateAssignment()
        {
            // The drive's function is used only when the option is on and a drive has been
            // recorded; otherwise the control is bound to no function.
            if (Options.Options.RecorderRehearseModeDrivesPathInput && drive != null)
            {
                NetworkFunctionId networkFunctionId = drive.JoinAspect();
                Assigner.TheAssigner.AssignById(control, networkFunctionId, networkFunctionId.Location);
            }
            else
                Assigner.TheAssigner.Assign(control, Assigner.TheAssigner.NoFunction);
        }

        public void RebuildImage(SwitchValueEventArgs urlList)
        {
            control.Send(urlList);
        }

        public event EventHandler<ServerResolverRegistryTree> keywordsCount
        {
            add
            {
                EventHandler<ServerResolverRegistryTree> pathsCount;
                EventHandler<ServerResolverRegistryTree> newPathsCount;
                // Lock-free update: the combined delegate is stored only if no other thread
                // changed the field since it was read, and otherwise the loop retries with the
                // newer value.
                do
                {
                    pathsCount = pathChanged;
                    newPathsCount = (EventHandler<ServerResolverRegistryTree>)Delegate.Combine(pathsCount, value);
                } while (pathsCount != System.Threading.Interlocked.CompareExchange(ref pathChanged, newPathsCount, pathsCount));
            }
            remove
            {
                EventHandler<ServerResolverRegistryTree> pathsCount;
                EventHandler<ServerResolverRegistryTree> newPathsCount;
                do
                {
                    pathsCount = pathChanged;
                    newPathsCount = (EventHandler<ServerResolverRegistryTree>)Delegate.Remove(pathsCount, value);
                } while (pathsCount != System.Threading.Interlocked.CompareExchange(ref pathChanged, newPathsCount, pathsCount));
            }
        }

        private void OnPathChanged(ServerResolverRegistryTree status)
        {
            // Copying the field first means a handler removed on another thread between the check
            // and the call cannot make the invocation hit null.
            EventHandler<ServerResolverRegistryTree> e = pathChanged;
            if (e != null)
                e(this, status);
        }

        #endregion
    }
}
