/*
 * Waits, with progress reporting, for the assigner's clients to connect and then, when needed, for
 * the local client's functions to connect.
 */
using System.Collections.Generic;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.AppInit
{
    public class WaitForAssignerWithProgress : WaitActionWithProgress
    {
        readonly ConnectedAssigner _assigner;

        readonly int _timeoutAssignerMs;

        readonly int _timeoutClientsMs;

        readonly List<ServerLocation> _ignoreList;

        public WaitForAssignerWithProgress(ConnectedAssigner assigner, int initialProgress, int maxProgress, int connectionTimeout, int functionTimeout,
            List<ServerLocation> ignoreList = null) : base(initialProgress, maxProgress)
        {
            _assigner = assigner;
            // A supplied list is stored by reference, not copied, so the entry added in
            // BlockingWaitAction also appears in the caller's list.
            _ignoreList = ignoreList ?? new List<ServerLocation>();
            _timeoutAssignerMs = connectionTimeout;
            _timeoutClientsMs = functionTimeout;
        }

        protected override void BlockingWaitAction()
        {
            // Dont wait for assigner.exe to load.
            _ignoreList.Add(ServerLocation.ClientAssigner);

            // Uses the connection timeout. Only when the returned locations lack
            // ServerLocation.Local does it go on to wait, with the function timeout, for Local's
            // functions.
            if (!_assigner.WaitForAssignerClientsToConnect(_timeoutAssignerMs, _ignoreList).Contains(ServerLocation.Local))
            {
                _assigner.WaitForClientsFunctionsToConnect(ServerLocation.Local, _timeoutClientsMs);
            }
        }
    }
}
