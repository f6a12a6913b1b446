using PRIRORA.Diagnostics.Reflection;
using PRIRORA.TempestUtils;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Command implementation to show all global (static) configurable properties of this library. 
    /// </summary>
    internal sealed class FileSiteViewOptions : ShowPublicStaticPropertiesCommand
    {
        /// <summary>
        /// Initializes a new instance of the FileSiteViewOptions class.
        /// </summary>
        public FileSiteViewOptions() : base("TempestUtilsShow", typeof(ProcessUtil)) { }
    }
}
