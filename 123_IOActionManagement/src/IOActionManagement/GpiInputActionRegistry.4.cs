/*
 * Single shared registry of GPI input actions; the private constructor and the Lazy field create
 * one instance on the first read of Instance, once even across threads.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionRegistry : InputActionRegistry<GpiInputAction>
    {
        private static readonly Lazy<GpiInputActionRegistry> instance = new Lazy<GpiInputActionRegistry>((Func<GpiInputActionRegistry>)(() => new GpiInputActionRegistry()));

        private GpiInputActionRegistry()
        {
        }

        public static GpiInputActionRegistry Instance => GpiInputActionRegistry.instance.Value;
    }
}
