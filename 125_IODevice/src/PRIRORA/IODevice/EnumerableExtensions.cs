/*
 * Writes each object to the console on its own line after one space, printing "null" for null
 * entries.
 */
namespace PRIRORA.IODevice;

using System;
using System.Collections.Generic;

public static class EnumerableExtensions {

    public static void DisplayOnePerLine(this IEnumerable<Object> objects) {
        foreach (var o in objects) {
            Console.WriteLine(" {0}", o ?? "null");
        }
    }
}
