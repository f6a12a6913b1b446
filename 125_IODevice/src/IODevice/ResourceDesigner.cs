/*
 * Extension method that prints each item of a sequence on its own line after one space, writing
 * the text null for null items.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
    public static class ResourceDesigner
    {
        public static void LoadMenuItem(this IEnumerable<Object> childHandler)
        {
            foreach (Object item in childHandler)
            {
                Console.WriteLine(format: " {0}", arg0: item ?? "null");
            }
        }
    }
}
