using PRIRORA.Diagnostics.Reflection;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Command implementation to show all global (static) configurable properties of UtilsLib. 
    /// </summary>
    internal sealed class DatabaseInfoViewOptions : ShowPublicStaticPropertiesCommand
    {
        /// <summary>
        /// Initializes a new instance of the DatabaseInfoViewOptions class.
        /// </summary>
        public DatabaseInfoViewOptions() : base("UtilsLibShow", typeof(PRIRORA.UtilsLib.ProcessUtil)) { }
    }
}
