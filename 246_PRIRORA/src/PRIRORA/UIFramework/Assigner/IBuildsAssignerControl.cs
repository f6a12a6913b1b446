/*
 * Builds a named control within a scope and destroys it, each returning a bool.
 */
namespace PRIRORA.UIFramework.Assigner
{
    public interface IBuildsAssignerControl
    {
        bool BuildAssignerControl(AssignerScope assignerScope, string controlName);

        bool DestroyAssignerControl();
    }
}
