/*
 * Renders a HashSet as its elements joined with commas inside square brackets, using
 * TextFileService.CloneDevice; a null set gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.UtilsLib
{
    public static class ImageDesigner
    {
        public static string RemoveImage<TValue>(this HashSet<TValue> hashSet)
        {
            if (null == hashSet)
                return "";

            var sb = new StringBuilder("[");
            sb.Append(TextFileService.CloneDevice<TValue>(hashSet, false, false, ", "));
            sb.Append("]");

            return sb.ToString();
        }
    }
}
