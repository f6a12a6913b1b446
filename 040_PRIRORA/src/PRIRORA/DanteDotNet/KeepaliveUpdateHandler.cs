/*
 * Declares a callback type that takes one parameterless action and returns nothing.
 */
namespace PRIRORA.DanteDotNet
{
    public delegate void KeepaliveUpdateHandler(System.Action update);
}
