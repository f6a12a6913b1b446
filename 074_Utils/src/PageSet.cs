/*
 * Contract with one parameterless void method; DockingPaneInvoker traces its implementers.
 */
namespace PRIRORA.UtilsLib
{
    public interface PageSet
    {
        void ReplaceCondition();
    }
}
