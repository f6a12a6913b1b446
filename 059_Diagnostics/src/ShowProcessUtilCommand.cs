using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Implements a ShowProcessUtilCommand.
    /// </summary>
    internal sealed class ShowProcessUtilCommand : ShowPublicStaticPropertiesCommand
    {
        /// <summary>Constructor.  Makes an object suitable for passing to ParseUserCommands.</summary>
        public ShowProcessUtilCommand()
            : base("Show", typeof(ProcessUtil))
        {
        }
    }
}
