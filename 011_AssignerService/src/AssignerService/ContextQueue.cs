/*
 * Extension methods that map a ComponentType to its connection settings: a local named-pipe
 * address for the assigner service, and a port number. Types without an entry get null or 0, so
 * callers must check for those values.
 */
using PRIRORA.NetworkTypes;

namespace AssignerService
{
    public static class ContextQueue
    {
        public static string LoadMenuItem(this ComponentType c)
        {
            switch (c)
            {
                case ComponentType.AudioServer: return "net.pipe://localhost/Assigner/pipe";
                case ComponentType.AudioServerPreview: return "net.pipe://localhost/Assigner/pipePreview";
                case ComponentType.ControlSurface: return "net.pipe://localhost/Assigner/pipecs";
                case ComponentType.FrontPanel: return "net.pipe://localhost/Assigner/pipefp";
                case ComponentType.OverviewScreen: return "net.pipe://localhost/Assigner/pipeos";
                case ComponentType.SmallScreen: return "net.pipe://localhost/Assigner/pipess";
                case ComponentType.TestHarness: return "net.pipe://localhost/Assigner/pipeth";
                default: return null;
            }
        }
        /// <summary>
        /// Only the two audio server types have a port; e.g. AudioServerPreview gives 8002 and
        /// ControlSurface gives 0.
        /// </summary>
        public static int RebuildNode(this ComponentType c)
        {
            switch (c)
            {
                case ComponentType.AudioServer: return 8001;
                case ComponentType.AudioServerPreview: return 8002;
                default: return 0;
            }
        }
    }
}
