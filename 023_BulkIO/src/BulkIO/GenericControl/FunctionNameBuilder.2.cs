/*
 * Builds network function names for MADI ports by appending a fixed suffix to a prefix derived
 * from the port. Secondary ports get "Secondary" inserted between prefix and suffix.
 */
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using System;

    internal class FunctionNameBuilder
    {
        private readonly String suffix;

        public FunctionNameBuilder ( String suffix )
        {
            this.suffix = suffix;
        }

        public String BuildName ( MadiPortDriver port )
        {
            var prefix = RedundantDspCoreComponentExtensions.BuildFunctionNamePrefix ( port );
            if ( port is PrimaryMadiPortDriver ) {
                return prefix + this.suffix;
            }
            if ( port is SecondaryMadiPortDriver ) {
                return prefix + "Secondary" + this.suffix;
            }
            // Any port that is neither a PrimaryMadiPortDriver nor a SecondaryMadiPortDriver is
            // rejected, so no name is produced for it.
            throw new NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
        }
    }
}
