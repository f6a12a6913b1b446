/*
 * Defines three request values with implicit numbers: None = 0, Reset = 1, SendData = 2.
 */
namespace PRIRORA.NetworkTypes
{
    public enum LoadDataRequest
    {
        None,
        Reset,
        SendData
    }
}
