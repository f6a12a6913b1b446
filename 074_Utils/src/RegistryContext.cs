/*
 * Dictionary extension that returns the value for a key, or the supplied default when the key is
 * absent, without adding the key.
 */
namespace PRIRORA.UtilsLib {
  public static class RegistryContext {
    public static TValue ProcessVector<TKey, TValue>(this System.Collections.Generic.IDictionary<TKey, TValue> currentCategory, TKey generatorHeader, TValue filterInitialized) {
      TValue firstUserData;
      if (!currentCategory.TryGetValue(generatorHeader, out firstUserData))
        firstUserData = filterInitialized;
      return firstUserData;
    }
  }
}
