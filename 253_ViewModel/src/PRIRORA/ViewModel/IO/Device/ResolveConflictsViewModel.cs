/*
 * Sends the user's choice to accept or reject a conflicting device, identified by its index, to
 * the assigner control as a DeviceConflictValueEventArgs.
 */
using System;
using System.Diagnostics.Contracts;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO.Device
{
    public class ResolveConflictsViewModel : AssignerControlViewModel
    {
        public ResolveConflictsViewModel()
        {
        }

        public void AcceptConflictingDevice(int index)
        {
			DoConflict(index, Conflict.Action.Accept);
        }

        public void RejectConflictingDevice(int index)
        {
            DoConflict(index, Conflict.Action.Reject);
        }

        void DoConflict(int index, Conflict.Action action)
        {
            var eventAssignerControl = EventAssignerControl;
            // When no EventAssignerControl is set, the choice is dropped without an error.
            if (eventAssignerControl != null)
            {
                eventAssignerControl.Send(new DeviceConflictValueEventArgs
					{
						Action = action,
						Index = index
				});
            }
        }
    }
}
