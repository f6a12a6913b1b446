/*
 * Single registry of GPI output actions for the whole process, built lazily and thread-safely on
 * the first read of Instance; the private constructor prevents other instances.
 */
using System;

namespace IOActionManagement
{
    internal class GpiOutputActionRegistry : OutputActionRegistry<PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction>
    {
        private GpiOutputActionRegistry()
        {
        }

        private static readonly Lazy<GpiOutputActionRegistry> instance = new Lazy<GpiOutputActionRegistry>(() => new GpiOutputActionRegistry());

        public static GpiOutputActionRegistry Instance
        {
            get
            {
                return instance.Value;
            }
        }       
    }
}
