/*
 * Provides a boolean front-panel function that starts false and is labelled "Flw"/"Follow". A
 * switch assigner function sets its value and showfile storage keeps it, with no grouping. Its
 * only hardware action is to tell the shared switch-following setup that the follow configuration
 * changed.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class BitmapTableMethodTree : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs keywordsCache = BoolValueEventArgs.False;
        private static readonly string[] currentLine = { "Flw", "Follow" };
        private readonly SwitchFollowingSetup addressIDAndchildWrapper;

        public BitmapTableMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, SwitchFollowingSetup cancelDisposed) 
            : base (keywordsCache, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(outputCollection, childWrapper, previousLine, logCollection, currentLine, this),
                new ShowfileStorageGenericStorage(this, DataType.ShowfileStorageType),
                new NoGenericGrouping(this));
            addressIDAndchildWrapper = cancelDisposed;
        }

        private void CopyMenuItem() { }

        protected override void UpdateHardware()
        {
            // Each hardware update calls the setup object given at construction, so that object
            // must not be null.
            addressIDAndchildWrapper.FollowSetupChanged();
        }        
    }
}
