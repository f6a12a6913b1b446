/*
 * Pairs one channel destination with an optional source to form a single patch row; ToString
 * renders both for traces as "{Destination: ...; Source: ...}".
 */
using System.Text;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class FileHelperDriveConverter
    {
        private readonly BookmarkDictionaryDriveConverter _source;
        private readonly DriveStackDriveConverter _destination;
        public FileHelperDriveConverter(DriveStackDriveConverter destination, BookmarkDictionaryDriveConverter source)
        {
            // Destination must not be null. Source may be null for a channel with no routed
            // source, and the row writer then leaves the source columns empty.
            PriroraAssert.Assert(destination != null);
            _destination = destination;
            _source = source;
        }

        public BookmarkDictionaryDriveConverter Source { get { return _source; } }
        public DriveStackDriveConverter Destination { get { return _destination; } }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("{Destination: ");
            builder.Append(Destination);
            builder.Append("; Source: ");
            builder.Append(Source);
            builder.Append("}");
            return builder.ToString();
        }
    }
}
