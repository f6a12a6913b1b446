/*
 * Reads a port driver's regularity and adds one to its host index and index on host, e.g. host 0
 * and index 2 give regular 1 and index 3.
 */
using PRIRORA.NetworkTypes;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.BulkIO.GenericControl
{
    public static class Extensions
    {
        public static void GetAssignerFunctionArguments(this MadiPortDriver portDriver, out AssignerRegularity regularity, out int regular, out int index)
        {
            regularity = portDriver.Regularity;
            regular = portDriver.Host.Index + 1;
            index = portDriver.IndexOnHost + 1;
        }
    }
}
