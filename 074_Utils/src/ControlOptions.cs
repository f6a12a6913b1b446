using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Static class containing useful options for a Dictionary lookup.
  /// </summary>
  public static class ControlOptions
  {
    /// <summary>
    /// Method that extends a dictionary and returns the value stored for a key,
    /// or the specified default value should that key not be present in the dictionary.
    /// </summary>
    /// <typeparam name="T0">Key to the dictionary.</typeparam>
    /// <typeparam name="T1">Type of object contained within the dictionary.</typeparam>
    /// <param name="colorEnabled">Dictionary object to evaluate.</param>
    /// <param name="handlerMap">Key to evaluate in the dictionary object.</param>
    /// <param name="childCategory">Specified default value for the type T1.</param>
    /// <returns>Returns the stored value or the default value for the item type T1.</returns>
    public static T1 BatchBuildMenu<T0,T1>(this IDictionary<T0,T1> colorEnabled, T0 handlerMap, T1 childCategory)
    {
      T1 value;
      
      // A stored value is returned even when it is null or the type default. Only a missing key
      // yields the supplied fallback.
      if (!colorEnabled.TryGetValue(handlerMap, out value))
        value = childCategory;
      
      return value;
    }
  }
}
