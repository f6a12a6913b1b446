/*
 * Declares a contract that exposes two read-only integer properties to its implementers.
 */
namespace AssignerGroups.Debugger
{
    interface ActivityDesigner
    {
        int DetachAction { get;}
        int DisconnectFunction { get;}
    }
}
