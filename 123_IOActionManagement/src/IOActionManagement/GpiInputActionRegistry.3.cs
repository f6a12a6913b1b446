/*
 * A single, lazily created registry for GpiInputAction entries, reachable only through Instance.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionRegistry : InputActionRegistry<GpiInputAction>
    {
        private GpiInputActionRegistry()
        {
        }

        private static readonly System.Lazy<GpiInputActionRegistry> instance = new System.Lazy<GpiInputActionRegistry>(() => new GpiInputActionRegistry());

        public static GpiInputActionRegistry Instance => instance.Value;
    }
}
