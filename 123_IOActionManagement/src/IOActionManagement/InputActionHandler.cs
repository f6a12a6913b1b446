/*
 * Holds at most one input action and the fire handler it is built with. Configure creates the
 * action through IconDictionaryRegistryTree on first use and replaces it by Uid afterwards;
 * subclasses feed device data into OnInputData, which fires the current action when it accepts the
 * data. Dispose clears the fire handler and removes the action, after which Configure returns
 * false.
 */
using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    public abstract class InputActionHandler : IOActionHandler<InputAction, InputActionEventArgs>
    {
        /// <summary>
        /// Guards currentAction and fireHandler across Configure, Remove, OnInputData and Dispose.
        /// </summary>
        private readonly object syncRoot = new object();
        private InputAction currentAction;
        private InputAction.FireHandler fireHandler;

        protected InputActionHandler(InputAction.FireHandler fireHandler)
        {
            FireHandler = fireHandler;
        }

        private InputAction.FireHandler FireHandler
        {
            get { return fireHandler; }
            set { fireHandler = value; }
        }

        public sealed override InputAction CurrentAction
        {
            get { return currentAction; }
        }

        internal abstract RoutingEngine.ProcessDesignerRegistryTree Device { get; }

        private void SetAction(InputAction action)
        {
            currentAction = action;
        }

        public sealed override bool Configure(InputActionEventArgs inputActionSettings)
        {
            if (inputActionSettings == null)
            {
                throw new ArgumentNullException("inputActionSettings");
            }
            if (!CanProcess(inputActionSettings))
            {
                throw new ArgumentException("Can not process " + inputActionSettings.GetType());
            }
            lock (syncRoot)
            {
                if (FireHandler == null)
                {
                    return false;
                }
                // With no current action, a new one is made from the settings and the fire
                // handler; otherwise the existing Uid is passed along with the new settings. If
                // either call returns null, the next Configure takes the first branch again.
                SetAction(CurrentAction == null
                    ? IconDictionaryRegistryTree.JoinAspect(inputActionSettings, FireHandler)
                    : IconDictionaryRegistryTree.InsertPane(CurrentAction.Uid, inputActionSettings));
                return true;
            }
        }

        public override bool Remove()
        {
            lock (syncRoot)
            {
                return RemoveAction();
            }
        }

        private bool RemoveAction()
        {
            if (CurrentAction == null)
            {
                return false;
            }
            IconDictionaryRegistryTree.UnregisterEditor(CurrentAction.Uid);
            SetAction(null);
            return true;
        }

        protected void OnInputData(InputDataEventArgs inputData)
        {
            InputAction action;
            lock (syncRoot)
            {
                action = CurrentAction;
            }
            // The action is copied under the lock but tested and fired outside it, so a slow fire
            // does not block Configure or Remove; an action removed after the copy may still fire
            // this once.
            if (action != null && action.ShouldFire(inputData.Data))
            {
                action.Fire(inputData);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                lock (syncRoot)
                {
                    // Clearing the fire handler first makes any later Configure return false
                    // instead of creating a new action.
                    FireHandler = null;
                    RemoveAction();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
