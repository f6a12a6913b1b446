/*
 * Builds a sub-host id provider named "ConsoleIo" whose map gives each SubHostID member name its
 * numeric value as a ushort.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.ConsoleIO
{
    public static class ConsoleIoSubHostIdProvider
    {
        public static SubHostIdProvider Build()
        {
            var map = new Dictionary<string, ushort>();
            foreach (SubHostID subHost in Enum.GetValues(typeof(SubHostID)))
            {
                var name = Enum.GetName(typeof(SubHostID), subHost);
                if (string.IsNullOrEmpty(name))  { continue; }
                map.Add(name, (ushort) subHost);
            }
            return new SubHostIdProvider("ConsoleIo", map);
        }
    }
}
