/*
 * A single, lazily created registry for GpiOutputAction entries. It is reachable only through
 * Instance because the constructor is private, and it adds nothing to its base.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class GpiOutputActionRegistry : OutputActionRegistry<GpiOutputAction>
    {
        private GpiOutputActionRegistry()
        {
        }

        private static readonly System.Lazy<GpiOutputActionRegistry> instance = new System.Lazy<GpiOutputActionRegistry>(() => new GpiOutputActionRegistry());

        public static GpiOutputActionRegistry Instance => instance.Value;
    }
}
