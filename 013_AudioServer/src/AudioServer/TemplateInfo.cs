/*
 * Exposes a boolean flag, a FunctionId, and a call that takes a boolean.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;

    interface TemplateInfo
    {
        bool UncheckTeltanex { get; }

        FunctionId CloseToolbar { get; }

        void ProcessNode(bool value);
    }
}
