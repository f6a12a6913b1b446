using PRIRORA.NetworkTypes;

namespace AssignerService
{
    public static class DiskDesigner
    {
        /// <summary>
        /// Named-pipe address for each server location; null for any location not listed. HSP maps
        /// to the pipess address, the same one ComponentType.ScriptingService uses.
        /// </summary>
        public static string LoadMenuItem(this ServerLocation c)
        {
            switch (c)
            {
                case ServerLocation.CA: return "net.pipe://localhost/Assigner/pipe";
                case ServerLocation.CS: return "net.pipe://localhost/Assigner/pipecs";
                case ServerLocation.FP: return "net.pipe://localhost/Assigner/pipefp";
                case ServerLocation.HSP: return "net.pipe://localhost/Assigner/pipess";
                case ServerLocation.OperationKeys: return "net.pipe://localhost/Assigner/pipeos";
                default: return null;
            }
        }
    }
}
