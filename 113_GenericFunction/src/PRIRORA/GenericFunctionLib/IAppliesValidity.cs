/*
 * Lets outside code set validity, either as one flag or as separate optional input and output
 * values.
 */
namespace PRIRORA.GenericFunctionLib
{
    public interface IAppliesValidity
    {
        void ApplyExternalValidity(bool valid);
        void ApplyExternalValidity(NetworkTypes.InputValidity? inputValidity = null, NetworkTypes.OutputValidity? outputValidity = null);
    }
}
