/*
 * Combines a two-legend switch with a validity flag to decide what reaches the optional assembly
 * target. The switch's on/off value is kept in the snapshot section of the given tree node service
 * and is linked between master and slave blocks. The value sent out is the stored value AND the
 * flag that ResolveGroup sets. Hardware updates and validity changes both recompute it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericGroupingLayerEngineLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ActionInvoker : BoolGenericFunction
    {
        private static readonly string[] lastColor = { "MS", "MS Decode" };

        private readonly TreeNodeService rootReason;
        private readonly AssemblyType currentPath;

        /// <summary>
        /// This validity flag starts true, so only a later ResolveGroup(false) can hold the output
        /// off.
        /// </summary>
        private bool optionsToken;

        public ActionInvoker(string activeSession, AssignerRegularity parentLock,
                                    int optionsCache, int managerCollection, TreeNodeService valuesPosition, AssemblyType firstPath)
            : base(windowMap)
        {
            currentPath = firstPath;
            optionsToken = true;

            SetFunctions(fxChainAwareFunction:new ActionLinkableSwitchGenericAssignerFunction(new FunctionId(activeSession,
                parentLock, optionsCache, managerCollection), lastColor, this),
                            genericStorage:new SnapshotStorageGenericStorage(this, valuesPosition.TestReference.AutoSection),
                            genericGrouping:new LinkToMasterSlaveGenericGrouping(this));

            rootReason = valuesPosition;
        }

        private static readonly BoolValueEventArgs windowMap = BoolValueEventArgs.False;

        protected override void UpdateHardware()
        {
            // The tree node service is notified first, then the gated state is pushed to the
            // assembly target.
            rootReason.DeployMenuItem();
            ResolveMemory();
        }

        public void ResolveGroup(bool activeSession)
        {
            GenericAssignerFunction.SetValidity(activeSession);

            optionsToken = activeSession;
            ResolveMemory();
        }

        private void ResolveMemory()
        {
            // For example, a stored value of true after ResolveGroup(false) yields false. When
            // currentPath is null the call is skipped.
            var activeSession = CurrentBoolValue.BoolValue && optionsToken;

            currentPath?.ViewSymbol(activeSession);
        }
    }
}
