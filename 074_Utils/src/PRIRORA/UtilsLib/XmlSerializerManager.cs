/*
 * Keeps one XmlSerializer per type and set of extra types for the process lifetime, creating each
 * under a lock on first request. An empty extraTypes array is treated as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
    internal static class XmlSerializerManager
    {
        private static readonly Dictionary<long, XmlSerializer> s_xmlSerializers =
            new Dictionary<long, XmlSerializer>();

        public static XmlSerializer GetXmlSerializer(Type type, Type[] extraTypes = null)
        {
            long key = GetKey(type, extraTypes);

            lock (s_xmlSerializers)
            {
                if (!s_xmlSerializers.ContainsKey(key))
                {
                    s_xmlSerializers.Add(key,
                        extraTypes == null || !extraTypes.Any()
                            ? new XmlSerializer(type)
                            : new XmlSerializer(type, extraTypes));
                }

                return s_xmlSerializers[key];
            }
        }

        private static long GetKey(Type type, Type[] extraTypes = null)
        {
            // The key is the type handle times 397, XORed with the XOR of the extra types'
            // handles; XOR ignores order, so the same extra types in any order share one
            // serializer.
            long key = type.TypeHandle.Value.ToInt64() * 397;
            if (extraTypes != null && extraTypes.Any())
            {
                key ^= extraTypes
                    .Select(et => et.TypeHandle.Value.ToInt64())
                    .OrderBy(t => t)
                    .Aggregate((et, et2) => et ^= et2);
            }

            return key;
        }
    }
}
