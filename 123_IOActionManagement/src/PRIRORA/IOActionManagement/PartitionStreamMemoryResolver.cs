/*
 * Single shared registry of GpiOutputAction hosts. The private constructor leaves SaveView, backed
 * by a Lazy that creates the instance on first access, as the only way to reach it.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
    internal class PartitionStreamMemoryResolver : VectorServiceMemoryResolver<GpiOutputAction>
    {
        private PartitionStreamMemoryResolver()
        {
        }

        private static readonly Lazy<PartitionStreamMemoryResolver> instance =
            new Lazy<PartitionStreamMemoryResolver>(() => new PartitionStreamMemoryResolver());

        /// <summary>
        /// Gets the singleton instance of this recorder.
        /// </summary>
        public static PartitionStreamMemoryResolver SaveView
        {
            get { return instance.Value; }
        }
    }
}
