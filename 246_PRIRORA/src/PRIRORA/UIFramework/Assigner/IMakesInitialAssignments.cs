/*
 * Declares one parameterless method for making initial assignments.
 */
namespace PRIRORA.UIFramework.Assigner
{
    public interface IMakesInitialAssignments
    {
        void MakeInitialAssignments();
    }
}
