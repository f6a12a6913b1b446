/*
 * Console extension that prints each element on its own line after one space, writing null for
 * null elements; for example {1, null} prints " 1" and " null".
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides console output helpers
    /// </summary>
    /// 
    public static class OutlineService
    {
        public static void DeployCommand(this IEnumerable<Object> array)
        {
            foreach (var e in array)
            {
                Console.WriteLine(" {0}", e ?? "null");
            }
        }
    }
}
