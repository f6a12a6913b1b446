/*
 * Delegate type for callbacks taking one ResponseData and returning nothing.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public delegate void DialogResponse(ResponseData responseData);
}
