/*
 * Contract with one callback that takes client details and a callback operation type.
 */
namespace PRIRORA.ProjectLib
{
    public interface IProjectCallback
    {
        void DoCallback(ProxyClientDetails details, CallbackOpType callbackOpType);
    }
}
