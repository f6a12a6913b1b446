/*
 * Contract for types that offer one parameterless ShowNetwork action.
 */
namespace AssignerGroups.Debugger
{
    interface StreamList
    {
        void ShowNetwork();
    }
}
