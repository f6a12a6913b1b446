/*
 * Builds a function name for a MADI port by appending a fixed name to the port's own prefix, with
 * "Secondary" inserted for secondary ports.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
    internal class EmulatorProvider
    {
        private readonly string functionName;

        public EmulatorProvider( string functionName )
        {
            this.functionName = functionName;
        }

        public string ReplaceDomain( MadiPortDriver port )
        {
            var str = port.BuildFunctionNamePrefix();
            // Example with prefix "P" and name "X": a primary port gives "PX", a secondary port
            // gives "PSecondaryX", and any other driver type throws NotSupportedException.
            switch( port )
            {
                case PrimaryMadiPortDriver primaryPort:
                    return str + functionName;
                case SecondaryMadiPortDriver secondaryPort:
                    return $"{str}Secondary{functionName}";
                default:
                    throw new NotSupportedException( $"Unsupported port type {port.GetType()}" );
            }
        }
    }
}
