/*
 * Multiplicative grouping: each master scales the value by the ratio of its current display value
 * to the value stored when it was attached.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class EmulatorTree : PluginEditor
    {
        public EmulatorTree(AssistantQueue nextPropStore, ClientList syncObjectCache = null)
            : base(nextPropStore, syncObjectCache)
        {
        }

        private void RemoveResource()
        {
        }


        protected override double BatchBuildIcon(double nextPropStore, double syncObjectCache, double activeManager)
        {
            double divider = syncObjectCache / activeManager;
            // Computes chain * (display / stored): 10, 6 and 3 give 20; a zero stored value makes
            // the ratio infinite or NaN.
            return nextPropStore * divider;
        }

        protected override double ChangeGroup(double nextPropStore, double syncObjectCache, double activeManager)
        {
            double divider = syncObjectCache / activeManager;
            // Inverse of BatchBuildIcon: 20, 6 and 3 give 10.
            return nextPropStore / divider;
        }
    }
}
