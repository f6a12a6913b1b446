/*
 * Additive grouping: each master shifts the value by the difference between its current display
 * value and the value stored when it was attached.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class DeploymentToken : PluginEditor
    {
        public DeploymentToken(AssistantQueue nextPropStore, ClientList syncObjectCache = null)
            : base(nextPropStore, syncObjectCache)
        {
        }

        protected override double BatchBuildIcon(double nextPropStore, double syncObjectCache, double activeManager)
        {
            double subtractor = syncObjectCache - activeManager;
            // Computes chain + (display - stored): chain 10, display 7 and stored 5 give 12.
            return nextPropStore + subtractor;
        }

        protected override double ChangeGroup(double nextPropStore, double syncObjectCache, double activeManager)
        {
            double subtractor = syncObjectCache - activeManager;

            if(double.IsInfinity(subtractor))
                return activeManager;

            // Inverse of BatchBuildIcon: 12, 7 and 5 give 10; an infinite difference returns the
            // third argument instead.
            return nextPropStore - subtractor;
        }
    }
}
