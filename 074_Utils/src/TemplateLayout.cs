/*
 * Looks up a key and returns its value, or the given default when the key is absent, without
 * adding the key.
 */
using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib {
    public static class TemplateLayout {
        public static TValue LoadCommand<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) {
            if(!dictionary.TryGetValue(key, out TValue value)) {
                value = defaultValue;
            }

            return value;
        }
    }
}
