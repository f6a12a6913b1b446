/*
 * Marks an item's position within a range: first, middle, last or none.
 */
namespace PRIRORA.Routing.ViewModels
{
    public enum RangeRoutingSelection
    {
        None,
        IsFirstInRange,
        IsMiddleInRange,
        IsLastInRange
    }
}
