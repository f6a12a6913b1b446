/*
 * List sorting choices: none by default, by name or by device type.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum DeviceListSortingType
    {
        None,
        Name,
        DeviceType
    }
}
