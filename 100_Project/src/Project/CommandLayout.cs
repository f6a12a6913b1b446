/*
 * Declares a single-method contract taking proxy client details and a callback operation type.
 */
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
        public interface CommandLayout
    {
            void ExtractGroup(PRIRORA.ProjectLib.ProxyClientDetails details, PRIRORA.ProjectLib.CallbackOpType operation);
        }
}
