/*
 * Delegate for server availability changes, passing a connected flag.
 */
namespace PRIRORA.ProjectLib
{
    public delegate void ServerAvailabilityChanged(bool connected);
}
