/*
 * Declares four lookups that map integer arguments to a stream, an input action, an invoker and an
 * output action.
 */
using IOActionManagement;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace EventManagement {
    public interface EmulatorDictionaryRegistryTree {
        StreamListRegistryTree AttachAssembly(int account);
        InputAction ViewEditor(int profileID, int tileIndex);
        ProjectInvokerRegistryTree ListOptions(int source);
        OutputAction RegisterToolbar(int namespaceHandle, int launch);
    }
}
