/*
 * Maps keys to converter delegates, so that one converter can serve several keys, and answers
 * lookups with null for unknown keys.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    public class ConverterRegistry<T>
    {
        private readonly Dictionary<T, ConvertRoutingSubjectToDomain> converters = new Dictionary<T, ConvertRoutingSubjectToDomain>();

        public void Register(IEnumerable<T> keys, ConvertRoutingSubjectToDomain converter)
        {
            foreach (T key in keys)
            {
                // Dictionary.Add throws if a key is already present, so registering the same key
                // twice fails.
                converters.Add(key, converter);
            }
        }

        public ConvertRoutingSubjectToDomain GetConverter(T key)
        {
            // An unregistered key gives null rather than throwing.
            if (!converters.ContainsKey(key))
            {
                return (null);
            }
            return (converters[key]);
        }
    }
}
