/*
 * Holds at most one output action and routes its firing to the subclass Execute. Configure creates
 * the action through ToolbarProviderRegistryTree or replaces it by Uid, keeping DoFire pointed at
 * OnFire; OnFire reads the action's settings under the lock and calls Execute outside it. Remove
 * detaches DoFire and passes the Uid to ToolbarProviderRegistryTree.JoinAspect, and Dispose calls
 * Remove.
 */
using System;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    public abstract class OutputActionHandler : IOActionHandler<OutputAction, OutputActionEventArgs>
    {
        private readonly object syncRoot = new object();
        private OutputAction currentAction;

        protected OutputActionHandler()
        {
        }

        public sealed override OutputAction CurrentAction
        {
            get { return currentAction; }
        }

        internal abstract RoutingEngine.AspectSettingsRegistryTree Device { get; }

        private void SetAction(OutputAction action)
        {
            currentAction = action;
        }

        public sealed override bool Configure(OutputActionEventArgs outputActionEventArgs)
        {
            if (outputActionEventArgs == null)
            {
                throw new ArgumentNullException("outputActionEventArgs");
            }
            if (!CanProcess(outputActionEventArgs))
            {
                throw new ArgumentException("Can not process " + outputActionEventArgs.GetType());
            }
            bool oldActionRemoved;
            OutputAction.DoFireFn existingDoFire;
            lock (syncRoot)
            {
                // oldActionRemoved is true when an action already exists; its DoFire is saved so
                // that the replacement keeps the same callback.
                oldActionRemoved = CurrentAction != null;
                existingDoFire = (!oldActionRemoved) ? null : CurrentAction.DoFire;
                SetAction(oldActionRemoved
                    ? ToolbarProviderRegistryTree.UnregisterEditor(CurrentAction.Uid, outputActionEventArgs)
                    : ToolbarProviderRegistryTree.DetachBookmark(outputActionEventArgs));
                if (CurrentAction != null)
                {
                    // A first action gets OnFire directly, while a replacement reuses the saved
                    // delegate. When the registry call returns null, no callback is set.
                    CurrentAction.DoFire = (!oldActionRemoved) ? OnFire : existingDoFire;
                }
                return true;
            }
        }

        public override bool Remove()
        {
            lock (syncRoot)
            {
                if (CurrentAction == null)
                {
                    return false;
                }
                // DoFire is cleared before JoinAspect is called, so the action can no longer call
                // OnFire on this handler.
                CurrentAction.DoFire = null;
                ToolbarProviderRegistryTree.JoinAspect(CurrentAction.Uid);
                SetAction(null);
                return true;
            }
        }

        /// <summary>
        /// The id argument is not used, and a missing action or null Settings makes the call a
        /// no-op. Execute runs outside the lock, so device work does not block Configure or Remove.
        /// </summary>
        private void OnFire(int id)
        {
            OutputActionEventArgs settings;
            OutputAction action;
            lock (syncRoot)
            {
                action = CurrentAction;
                if (action == null)
                {
                    return;
                }
                settings = action.Settings;
                if (settings == null)
                {
                    return;
                }
            }
            Execute(settings);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Remove();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected abstract void Execute(OutputActionEventArgs outputActionEventArgs);
    }
}
