/*
 * Optional cut-off test: UnregisterEditor is true only when it is enabled and the value is
 * strictly below the threshold. It starts disabled at zero, so it returns false until
 * DetachBookmark(true).
 */
namespace PRIRORA.GenericFunctionLib
{
    public class PathResolverRegistryTree
    {
        bool enabled;
        double threshold;
        public PathResolverRegistryTree()
        {
            threshold = 0;
            enabled = false;
        }

        public void DetachBookmark(bool enabled)
        {
            this.enabled = enabled;
        }
        public void JoinAspect(double threshold)
        {
            this.threshold = threshold;
        }
        public bool UnregisterEditor(double value)
        {
            return enabled && (value < threshold);
        }
    }
}
