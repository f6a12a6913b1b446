using PRIRORA.NetworkTypes;

namespace AssignerService
{
    public static class DiskDesigner
    {
        /// <summary>
        /// Named-pipe address for each server location; null for any location not listed. SmallScreen maps
        /// to the pipess address, the same one ComponentType.SmallScreen uses.
        /// </summary>
        public static string LoadMenuItem(this ServerLocation c)
        {
            switch (c)
            {
                case ServerLocation.AudioServer: return "net.pipe://localhost/Assigner/pipe";
                case ServerLocation.ControlSurface: return "net.pipe://localhost/Assigner/pipecs";
                case ServerLocation.FrontPanel: return "net.pipe://localhost/Assigner/pipefp";
                case ServerLocation.SmallScreen: return "net.pipe://localhost/Assigner/pipess";
                case ServerLocation.OverviewScreen: return "net.pipe://localhost/Assigner/pipeos";
                default: return null;
            }
        }
    }
}
