using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Shows public static properties on ProcessUtil.
  /// </summary>
  internal sealed class ShowProcessUtilCommand: ShowPublicStaticPropertiesCommand
  {
    /// <summary>
    /// "Show" is the command name under which the properties of ProcessUtil are listed.
    /// </summary>
    public ShowProcessUtilCommand(): base("Show", typeof(ProcessUtil))
    { }
  }
}
