/*
 * Declares one method that takes the AssignerScope to load in.
 */
namespace PRIRORA.UIFramework.Assigner
{
    public interface ILoadsInAssignerScope
    {
        void LoadInScope(AssignerScope assignerScope);
    }
}
