/*
 * Single shared registry of GpiOutputAction objects. The Lazy field defers construction to the
 * first read of Instance, and its default thread-safe mode runs Create only once even under
 * concurrent first access; the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class GpiOutputActionRegistry : OutputActionRegistry<GpiOutputAction>
    {
        private static readonly Lazy<GpiOutputActionRegistry> instance;
        static GpiOutputActionRegistry()
        {
            instance = new Lazy<GpiOutputActionRegistry>(Create);
        }

        private GpiOutputActionRegistry()
        {
        }

        public static GpiOutputActionRegistry Instance
        {
            get { return instance.Value; }
        }

        private static GpiOutputActionRegistry Create()
        {
            return new GpiOutputActionRegistry();
        }
    }
}
