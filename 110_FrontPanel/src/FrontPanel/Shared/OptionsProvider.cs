/*
 * Creates a boolean switch component named by the caller, with the labels ScrF, ScrFlw and Screen
 * Follow and a switch-type bitmap layout. Its UpdateHardware is empty, so changes in value trigger
 * no hardware action here.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class OptionsProvider : ConnectionType
    {
        /// <summary>
        /// Static so it can be passed to the base constructor before any instance field exists.
        /// </summary>
        private static readonly BoolValueEventArgs keywordsPosition = BoolValueEventArgs.False;

        public OptionsProvider(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed)
            : base(keywordsPosition)
        {
            // Create a physical switch component
            ReduceDatabase(new TextFile(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new[] {"ScrF","ScrFlw","Screen Follow"}, this),
                new BitmapLayout(this, GenericStorageProjectItemType.Switch), new DeploymentScope(this));
        }

        protected override void UpdateHardware() { }
    }
}
