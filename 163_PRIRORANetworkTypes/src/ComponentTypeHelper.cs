using System.Text.RegularExpressions;

namespace PRIRORA.NetworkTypes
{
  public static class ComponentTypeHelper
  {
    /// <summary>
    /// Convert to short name like "A" or "C"
    /// </summary>
    public static string ShortEnumName (this ComponentType location)
    {
      // Strips all lowercase letters, so only capitals and digits remain, e.g. "AbcDef" becomes
      // "AD".
      return Regex.Replace(location.ToString(), "[a-z]", string.Empty);
    }
  }
}
