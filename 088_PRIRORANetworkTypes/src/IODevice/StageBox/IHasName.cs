/*
 * Declares a Name string that implementers must allow to be both read and written.
 */
namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
    public interface IHasName
    {
        string Name { get; set; }
    }
}
