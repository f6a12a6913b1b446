using PRIRORA.Diagnostics.Reflection;
using PRIRORA.TempestUtils;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Implementation of a command that Shows properties of the ProcessUtil class.
    /// </summary>
    internal sealed class BuilderEventArgsMethodTree : ShowPublicStaticPropertiesCommand
    {
        /// <summary>
        /// Constructs the command that shows the ProcessUtil properties.
        /// </summary>
        public BuilderEventArgsMethodTree() : base("Show", typeof(ProcessUtil))
        {
        }
    }
}
