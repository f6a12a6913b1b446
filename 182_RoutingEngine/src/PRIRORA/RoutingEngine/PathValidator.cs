using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

/// <summary>Validates new paths and filters addins.</summary>
internal class PathValidator : Singleton<PathValidator>
{
    /// <summary>Indicates, source or destination was restricted by the Allowed Devices list.</summary>
    private const string RestrictedReason = "restricted by the Allowed Devices list";

    /// <summary>
    /// Destination is checked first; either restricted end rejects the whole route.
    /// </summary>
    public Result ValidateRoute(Route route) => IsRestricted(route.Destination.Address) || IsRestricted(route.Source.Address)
        ? Result.RestrictedDestination
        : Result.Ok;

    /// <summary>Filter a path. Returns false, when a path should pass, true when some addon wants to ban this path.</summary>
    /// <param name="routes">Paths to check.</param>
    /// <param name="reason">Feedback from the addin about banning.</param>
    /// <returns>True, when addin bans this token.</returns>
    public bool FilterRoutes(AddressedRoutesSpecifier routes, out string reason)
    {
        // Stays empty whenever the result is false.
        reason = string.Empty;
        // The first restricted address, source or destination, stops the scan; empty lists pass.
        foreach (var address in routes.Sources.Concat(routes.Destinations))
            if (IsRestricted(address))
            {
                reason = RestrictedReason;
                return true;
            }

        return false;
    }

    private bool IsRestricted(Address address) => NetManager.Instance.AllowedDevicesDatabase.IsAddressRestricted(address);
}
