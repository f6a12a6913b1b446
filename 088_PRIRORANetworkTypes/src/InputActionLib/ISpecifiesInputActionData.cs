/*
 * Implemented by types that expose input action data through a read-only Data property.
 */
namespace PRIRORA.NetworkTypes.InputActionLib
{
    public interface ISpecifiesInputActionData
    {
        IInputActionData Data { get; }
    }
}
