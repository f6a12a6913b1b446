/*
 * A sealed command that inherits all its behaviour and adds only a constructor, aimed at
 * ProcessUtil.
 */
using PRIRORA.Diagnostics.Platform.Reflection;

namespace PRIRORA.TempestUtils
{

    #region Classes

    internal sealed class ShowProcessUtilPropertiesCommand :
        ShowPublicStaticPropertiesCommand
    {
        #region Constructors

        /// <summary>
        /// Hands the string "Show" and the ProcessUtil type to the base constructor.
        /// </summary>
        public ShowProcessUtilPropertiesCommand()
            : base("Show", typeof(ProcessUtil))
        {
        }

        #endregion
    }

    #endregion
}
