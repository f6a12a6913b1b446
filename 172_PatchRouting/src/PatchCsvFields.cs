/*
 * Names the column positions in a patch CSV row: source device, channel and name, then the same
 * three for the destination.
 */
namespace PatchRouting
{
   static class PatchCsvFields
    {
        public const int FIELD_SRC_DEVICE = 0;
        public const int FIELD_SRC_CHANNEL = 1;
        public const int FIELD_SRC_NAME = 2;
        public const int FIELD_DST_DEVICE = 3;
        public const int FIELD_DST_CHANNEL = 4;
        public const int FIELD_DST_NAME = 5;
    }
}
