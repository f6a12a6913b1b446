/*
 * Single shared registry of GPI output actions, built lazily on the first read of Instance; the
 * private constructor keeps any other instance from being made.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class GpiOutputActionRegistry : OutputActionRegistry<GpiOutputAction>
    {
        private static readonly Lazy<GpiOutputActionRegistry> instance = new Lazy<GpiOutputActionRegistry>((Func<GpiOutputActionRegistry>)(() => new GpiOutputActionRegistry()));

        private GpiOutputActionRegistry()
        {
        }

        public static GpiOutputActionRegistry Instance => GpiOutputActionRegistry.instance.Value;
    }
}
