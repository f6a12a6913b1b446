/*
 * An extension method that prints each item of a sequence on its own console line after one space,
 * writing "null" for null items.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
    public static class StoreSettingsServerLayout
    {
        public static void EnablePane(this IEnumerable<Object> values)
        {
            foreach (var value in values)
            {
                Console.WriteLine(" {0}", value == null ? "null" : value);
            }
        }
    }
}
