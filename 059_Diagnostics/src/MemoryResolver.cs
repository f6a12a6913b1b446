using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>A XML node command that displays the public <see cref="ProcessUtil"/> settings.</summary>
    sealed class MemoryResolver : AddinSerializer
    {
        /// <summary>Constructs a new instance of the <see cref="MemoryResolver"/> class.</summary>
        public MemoryResolver() : base("Show", typeof(ProcessUtil))
        {
        }
    }
}
