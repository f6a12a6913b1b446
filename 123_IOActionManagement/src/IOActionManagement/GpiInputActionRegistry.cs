/*
 * Single registry of GPI input actions for the whole process: the private constructor and the Lazy
 * field, thread-safe by default, make Instance build it on first use and return that same object
 * afterwards.
 */
using System;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionRegistry : InputActionRegistry<GpiInputAction>
    {
        private GpiInputActionRegistry()
        {
        }

        private static readonly Lazy<GpiInputActionRegistry> instance = new Lazy<GpiInputActionRegistry>(() => new GpiInputActionRegistry());

        public static GpiInputActionRegistry Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
