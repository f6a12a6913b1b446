/*
 * Single shared registry of GpiInputAction objects. The Lazy field defers construction to the
 * first read of Instance, and its default thread-safe mode runs Create only once even under
 * concurrent first access; the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionRegistry : InputActionRegistry<GpiInputAction>
    {
        private static readonly Lazy<GpiInputActionRegistry> instance;

        static GpiInputActionRegistry()
        {
            instance = new Lazy<GpiInputActionRegistry>(Create);
        }

        private GpiInputActionRegistry()
        {
        }

        public static GpiInputActionRegistry Instance
        {
            get { return instance.Value; }
        }

        private static GpiInputActionRegistry Create()
        {
            return new GpiInputActionRegistry();
        }
    }
}
