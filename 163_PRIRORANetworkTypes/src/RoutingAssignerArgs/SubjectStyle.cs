/*
 * Marks a subject collection as single, range or selection, or as not set.
 */
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    public enum SubjectStyle
    {
        NotSet,
        Single,
        Range,
        Selection
    }
}
